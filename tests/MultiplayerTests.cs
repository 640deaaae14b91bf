/*
 * Plays multiplayer games between two players. The program is logged in as player A through its
 * login dialog, and player B is driven directly through a Server object. Each test logs B in
 * first, starts the program with LogIn and challenges B through the multiplayer dialog. Moves or
 * status changes are then made on one side, and the test waits for the other side to see them.
 * Game ends are checked three ways: the message shown, the status B reads back, and ServerEnc
 * returning to null. B logs out only after the program has been disposed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Chess.ChessServer;
using MultiplayerChess;
using Xunit;

/// <summary>
/// Multiplayer through the game server's stand-in: the program is player A, and player B plays
/// straight through the server's client.
/// </summary>
[Collection("program")]
public class MultiplayerTests
{
	/// <summary>Player B's client reads the server's address from the program's config, which App sets up.</summary>
	public MultiplayerTests() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(App).TypeHandle);

	/// <summary>
	/// Credentials are preset in the settings. The asserts check that the masked password box holds
	/// the preset password and that the settings file does not contain it as plain text.
	/// </summary>
	static App LogIn(string email, string screenname)
	{
		App app = new App(s => { s.Username = email; s.Screenname = screenname; s.Password = "secret"; });
		app.Menu("Game", "Multiplayer...");
		LoginForm login = App.Dialog<LoginForm>();
		Assert.Equal("secret", login.Invoke(new Func<string>(() => App.Find<TextBox>(login, t => t.PasswordChar == '*').Text)));
		Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(App.Folder, "settings.ini")));
		App.Press(login, "Login");
		return app;
	}

	static void Challenge(MultiplayerForm dialog, string opponent)
	{
		// Takes the first TextBox the search finds as the opponent's name field.
		dialog.Invoke(new Action(() => App.Find<TextBox>(dialog, t => true).Text = opponent));
		App.Press(dialog, "Start game");
	}

	/// <summary>Challenges the opponent to the position in a loaded FEN file, playing the given colour.</summary>
	static void ChallengeToLoadedGame(MultiplayerForm dialog, string colour, string fen, string opponent)
	{
		// Naming the FEN file after the opponent gives each test its own file.
		string file = Path.Combine(App.Folder, opponent + ".fen");
		File.WriteAllText(file, fen);
		dialog.Invoke(new Action(() =>
		{
			App.Find<RadioButton>(dialog, r => r.Text == colour).Checked = true;
			App.Find<RadioButton>(dialog, r => r.Text == "loaded game").Checked = true;
		}));
		// Press returns before the Open dialog is answered. ChooseFile fills it in, and the wait
		// lets Load finish before the challenge goes out.
		IAsyncResult load = App.Press(dialog, "Load");
		App.ChooseFile("Open", file);
		App.WaitFor(() => load.IsCompleted);
		Challenge(dialog, opponent);
	}

	[Fact]
	public void MovesGoBothWaysUntilTheBuddyResigns()
	{
		Server b = new Server();
		int token = b.Login("b@resign", "B", "secret");
		using (App app = LogIn("a@resign", "A"))
		{
			MultiplayerForm dialog = App.Dialog<MultiplayerForm>();
			// An empty name is refused with a message, and the dialog stays open for another try.
			Challenge(dialog, "");
			Assert.Equal("Player '' is not logged in", App.Message());
			Assert.True(dialog.Visible);
			Challenge(dialog, "b@resign");
			Assert.Equal("A vs B", App.Message());
			Assert.Equal("A vs B", app.Do(() => app.Form.Text));
			app.Click("e2");
			app.Click("e4");
			// The program's move reaches B's status as its from and to squares.
			App.WaitFor(() => b.GetStatus(token).LastMove == "e2e4");
			string fen = "rnbqkbnr/pppp1ppp/8/4p3/4P3/8/PPPP1PPP/RNBQKBNR w KQkq e6 0 2";
			// B replies by writing the whole position together with its move, and the program
			// shows that move as 1... e5.
			b.ModifyStatus(fen, "e7e5", GameStatus.Normal, token);
			App.WaitFor(() => app.Status == "1... e5   White to move");
			// Sending the same position with a resigned status ends the game. The program then
			// returns to the start position and the Human vs Computer title.
			b.ModifyStatus(fen, "e7e5", GameStatus.BlackResigned, token);
			Assert.Equal("B has resigned", App.Message());
			App.WaitFor(() => app.Form.ServerEnc == null);
			Assert.Equal(PlayTests.Start, app.Board.FEN);
			Assert.Equal("Human vs Computer", app.Do(() => app.Form.Text));
		}
		b.Logout(token);
	}

	[Fact]
	public void AStalemateIsSentAsADraw()
	{
		Server b = new Server();
		int token = b.Login("b@stalemate", "B", "secret");
		using (App app = LogIn("a@stalemate", "A"))
		{
			// In this position, Qf7 leaves the black king with no legal move and not in check.
			ChallengeToLoadedGame(App.Dialog<MultiplayerForm>(), "whites", "7k/8/6Q1/8/8/8/8/K7 w - - 0 1", "b@stalemate");
			Assert.Equal("A vs B", App.Message());
			app.Click("g6");
			app.Click("f7");
			Assert.Equal("Stalemate!", App.Message());
			// The stalemate reaches B as a draw with White's draw status, because the program
			// played white.
			Assert.Equal("Draw", App.Message());
			Assert.Equal(GameStatus.WhiteDraw, b.GetStatus(token).Status);
			App.WaitFor(() => app.Form.ServerEnc == null);
		}
		b.Logout(token);
	}

	[Fact]
	public void CancelGoesBackAndALoadedGameEndsInADraw()
	{
		Server b = new Server();
		int token = b.Login("b@draw", "B", "secret");
		using (App app = LogIn("a@draw", "A"))
		{
			MultiplayerForm cancelled = App.Dialog<MultiplayerForm>();
			// Cancel closes the dialog and clears the server connection, so logging in again has
			// to open a fresh dialog.
			App.Press(cancelled, "Cancel");
			App.WaitFor(() => app.Form.ServerEnc == null && !cancelled.Visible);
			app.Menu("Game", "Multiplayer...");
			App.Press(App.Dialog<LoginForm>(), "Login");
			ChallengeToLoadedGame(App.Dialog<MultiplayerForm>(), "blacks", "4k3/8/8/8/8/8/4P3/4K3 b - - 0 30", "b@draw");
			Assert.Equal("B vs A", App.Message());
			Assert.Equal("4k3/8/8/8/8/8/4P3/4K3 b - - 0 30", app.Board.FEN);
			app.Menu("Game", "Draw");
			// Answering Yes to the draw question ends the game with BlackDraw, because the program
			// took black.
			App.Message(DialogResult.Yes);
			Assert.Equal("Draw", App.Message());
			Assert.Equal(GameStatus.BlackDraw, b.GetStatus(token).Status);
			App.WaitFor(() => app.Form.ServerEnc == null);
		}
		b.Logout(token);
	}
}
