/*
 * Sets up a networked game. The player picks a color, a new or loaded starting position and an
 * opponent, and Start game asks the server to create the game. A low-priority background thread
 * polls the server about every two seconds for a game tied to the token. When a game arrives, the
 * thread runs StartGame on the main form's thread and stops. Cancel, or declining a retry after a
 * server error, ends the session through the main form. isRunning and serverEnc.Game are shared
 * between the two threads.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace MultiplayerChess
{
	using Chess;
	
	public class MultiplayerForm: Form
	{
		MainForm				form;
		ServerEncapsulation		serverEnc;
		/// <summary>
		/// Cleared by Cancel or once a game is found. The poll loop checks it before each round and
		/// again before starting a game.
		/// </summary>
		bool					isRunning;
		/// <summary>
		/// Position sent when loaded game is chosen. It starts as the standard opening and is
		/// replaced by the whole text of a loaded file.
		/// </summary>
		string					fen;

		Panel		panel1;
		Panel		panel2;
		Panel		panel3;

		RadioButton black;
		RadioButton white;
		RadioButton newGame;
		RadioButton loadedGame;
		TextBox		buddy;
		Label		label1;
		Label		label2;
		Label		label3;
		Button		cancel;
		Button		start;
		Button		load;

		/// <summary>
		/// Created once so the poller thread can hand them to form.Invoke, which runs StartGame or
		/// StopGame on the main form's UI thread.
		/// </summary>
		EventHandler	startHandler;
		EventHandler	stopHandler;
		EventHandler	closeHandler;


		public MultiplayerForm(MainForm form, ServerEncapsulation serverEnc)
		{
			this.form = form;
			this.serverEnc = serverEnc;

			this.ClientSize = new Size(240, 304);
			this.Text = "Multiplayer";
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Menu = new MainMenu();

			// panel1
			this.Controls.Add(this.panel1 = new Panel());
			this.panel1.Controls.Add(this.black = new RadioButton());
			this.panel1.Controls.Add(this.white = new RadioButton());
			this.panel1.Controls.Add(this.label1 = new Label());
			this.panel1.Location = new Point(8, 8);
			this.panel1.Size = new Size(224, 40);
			this.black.Location = new Point(104, 20);
			this.black.Size = new Size(72, 16);
			this.black.Text = "blacks";
			this.white.Location = new Point(104, 0);
			this.white.Size = new Size(72, 16);
			this.white.Text = "whites";
			this.white.Checked = true;
			this.label1.Location = new Point(32, 12);
			this.label1.Size = new Size(72, 24);
			this.label1.Text = "Play with";

			// panel2
			this.Controls.Add(this.panel2 = new Panel());
			this.panel2.Controls.Add(this.loadedGame = new RadioButton());
			this.panel2.Controls.Add(this.newGame = new RadioButton());
			this.panel2.Controls.Add(this.label2 = new Label());
			this.panel2.Controls.Add(this.load = new Button());
			this.panel2.Location = new Point(8, 72);
			this.panel2.Size = new Size(224, 72);
			this.loadedGame.Location = new Point(104, 20);
			this.loadedGame.Size = new Size(104, 16);
			this.loadedGame.Text = "loaded game";
			this.loadedGame.CheckedChanged += new EventHandler(loadedGame_CheckedChanged);
			this.load.Location = new Point(160, 40);
			this.load.Size = new Size(56, 24);
			this.load.Text = "Load";
			this.load.Click += new EventHandler(load_Click);
			// Stays disabled until loaded game is checked; loadedGame_CheckedChanged keeps the
			// button in step with that choice.
			this.load.Enabled = false;
			this.newGame.Location = new Point(104, 0);
			this.newGame.Size = new Size(104, 16);
			this.newGame.Text = "new game";
			this.newGame.Checked = true;
			this.label2.Location = new Point(48, 12);
			this.label2.Size = new Size(56, 24);
			this.label2.Text = "Play a";

			// panel3
			this.Controls.Add(this.panel3 = new Panel());
			this.panel3.Controls.Add(this.buddy = new TextBox());
			this.panel3.Controls.Add(this.label3 = new Label());
			this.panel3.Location = new Point(8, 152);
			this.panel3.Size = new Size(224, 32);
			this.buddy.Location = new Point(104, 8);
			this.buddy.Size = new Size(104, 20);
			this.label3.Location = new Point(36, 8);
			this.label3.Size = new Size(72, 24);
			this.label3.Text = "Opponent";

			// cancel
			this.Controls.Add(this.cancel = new Button());
			this.cancel.Location = new Point(16, 200);
			this.cancel.Size = new Size(88, 24);
			this.cancel.Text = "Cancel";
			this.cancel.Click += new EventHandler(cancel_Click);

			// start
			this.Controls.Add(this.start = new Button());
			this.start.Location = new Point(136, 200);
			this.start.Size = new Size(88, 24);
			this.start.Text = "Start game";
			this.start.Click += new EventHandler(start_Click);
		
			isRunning = true;
			fen = Board.StartingFEN;
			startHandler = new EventHandler(StartGame);
			stopHandler = new EventHandler(StopGame);
			closeHandler = new EventHandler(Close);

			// Polling begins as soon as the form is built, even before it is shown.
			Thread thread = new Thread(new ThreadStart(this.run));
			thread.Priority = ThreadPriority.Lowest;
			thread.Start();
		}

		void cancel_Click(object sender, EventArgs e)
		{
			// Stops the poller at its next check. A request already in flight still completes.
			isRunning = false;
			form.EndMultiplayerGame();
			this.Close();
		}
		
		void start_Click(object sender, EventArgs e)
		{
			try
			{
				// The local player's e-mail fills the chosen color and the trimmed opponent text
				// fills the other. The created game is not taken from this call; run picks it up
				// on a later poll.
				serverEnc.Server.NewGame(white.Checked? serverEnc.Messenger.Email: buddy.Text.Trim(),
					black.Checked? serverEnc.Messenger.Email: buddy.Text.Trim(),
					newGame.Checked? Board.StartingFEN: fen,
					serverEnc.Token);
			}
			catch (System.Web.Services.Protocols.SoapException exception)
			{
				// A SOAP fault carries the server's own message, shown as is. Any other failure
				// gets a generic connection message.
				MessageBox.Show(exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception)
			{
				MessageBox.Show("Error connecting to the chess server", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}	
		
		void run()
		{
			int	begin, remaining;
			int delay = 2000;
			while (isRunning)
			{
				begin = Environment.TickCount;

				while (true)
				{
					try
					{
						// Stays null while no game exists for this token yet.
						serverEnc.Game = serverEnc.Server.GetGameFirstTime(serverEnc.Token);
					}
					catch (System.Web.Services.Protocols.SoapException e)
					{
						// Retry repeats the request at once, without waiting out the delay. Cancel
						// ends the session on the main form's thread and stops this thread.
						if (DialogResult.Retry == MessageBox.Show(e.Message, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error))
						{
							continue;
						}
						else
						{
							form.Invoke(stopHandler);
							return;
						}
					}
					catch (Exception)
					{
						if (DialogResult.Retry == MessageBox.Show("Error connecting to the chess server. Try again?", "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error))
						{
							continue;
						}
						else
						{
							form.Invoke(stopHandler);
							return;
						}
					}
					break;
				}

				// isRunning is checked again so that a game arriving after Cancel does not start.
				if (serverEnc.Game != null && isRunning)
				{
					form.Invoke(startHandler);
					MessageBox.Show(serverEnc.Game.ScreenWhite + " vs " + serverEnc.Game.ScreenBlack, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
					isRunning = false;
				}
				else
				{
					// Sleeps only for what is left of the 2000 ms period. A 500 ms request leaves
					// 2000 - 500 = 1500 ms; a request longer than 2000 ms leads to the next poll
					// at once.
					remaining = delay - Environment.TickCount + begin;
					if (remaining > 0)
					{
						Thread.Sleep(remaining);
					}
				}
			}
		}
		
		/// <summary>
		/// Runs on the main form's thread through Invoke. The main form is told first, then this
		/// dialog closes.
		/// </summary>
		void StartGame(object sender, EventArgs e)
		{
			form.StartMultiplayerGame();
			this.Close();
		}
		
		void StopGame(object sender, EventArgs e)
		{
			form.EndMultiplayerGame();
			this.Close();
		}
		
		void Close(object sender, EventArgs e)
		{
			this.Close();
		}
		
		void load_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "FEN files (*.fen)|*.fen|All files (*.*)|*.*";
			dialog.FilterIndex = 1;
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				try
				{
					System.IO.StreamReader file = new System.IO.StreamReader(dialog.FileName);
					// The whole file text becomes the position unchecked. If opening or reading
					// fails, fen keeps its previous value.
					fen = file.ReadToEnd();
					file.Close();
				}
				catch (Exception)
				{
					MessageBox.Show("Could not open the game!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		
		void loadedGame_CheckedChanged(object sender, EventArgs e)
		{
			load.Enabled = loadedGame.Checked;
		}
	}
}
