using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace Chess
{
	public class MainForm : Form
	{
		private BoardDisplay boardDisplay;
		private StatusBar statusBar;
		private EditBoardDisplay editBoardDisplay = null;
		private PictureBox startScreen;// start screen is showed while the app is starting since
									   // there's some time consuming operations like loading the
									   // opening book
		private EventHandler initHandler;// when the start screen is showed and all the operations
										 // have completed, this event handler is used to remove
										 // the start screen and init the app. we can't do this without
										 // an event handler because invoking something outside of the
										 // UI thread causes a runtime error
		private MenuItem gameMenu;
		private MenuItem newGameMenu;
		private MenuItem openGameMenu;
		private MenuItem saveGameMenu;
		private MenuItem hintMenu;
		private MenuItem editGameMenu;
		private MenuItem historyMenu;
		private MenuItem multiplayerMenu;
		private MenuItem toolsMenu;
		private MenuItem switchImgMenu;
		private MenuItem rotateBoardMenu;
		private MenuItem gameSettingsMenu;
		private MenuItem quitMenu;
		private MenuItem playGameMenu;
		private MenuItem emptyBoardMenu;
		private MenuItem fenSettingsMenu;
		private MenuItem drawMenu;
		private MenuItem resignMenu;
		private MenuItem singleplayerMenu;
		private MenuItem helpMenu;
		private string autosavePath;// path to the local autosave file
		private string settingsPath;// path to the local settings file
		private Settings settings;// app's settings
		private Game game;// high-level game object. it holds info about the game players
		private MultiplayerChess.ServerEncapsulation serverEnc;// the server object; not null if in multiplayer mode
		private ChessEngine.AIChessEngine hintEngine;// engine object used to get the move hints

		[DllImport("coredll")]
		private static extern int CreateProcess(
			string imageName,
			string cmdLine,
			IntPtr lpProcessAttributes,
			IntPtr lpThreadAttributes,
			int boolInheritHandles,
			int dwCreationFlags,
			IntPtr lpEnvironment,
			IntPtr lpszCurrentDir,
			IntPtr si,
			ProcessInfo pi
			);

		[StructLayout(LayoutKind.Sequential)]
		public class ProcessInfo
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int dwProcessId;
			public int dwThreadId;
		}

		public MultiplayerChess.ServerEncapsulation ServerEnc
		{
			get {return serverEnc;}
			set {serverEnc = value;}
		}

		public void SetTurnInformation()
        {
            switch (Board.Status)
            {
				// normal
                case BoardStatus.Normal:
                    statusBar.Text = Board.SAN + (Board.WhiteTurn ? "   White to move" : "   Black to move");
                    break;

				// check
                case BoardStatus.Check:
                    statusBar.Text = Board.SAN + (Board.WhiteTurn ? "   White to move" : "   Black to move");
					MessageBox.Show("Check!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    break;

				// checkmate
                case BoardStatus.Checkmate:
                    statusBar.Text = Board.SAN + "   Checkmate";
					MessageBox.Show("Checkmate!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					// In a multiplayer game the result is written to the server game object
					// instead of ending the game locally. The server thread is expected to act on
					// it.
					if(serverEnc != null)
						serverEnc.Game.Status = serverEnc.White ? 
							ChessServer.GameStatus.WhiteCheckmate :
							ChessServer.GameStatus.BlackCheckmate;
					else
						EndGame();
                    break;

				// stalemate
                case BoardStatus.Stalemate:
                    statusBar.Text = Board.SAN + "   Stalemate";
					MessageBox.Show("Stalemate!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					if(serverEnc != null)
						serverEnc.Game.Status = serverEnc.White ?
							ChessServer.GameStatus.WhiteDraw :
							ChessServer.GameStatus.BlackDraw;
					else
						EndGame();
                    break;

				// draw by 3-fold repetition
                case BoardStatus.DrawRepetition:
                    statusBar.Text = Board.SAN + "   Draw";
                    MessageBox.Show("Draw by repetition!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					if(serverEnc != null)
						serverEnc.Game.Status = serverEnc.White ?
							ChessServer.GameStatus.WhiteDraw :
							ChessServer.GameStatus.BlackDraw;
					else
						EndGame();
					break;

				// draw by 50-move rule
                case BoardStatus.Draw50MoveRule:
                    statusBar.Text = Board.SAN + "   Draw";
                    MessageBox.Show("Draw by 50 move rule!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					if(serverEnc != null)
						serverEnc.Game.Status = serverEnc.White ?
							ChessServer.GameStatus.WhiteDraw :
							ChessServer.GameStatus.BlackDraw;
					else
						EndGame();
                    break;

				// draw by insufficient material
                case BoardStatus.DrawInsufficientMaterial:
                    statusBar.Text = Board.SAN + "   Draw";
					MessageBox.Show("Draw by insufficient material!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					if(serverEnc != null)
						serverEnc.Game.Status = serverEnc.White ?
							ChessServer.GameStatus.WhiteDraw :
							ChessServer.GameStatus.BlackDraw;
					else
						EndGame();
                    break;
            }
        }// _SetTurnInformation

		/// <summary>
		/// Called when a local game ends. It clears any selection so no piece stays highlighted.
		/// </summary>
		private void EndGame()
		{
			// unselect the pieces in the board object
			Board.UnselectPieces();
			boardDisplay.Refresh();

			// in "endgame" state, only the menus for setting up, history view and the
			// tools are enable
			EnableMenu(true);
		}// _EndGame

		public Board Board
		{
			get {return boardDisplay.Board;}
		}

		public Settings Settings
		{
			get {return settings;}
		}

		public MainForm()
		{
			MaximizeBox = false;
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Chess.Chess.ico"));
			startScreen = new PictureBox();
			startScreen.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("Chess.start.png"));
			startScreen.Size = new Size(startScreen.Image.Size.Width, startScreen.Image.Size.Height);
			ClientSize = new Size(startScreen.Size.Width, startScreen.Size.Height);
			Controls.Add(startScreen);
			Menu = new MainMenu();

			initHandler = new EventHandler(init);

			// start another thread; we need to continue the execution in order to
			// show the start screen which is done on the main thread
			Thread th = new Thread(new ThreadStart(init));
			th.Priority = ThreadPriority.Lowest;
			th.Start();
		}// _MainForm

		/// <summary>
		/// Runs on the background thread started by the constructor. The one-second sleep leaves
		/// time for Application.Run to create the window handle that Invoke needs. Invoke then runs
		/// init(Object, EventArgs) on the UI thread and blocks this thread until it returns.
		/// </summary>
		private void init()
		{
			Thread.Sleep(1000);

			Invoke(initHandler);
		}// _init

		private void init(Object o, EventArgs args)
		{
			// we minimize the time the start screen is displayed because the start
			// screen is a standard image (not an animation) and it looks really ugly
			// when it's displayed for more than a second - the form border is visible at the
			// start and it just looks messy
			DateTime begin, end;
			// The start screen stays up for at least this long, counted from after the first
			// one-second sleep. If loading took 700 ms, the check below sleeps the remaining 1300
			// ms.
			TimeSpan t, start = new TimeSpan(0, 0, 2);// 2-second long messy border would be visible
			begin = DateTime.Now;

			// load the book database and create the autosave objects
			// the autosave objects make the game state persistent
			ChessEngine.AIChessEngine.LoadBook();
			// The autosave and settings files sit in the same directory as the executing assembly.
			autosavePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\autosave.fen";
			settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\settings.ini";
			// fen stays null when there is no autosave file or it can't be read. The standard
			// start position is then used.
			string fen = null;
			try
			{
				if(File.Exists(autosavePath))
				{
					StreamReader str = new StreamReader(autosavePath);
					fen = str.ReadToEnd();
					str.Close();
				}
			}
			catch(Exception) {}

			// load the settings
			settings = new Settings(settingsPath);
			settings.Load();

			// alloc the new objects up here so we don't have to do it in editing/playing
			hintEngine = new ChessEngine.AIChessEngine();
			boardDisplay = new BoardDisplay(this);
			statusBar = new StatusBar();
			statusBar.Font = new Font(FontFamily.GenericSerif, 10f, FontStyle.Bold);

			// create the menus
			gameMenu = new MenuItem();

			// game menu sub menus
			gameMenu.Text = "Game";
			newGameMenu = new MenuItem();
			newGameMenu.Text = "New";
			newGameMenu.Click += new EventHandler(newGame_Click);
			openGameMenu = new MenuItem();
			openGameMenu.Text = "Open...";
			openGameMenu.Click += new EventHandler(openGame_Click);
			saveGameMenu = new MenuItem();
			saveGameMenu.Text = "Save...";
			saveGameMenu.Click += new EventHandler(saveGame_Click);
			hintMenu = new MenuItem();
			hintMenu.Text = "Hint";
			hintMenu.Click += new EventHandler(hintMenu_Click);
			multiplayerMenu = new MenuItem();
			multiplayerMenu.Text = "Multiplayer...";
			multiplayerMenu.Click += new EventHandler(multiplayerGame_Click);
			historyMenu = new MenuItem();
			historyMenu.Text = "Move history...";
			historyMenu.Click += new EventHandler(history_Click);
			quitMenu = new MenuItem();
			quitMenu.Text = "Quit";
			quitMenu.Click += new EventHandler(quit_Click);

			// tools menu sub menus
			toolsMenu = new MenuItem();
			toolsMenu.Text = "Tools";
			switchImgMenu = new MenuItem();
			switchImgMenu.Text = "Switch appearance";
			switchImgMenu.Click += new EventHandler(switchImgMenu_Click);
			rotateBoardMenu = new MenuItem();
			rotateBoardMenu.Text = "Rotate board";
			rotateBoardMenu.Click += new EventHandler(rotateBoardMenu_Click);
			gameSettingsMenu = new MenuItem();
			gameSettingsMenu.Text = "Settings...";
			gameSettingsMenu.Click += new EventHandler(gameSettings_Click);
			editGameMenu = new MenuItem();
			editGameMenu.Text = "Edit board";
			editGameMenu.Click += new EventHandler(editGame_Click);

			// edit game menu sub menus
			playGameMenu = new MenuItem();
			playGameMenu.Text = "Play";
			playGameMenu.Click += new EventHandler(playGame_Click);
			emptyBoardMenu = new MenuItem();
			emptyBoardMenu.Text = "Empty board";
			emptyBoardMenu.Click += new EventHandler(emptyBoard_Click);
			fenSettingsMenu = new MenuItem();
			fenSettingsMenu.Text = "Settings...";
			fenSettingsMenu.Click += new EventHandler(fenSettings_Click);

			// multiplayer menu sub menus
			drawMenu = new MenuItem();
			drawMenu.Text = "Draw";
			drawMenu.Click += new EventHandler(draw_Click);
			resignMenu = new MenuItem();
			resignMenu.Text = "Resign";
			resignMenu.Click += new EventHandler(resign_Click);
			singleplayerMenu = new MenuItem();
			singleplayerMenu.Text = "Single player";
			singleplayerMenu.Click += new EventHandler(singleplayerMenu_Click);

			// help menu
			helpMenu = new MenuItem();
			helpMenu.Text = "Help";
			helpMenu.Click += new EventHandler(helpMenu_Click);

			SetPlayingMenu();
			end = DateTime.Now;
			// The padding sleep runs on the UI thread, because this handler was reached through
			// Invoke.
			if((t = end - begin) < start)
				Thread.Sleep((int)(start - t).TotalMilliseconds);

			// SetGame must run before the position is loaded so the Game object exists. It reads
			// the settings loaded above.
			SetGame();
			try
			{
				Board.FromFEN(
					fen == null ?
					Board.StartingFEN :
					fen);
			}
			catch(Exception)
			{
				// Falls back to the start position if the autosaved text can't be parsed.
				Board.FromFEN(Board.StartingFEN);// if the autosaved FEN was bad for any reason
			}

			SetTurnInformation();

			// setup the standard menus
			Menu.MenuItems.Add(gameMenu);
			Menu.MenuItems.Add(toolsMenu);
			Menu.MenuItems.Add(helpMenu);

			// setup the UI stuff - the controls must be NOT be added
			// when the start screen is displayed because then they would be displayed at the same time
			Controls.Remove(startScreen);
			// The client area is exactly board plus status bar. Both centring offsets therefore
			// work out to 0: (240 - 240) >> 1 = 0.
			ClientSize = new Size(240, 240 + statusBar.Height);
			boardDisplay.Location = new Point(
				((ClientSize.Width - 240) >> 1),
				((ClientSize.Height - (240 + statusBar.Height)) >> 1)
				);
			BackColor = Color.White;
			Controls.Add(boardDisplay);
			Controls.Add(statusBar);
		}// _init

		static void Main()
		{
			Application.Run(new MainForm());
		}// _Main

		/// <summary>
		/// The same handler is hooked to both the form and the board, so the board may raise it
		/// while it holds focus. RemoveKeyHandler must unhook it from both.
		/// </summary>
		public void AddKeyHandler(KeyEventHandler handler)
		{
			// take the keys from both the form and the board since the form
			// doesn't really have the focus at the first keypress
			this.KeyDown += handler;
			boardDisplay.KeyDown += handler;
		}// _AddKeyHandler

		public void RemoveKeyHandler(KeyEventHandler handler)
		{
			this.KeyDown -= handler;
			boardDisplay.KeyDown -= handler;
		}// _RemoveKeyHandler

		private void history_Click(Object sender , EventArgs e) 
		{
			// get the form
			HistoryForm frm = new HistoryForm(Board.SANHistory);

			// get the result
			int index = frm.GetIndex();
			// A negative index means no history entry was picked. The position is then left
			// unchanged.
			if(index > -1)
			{
				// do the stepping
				Board.StartFrom(index);
				boardDisplay.Refresh();
				SetTurnInformation();

				// autosave
				AutoSave();
			}

			frm.Dispose();
		}// _history

		private void newGame_Click(Object sender , EventArgs e) 
		{
			// restart the game
			Board.ClearHistory();
			Board.FromFEN(Board.StartingFEN);
			boardDisplay.Refresh();
			SetTurnInformation();

			// autosave
			AutoSave();
		}// _newGame_Click

		private void saveGame_Click(Object sender , EventArgs e) 
		{
			// save game to a file
			SaveFileDialog prompt = new SaveFileDialog();
			prompt.Filter = "FEN files (*.fen)|*.fen|All files (*.*)|*.*";

			if(prompt.ShowDialog() == DialogResult.OK)
				try
				{
					StreamWriter str = new StreamWriter(prompt.FileName);
					str.Write(Board.FEN);
					str.Close();
				}
				catch(Exception)
				{
					MessageBox.Show("Could not save the game!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
		}// _saveGame_Click

		private void hintMenu_Click(Object sender , EventArgs e) 
		{
			// A hint is only requested while the side to move still has moves, that is in a normal
			// or check position. The engine is asked to search to depth 3 on the current FEN.
			if(Board.Status == BoardStatus.Normal || Board.Status == BoardStatus.Check)
				MessageBox.Show(hintEngine.GetNextMove(Board.FEN, 3), "Hint", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}// _hintMenu_Click

		private void openGame_Click(Object sender , EventArgs e) 
		{
			// open the game from a file
			OpenFileDialog prompt = new OpenFileDialog();
			prompt.Filter = "FEN files (*.fen)|*.fen|All files (*.*)|*.*";
			prompt.FilterIndex = 1;

			// The current FEN is kept so a bad file can be undone. History is cleared before
			// loading, though, so restoring the FEN brings back only the position, not the
			// history.
			string back = Board.FEN;
			StreamReader str = null;
			if(prompt.ShowDialog() == DialogResult.OK)
				try
				{
					str = new StreamReader(prompt.FileName);

					// restart the game
					Board.ClearHistory();
					Board.FromFEN(str.ReadToEnd());
					boardDisplay.Refresh();
					SetTurnInformation();

					// autosave
					AutoSave();
				}
				catch(IllegalBoardStatusException x)
				{
					MessageBox.Show(x.InnerException == null ? x.Message : x.InnerException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					Board.FromFEN(back);
					AutoSave();
				}
				catch(Exception)
				{
					MessageBox.Show("Could not open the game!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					Board.FromFEN(back);
					AutoSave();
				}
				finally
				{
					// str is still null if the StreamReader constructor threw. The resulting
					// exception is swallowed here.
					try
					{
						str.Close();
					}
					catch(Exception) {}
				}
		}// _openGame_Click

		/// <summary>
		/// Any failure to write is ignored. Autosave must never interrupt play.
		/// </summary>
		public void AutoSave()
		{
			// save to the autosave file
			try
			{
				StreamWriter str = new StreamWriter(autosavePath);
				str.Write(Board.FEN);
				str.Close();
			}
			catch(Exception) {}
		}// _AutoSave

		/// <summary>
		/// The edit display works on the same Board object, so any edit shows up in play mode
		/// without copying.
		/// </summary>
		private void editGame_Click(Object sender , EventArgs e) 
		{	
			// setup the new form layout - the board isn't visible (it's not in the controls collection)
			Controls.Remove(boardDisplay);
			Controls.Add(editBoardDisplay = new EditBoardDisplay(Board));
			editBoardDisplay.Location = new Point(
				((ClientSize.Width - 240) >> 1),
				((ClientSize.Height - (240 + statusBar.Height)) >> 1)
				);

			Board.UnselectPieces();
			// History is cleared because moves recorded before an edit no longer lead to the
			// edited position.
			Board.ClearHistory();
			statusBar.Text = "Drag to move; tap to show menu";
			SetEditingMenu();

			MessageBox.Show("Editing mode", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}// _editGame_Click

		private void playGame_Click(Object sender , EventArgs e) 
		{
			// This is true when no one plays both sides and the side to move is not the human. The
			// engine or web service would then move first.
			if(!settings.TwoPlayer && Board.WhiteTurn != settings.HumanIsWhite)
				if(DialogResult.Yes == MessageBox.Show("With your current settings, the local engine or the web service" +
					" will be the first to move. Would you like to set two-player mode?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
				{
					// set 2 players and restart
					boardDisplay.Form.Settings.TwoPlayer = true;
					boardDisplay.Form.Settings.Save();
					// SetGame rebuilds the Game object so the two-player setting takes effect
					// before play starts.
					SetGame();
				}

			try
			{
				// If the edited position is illegal this throws before the displays are swapped.
				// The editor then stays open so the user can correct it.
				Board.InitWithFEN();
				MessageBox.Show("Playing mode", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				SetTurnInformation();

				// autosave
				AutoSave();

				// updates required
				Controls.Remove(editBoardDisplay);
				// The edit display is disposed and set to null. A new one is created on the next
				// edit.
				editBoardDisplay.Dispose();
				editBoardDisplay = null;
				Controls.Add(boardDisplay);
				SetPlayingMenu();
			}
			catch(IllegalBoardStatusException x)
			{
				MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
		}// _playGame_Click

		private void fenSettings_Click(object sender, EventArgs e)
		{
			FENSettingsForm frm = new FENSettingsForm(Board);
			frm.InitSettings();
			frm.ShowDialog();
			frm.Dispose();
		}// _fenSettings_Click

		private void emptyBoard_Click(Object sender , EventArgs e) 
		{
			// clear the board
			for(int i=0;i<64;++i)
				Board.Squares[i] = null;

			// clear board fields
			Board.WhiteTurn = true;
			Board.CastleWhiteKingSide = Board.CastleWhiteQueenSide = Board.CastleBlackKingSide = Board.CastleBlackQueenSide = false;
			// These values match an empty starting record: no castling, -1 for no en passant
			// square, halfmove clock 0 and move number 1, as in the trailing "0 1" of a FEN.
			Board.EP = -1;
			Board.Ply = 0;
			Board.Moves = 1;

			// refresh the display since the form isn't rebuilt
			Board.DrawWholeBoard();
			editBoardDisplay.Refresh();
		}// _emptyBoard_Click

		public void SetEditingMenu()
		{
			// The same MenuItem instances, such as quitMenu, are moved between layouts. Each menu
			// is cleared before the items are added again.
			if(gameMenu.MenuItems.Count > 0)
				gameMenu.MenuItems.Clear();
			if(toolsMenu.MenuItems.Count > 0)
				toolsMenu.MenuItems.Clear();
			gameMenu.MenuItems.Add(playGameMenu);
			gameMenu.MenuItems.Add(emptyBoardMenu);
			gameMenu.MenuItems.Add(quitMenu);
			toolsMenu.MenuItems.Add(fenSettingsMenu);
		}// _SetEditingMenu

		private void switchImgMenu_Click(Object sender , EventArgs e) 
		{
			// switch image type - board & pieces
			settings.OrigImg = !settings.OrigImg;
			settings.Save();

			// The old image is disposed before it is replaced, so its bitmap resources are
			// released.
			Board.Images.Dispose();
			Board.Images = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(settings.OrigImg ? "Chess.original.png" : "Chess.blue&white.png"));
			Board.DrawWholeBoard();
			boardDisplay.Refresh();
		}// _switchImgMenu_Click

		private void rotateBoardMenu_Click(Object sender , EventArgs e) 
		{
			// switch board orientation - white at the bottom, black at the bottom
			Board.Rotated = !Board.Rotated;
			// The orientation is stored in the settings so it survives a restart.
			settings.RotatedBoard = Board.Rotated;

			settings.Save();
			Board.DrawWholeBoard();
			boardDisplay.Refresh();
		}// _rotateBoardMenu_Click

		private void gameSettings_Click(Object sender , EventArgs e) 
		{
			SettingsForm settingsForm = new SettingsForm(settings);
			settingsForm.ShowDialog();
			if(settingsForm.IsOK)
			{
				// after the settings are saved, the game must be rebuilt in order for the settings
				// like the AI difficulty level to take effect immediately
				SetGame();
				// The board is reinitialised after the Game object is rebuilt, so the new players
				// see the current position.
				Board.Init();
			}

			settingsForm.Dispose();
		}// _gameSettings_Click

		/// <summary>
		/// The players are chosen from the settings. When LocalAI is false the computer side is the
		/// web service. The Text set for two players is overwritten by game.Title below.
		/// </summary>
		private void SetGame()
		{
			// here we can decide what to set up - two players, player against AI or player against WS
			// we set it according to settings
			PlayerType white, black;
			if(settings.TwoPlayer)
			{
				white = PlayerType.Human;
				black = PlayerType.Human;
				Text = "Human vs Human";
			}
			else if(settings.HumanIsWhite)
			{
				white = PlayerType.Human;
				black = settings.LocalAI ? PlayerType.LocalComputer : PlayerType.WebService;
			}
			else
			{
				white = settings.LocalAI ? PlayerType.LocalComputer : PlayerType.WebService;
				black = PlayerType.Human;
			}

			// build the game object
			game = new Game(boardDisplay, white, black, settings.DifficultyLevel);
			Text = game.Title;

			// set the cursor usage
			boardDisplay.UseCursor = settings.UseCursor;
		}// _SetGame

		public void SetPlayingMenu()
		{
			if(gameMenu.MenuItems.Count > 0)
				gameMenu.MenuItems.Clear();
			if(toolsMenu.MenuItems.Count > 0)
				toolsMenu.MenuItems.Clear();
			gameMenu.MenuItems.Add(newGameMenu);
			gameMenu.MenuItems.Add(openGameMenu);
			gameMenu.MenuItems.Add(saveGameMenu);
			gameMenu.MenuItems.Add(hintMenu);
			gameMenu.MenuItems.Add(multiplayerMenu);
			gameMenu.MenuItems.Add(quitMenu);
			toolsMenu.MenuItems.Add(switchImgMenu);
			toolsMenu.MenuItems.Add(rotateBoardMenu);
			toolsMenu.MenuItems.Add(gameSettingsMenu);
			toolsMenu.MenuItems.Add(editGameMenu);
			toolsMenu.MenuItems.Add(historyMenu);
		}// _SetPlayingMenu

		public void SetMultiplayerMenu()
		{
			if(gameMenu.MenuItems.Count > 0)
				gameMenu.MenuItems.Clear();
			if(toolsMenu.MenuItems.Count > 0)
				toolsMenu.MenuItems.Clear();
			gameMenu.MenuItems.Add(drawMenu);
			gameMenu.MenuItems.Add(resignMenu);
			gameMenu.MenuItems.Add(singleplayerMenu);
			gameMenu.MenuItems.Add(quitMenu);
			toolsMenu.MenuItems.Add(switchImgMenu);
			toolsMenu.MenuItems.Add(rotateBoardMenu);
		}// _SetMultiplayerMenu

		public void EnableMenu(bool enable)
		{
			// Disabling a top-level menu disables all of its items as well.
			gameMenu.Enabled = toolsMenu.Enabled = enable;
		}// _EnableMenu

		private void quit_Click(Object sender , EventArgs e) 
		{
			if(MessageBox.Show("Are you sure you want to quit?", "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
			{
				if(serverEnc != null)
					EndMultiplayerGame();
				// Disposing the main form ends Application.Run, which closes the app.
				this.Dispose();
			}
		}// _quit_Click

		private void multiplayerGame_Click(Object sender , EventArgs e) 
		{
			// present the login form
			new MultiplayerChess.LoginForm(this).ShowDialog();

			// if the server object isn't null at this point, it means the user logged in
			// successfully, therefore we start the game
			if(serverEnc != null)
				if(serverEnc.Game != null)
					StartMultiplayerGame();
				else
				{
					// otherwise, there isn't a game to play, so we need to show the list of
					// logged players along with the option to challange them to a game
					new MultiplayerChess.MultiplayerForm(this, serverEnc).Show();
				}
		}// _multiplayerGame_Click

		public void StartMultiplayerGame()
		{
			Board.ClearHistory();

			// rebuild the game object
			game = new Game(boardDisplay, serverEnc);
			// The server's FEN replaces the local position. History was cleared first, so local
			// moves don't carry over.
			Board.FromFEN(serverEnc.Game.FEN);
			SetTurnInformation();
			boardDisplay.Refresh();
			SetMultiplayerMenu();
			Text = game.Title;

			// after the game is initialized, we just need to start the server thread
			// but first, we must check whether the game is already over
			if(serverEnc.Game.Status != ChessServer.GameStatus.Normal)
			{
				switch(serverEnc.Game.Status)
				{
					case ChessServer.GameStatus.WhiteDraw:
					case ChessServer.GameStatus.BlackDraw:
						MessageBox.Show("Draw", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						break;

					case ChessServer.GameStatus.WhiteResigned:
						MessageBox.Show(serverEnc.Game.ScreenWhite + " has resigned", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						break;

					case ChessServer.GameStatus.BlackResigned:
						MessageBox.Show(serverEnc.Game.ScreenBlack + " has resigned", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						break;
				}

				// Every finished status ends the session. Statuses without a case still end it,
				// just without a message.
				EndMultiplayerGame();
			}
			else
				// start the server thread
				serverEnc.Thread.Start();
		}// _StartMultiplayerGame

		public void EndMultiplayerGame()
		{
			// call when the multiplayer game is over; this doesn't mean that there isn't
			// multiplayer game (ie. serverEnc != null) but that the game is over
			// and the user has logged out and all other stuff
			try
			{
				serverEnc.Thread.Stop();
			}
			catch(Exception) {}

			try
			{
				serverEnc.Server.Logout(serverEnc.Token);
			}
			catch(Exception) {}
			// From here on serverEnc is null, which the rest of the form takes to mean
			// single-player mode.
			serverEnc = null;

			// The last autosaved local position is reloaded, with the same start-position fallback
			// used at startup.
			string fen = null;
			try
			{
				if(File.Exists(autosavePath))
				{
					StreamReader str = new StreamReader(autosavePath);
					fen = str.ReadToEnd();
					str.Close();
				}
			}
			catch(Exception) {}

			// The local Game object is rebuilt from the settings, replacing the multiplayer one.
			SetGame();
			Board.ClearHistory();
			try
			{
				Board.FromFEN(
					fen == null ?
					Board.StartingFEN :
					fen);
			}
			catch(Exception)
			{
				Board.FromFEN(Board.StartingFEN);// if the autosaved FEN was bad for any reason
			}
			boardDisplay.Refresh();
			SetTurnInformation();
			SetPlayingMenu();
		}// _EndMultiplayerGame

		private void draw_Click(Object sender , EventArgs e) 
		{
			// return if they want to cancel
			if(DialogResult.Yes == MessageBox.Show("Are you sure you want to draw?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
				serverEnc.Thread.SendStatus(serverEnc.White ?
					ChessServer.GameStatus.WhiteDraw :
					ChessServer.GameStatus.BlackDraw);
		}// _draw_Click

		private void resign_Click(Object sender , EventArgs e) 
		{
			// return if they want to cancel
			if(DialogResult.Yes == MessageBox.Show("Are you sure you want to resign?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
				serverEnc.Thread.SendStatus(serverEnc.White ?
					ChessServer.GameStatus.WhiteResigned :
					ChessServer.GameStatus.BlackResigned);
		}// _resign_Click

		private void singleplayerMenu_Click(Object sender , EventArgs e) 
		{
			EndMultiplayerGame();
		}// _singleplayerMenu_Click

		private void helpMenu_Click(Object sender , EventArgs e) 
		{
			// open the help page in the browser
			Launch(@"\windows\iexplore.exe", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\help.html");
		}// _helpMenu_Click

		/// <summary>
		/// The result of CreateProcess is ignored, so a failed launch does nothing visible.
		/// </summary>
		private void Launch(string prog, string cmdLine)
		{
			CreateProcess(
				prog,
				cmdLine,
				IntPtr.Zero,
				IntPtr.Zero,
				0,
				0,
				IntPtr.Zero,
				IntPtr.Zero,
				IntPtr.Zero,
				new ProcessInfo()
				);
		}// _Launch
	}// _MainForm
}// _Chess
