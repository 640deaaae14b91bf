/*
 * Logs in to the chess server with an e-mail, a screen name and a password, prefilled from the
 * main form's Settings. A click on Login first stores the typed values in Settings and saves them,
 * so they are kept even when the login then fails. It then builds a ServerEncapsulation step by
 * step and hands it to the main form only after every server call has succeeded. On any exception
 * it shows a message box and the dialog stays open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MultiplayerChess
{
	using Chess;
	
	/// <summary>
	/// Logs in to the game server. On success the main form's ServerEnc holds the server, the
	/// token, the player and the server's game, if one is unfinished; Cancel leaves it null.
	/// </summary>
	public class LoginForm: Form
	{
		MainForm	form;
		TextBox		email;
		TextBox		screenname;
		TextBox		password;
		Label		label1;
		Label		label2;
		Label		label3;
		Button		cancel;
		Button		login;
		
		public LoginForm(MainForm form)
		{
			this.form = form;
			
			this.ClientSize = new Size(240, 304);
			this.Text = "Login";
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			
			this.Controls.Add(this.email = new TextBox());
			this.email.Location = new Point(104, 16);
			this.email.Size = new Size(120, 20);
			this.email.Text = form.Settings.Username;
			this.Controls.Add(this.label1 = new Label());
			this.label1.Location = new Point(16, 18);
			this.label1.Size = new Size(88, 24);
			this.label1.Text = "E-mail";
			
			this.Controls.Add(this.screenname = new TextBox());
			this.screenname.Location = new Point(104, 48);
			this.screenname.Size = new Size(120, 20);
			this.screenname.Text = form.Settings.Screenname;
			this.Controls.Add(this.label2 = new Label());
			this.label2.Location = new Point(16, 50);
			this.label2.Size = new Size(88, 24);
			this.label2.Text = "Screen name";
			
			this.Controls.Add(this.password = new TextBox());
			this.password.Location = new Point(104, 80);
			this.password.Size = new Size(120, 20);
			this.password.PasswordChar = '*';
			this.password.Text = form.Settings.Password;
			this.Controls.Add(this.label3 = new Label());
			this.label3.Location = new Point(16, 82);
			this.label3.Size = new Size(88, 24);
			this.label3.Text = "Password";
			
			this.Controls.Add(this.cancel = new Button());
			this.cancel.Location = new Point(16, 128);
			this.cancel.Size = new Size(88, 24);
			this.cancel.Text = "Cancel";
			this.cancel.Click += new EventHandler(cancel_Click);
			
			this.Controls.Add(this.login = new Button());
			this.login.Location = new Point(136, 128);
			this.login.Size = new Size(88, 24);
			this.login.Text = "Login";
			this.login.Click += new EventHandler(login_Click);
		}
		
		void cancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		
		void login_Click(object sender, EventArgs e)
		{
			// Only the e-mail and screen name are trimmed; the password is kept exactly as typed,
			// spaces included.
			form.Settings.Username = email.Text.Trim();
			form.Settings.Screenname = screenname.Text.Trim();
			form.Settings.Password = password.Text;
			form.Settings.Save();
			try
			{
				ServerEncapsulation serverEnc = new ServerEncapsulation();
				serverEnc.Server = new Chess.ChessServer.Server();
				// The token from Login goes with each later server call, starting with
				// GetGameFirstTime below.
				serverEnc.Token = serverEnc.Server.Login(form.Settings.Username, form.Settings.Screenname, form.Settings.Password);
				serverEnc.Messenger = new CompactMessenger();
				serverEnc.Messenger.Email = form.Settings.Username;
				serverEnc.Messenger.ScreenName = form.Settings.Screenname;
				// Not null when an unfinished game waits on the server.
				serverEnc.Game = serverEnc.Server.GetGameFirstTime(serverEnc.Token);
				// Assigned last, so a failure in any step above leaves form.ServerEnc as it was.
				form.ServerEnc = serverEnc;
				this.Close();
			}
			catch (System.Web.Services.Protocols.SoapException exception)
			{
				// A SOAP fault shows the server's own message. This catch must stay ahead of the
				// general one, because C# rejects a catch for a derived type placed after a catch
				// for its base type.
				MessageBox.Show(exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception)
			{
				// Any other exception gets one fixed text.
				MessageBox.Show("Error connecting to the chess server", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
