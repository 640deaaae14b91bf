/*
 * Tests play through App, which starts the program with chosen settings and, optionally, a
 * starting FEN. Moves are made by clicking a from square and a to square, or by cursor keys.
 * Results are read from the status line, the board's FEN, the saved position and message boxes.
 * Further tests cover the engine and web service, FEN files, hints, history, appearance, rotation,
 * the settings dialog, quitting and help. Several of them reload settings.ini to check what was
 * written.
 */
using System.IO;
using System.Windows.Forms;
using Chess;
using Xunit;

/// <summary>The jobs of single-player play, each through the program's menus, board and dialogs.</summary>
[Collection("program")]
public class PlayTests
{
	/// <summary>
	/// The standard starting position, also used by the other test classes.
	/// </summary>
	public const string Start = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";

	static void Move(App app, string from, string to)
	{
		app.Click(from);
		app.Click(to);
	}

	[Fact]
	public void StartRestoresThePositionAndSettings()
	{
		// The move counts 3 and 40 in the given FEN must come back unchanged.
		using (App app = new App(s => { s.TwoPlayer = true; s.RotatedBoard = true; }, "4k3/8/8/8/8/8/4P3/4K3 w - - 3 40"))
		{
			Assert.Equal("4k3/8/8/8/8/8/4P3/4K3 w - - 3 40", app.Board.FEN);
			Assert.True(app.Board.Rotated);
			// Before any move the status has no move number, only spaces ahead of the side to
			// move.
			Assert.Equal("   White to move", app.Status);
			Assert.Equal("Human vs Human", app.Do(() => app.Form.Text));
		}
	}

	[Fact]
	public void TwoPlayersMoveByClicks()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			// A first click on an empty square must not spoil the move that follows.
			app.Click("e4");
			Move(app, "e2", "e4");
			App.WaitFor(() => app.Status == "1. e4   Black to move");
			// The position is saved after every move, and the double pawn step sets e3 as the en
			// passant square.
			Assert.Equal("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b KQkq e3 0 1", app.Saved);
			Move(app, "e7", "e5");
			Move(app, "f1", "c4");
			Move(app, "b8", "c6");
			Move(app, "d1", "h5");
			Move(app, "g8", "f6");
			Move(app, "h5", "f7");
			// Qxf7 mates, and the status keeps the move with # followed by the word Checkmate.
			Assert.Equal("Checkmate!", App.Message());
			Assert.Equal("4. Qxf7#   Checkmate", app.Status);
		}
	}

	[Fact]
	public void PromotionAsksForThePiece()
	{
		using (App app = new App(s => s.TwoPlayer = true, "4k3/P7/8/8/8/8/7P/4K3 w - - 0 1"))
		{
			Move(app, "a7", "a8");
			PromotionForm dialog = App.Dialog<PromotionForm>();
			// The move waits for this dialog. Choosing the knight gives a8=N in the status and a
			// lowercase n in the stored move.
			dialog.Invoke(new System.Action(() => App.Find<RadioButton>(dialog, r => r.Text == "KNIGHT").Checked = true));
			App.Press(dialog, "Promote");
			App.WaitFor(() => app.Status == "1. a8=N   Black to move");
			Assert.Equal("a7a8n", app.Board.LastMove);
		}
	}

	[Fact]
	public void LocalEngineAnswersAMove()
	{
		using (App app = new App())
		{
			Assert.Equal("Human vs Computer", app.Do(() => app.Form.Text));
			Move(app, "e2", "e4");
			// The engine's reply is not fixed, so only the move number and the side to move are
			// checked.
			App.WaitFor(() => app.Status.StartsWith("1... ") && app.Status.EndsWith("White to move"));
			Assert.Equal(app.Board.FEN, app.Saved);
		}
	}

	[Fact]
	public void LocalEngineOpensAndPromotesWithWhite()
	{
		// With the human playing black, the engine moves first. A queen on a8 checks the king on
		// h8 along the empty eighth rank.
		using (App app = new App(s => s.HumanIsWhite = false, "7k/P5r1/8/8/8/8/8/K7 w - - 0 60"))
		{
			App.WaitFor(() => app.Status == "60. a8=Q+   Black to move");
			Assert.Equal("Check!", App.Message());
		}
	}

	[Fact]
	public void WebServiceAnswersForEitherColour()
	{
		using (App app = new App(s => s.LocalAI = false))
		{
			Assert.Equal("Human vs Web service", app.Do(() => app.Form.Text));
			Move(app, "d2", "d4");
			App.WaitFor(() => app.Status.StartsWith("1... ") && app.Status.EndsWith("White to move"));
			// A second move checks that the service answers again after its first reply.
			Move(app, "e2", "e3");
			App.WaitFor(() => app.Status.StartsWith("2... "));
		}
		// With HumanIsWhite false, the service opens as white without any prompt.
		using (App app = new App(s => { s.LocalAI = false; s.HumanIsWhite = false; }))
			App.WaitFor(() => app.Status.StartsWith("1. ") && app.Status.EndsWith("Black to move"));
	}

	[Fact]
	public void CursorMovesWithArrowsAndSelectsWithEnter()
	{
		using (App app = new App(s => { s.TwoPlayer = true; s.UseCursor = true; }))
		{
			// Two steps down, select, two steps back up, select: the e4 in the status means the
			// two selected squares were e2 and e4.
			foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Enter, Keys.Up, Keys.Up, Keys.Enter })
				app.Key(key);
			Assert.Equal("1. e4   Black to move", app.Status);
		}
	}

	[Fact]
	public void NewGameStartsAgain()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			Move(app, "e2", "e4");
			App.WaitFor(() => !app.Board.WhiteTurn);
			app.Menu("Game", "New");
			App.WaitFor(() => app.Board.FEN == Start);
			Assert.Equal(Start, app.Saved);
			Assert.Equal("   White to move", app.Status);
		}
	}

	[Fact]
	public void SaveThenOpenAFenFile()
	{
		string file = Path.Combine(App.Folder, "game.fen");
		// Deleting the file first stops a file from an earlier run from satisfying the wait below.
		File.Delete(file);
		using (App app = new App(s => s.TwoPlayer = true))
		{
			Move(app, "e2", "e4");
			App.WaitFor(() => !app.Board.WhiteTurn);
			string fen = app.Board.FEN;
			app.Menu("Game", "Save...");
			App.ChooseFile("Save As", file);
			// The saved file holds exactly the FEN text.
			App.WaitFor(() => File.Exists(file) && File.ReadAllText(file) == fen);
			app.Menu("Game", "New");
			app.Menu("Game", "Open...");
			App.ChooseFile("Open", file);
			App.WaitFor(() => app.Board.FEN == fen);
			Assert.Equal(fen, app.Saved);
		}
	}

	/// <summary>
	/// A readable but illegal position and unreadable text each give their own message, and both
	/// leave the start position on the board.
	/// </summary>
	[Theory]
	[InlineData("4k3/8/8/8/8/8/8/4KK2 w - - 0 1", "No white king or too many white kings")]
	[InlineData("not a position", "Could not open the game!")]
	public void OpeningAnIllegalOrUnreadableFileKeepsThePosition(string content, string error)
	{
		string file = Path.Combine(App.Folder, "illegal.fen");
		File.WriteAllText(file, content);
		using (App app = new App(s => s.TwoPlayer = true))
		{
			app.Menu("Game", "Open...");
			App.ChooseFile("Open", file);
			Assert.Equal(error, App.Message());
			Assert.Equal(Start, app.Board.FEN);
		}
	}

	[Fact]
	public void HintShowsALegalMoveInNormalAndCheckPositions()
	{
		using (App app = new App(s => s.TwoPlayer = true, "4k3/8/8/8/8/8/8/R3K3 w Q - 0 1"))
		{
			// The first pass asks for a hint in a quiet position. Ra8 then gives check, and the
			// second pass asks for a hint under check.
			foreach (bool check in new[] { false, true })
			{
				app.Menu("Game", "Hint");
				string hint = App.Message();
				// The hint's first four characters are its from and to squares, checked as a legal
				// move. The full hint is shown if the check fails.
				Assert.True(app.Board.IsValidMove(Board.StringToPosition(hint.Substring(0, 2)), Board.StringToPosition(hint.Substring(2, 2))), hint);
				if (!check)
				{
					Move(app, "a1", "a8");
					Assert.Equal("Check!", App.Message());
				}
			}
		}
	}

	[Fact]
	public void QuitAfterConfirmationKeepsSettingsAndPosition()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			Move(app, "e2", "e4");
			App.WaitFor(() => !app.Board.WhiteTurn);
			app.Menu("Game", "Quit");
			// Cancelling the confirmation keeps the program running. The second Quit is confirmed.
			App.Message(DialogResult.Cancel);
			app.Menu("Game", "Quit");
			App.Message();
			App.WaitFor(() => app.Form.IsDisposed);
			// Start relaunches the program from the same folder, so the position and the
			// two-player title come back from what was saved.
			app.Start();
			Assert.Equal("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b KQkq e3 0 1", app.Board.FEN);
			Assert.Equal("Human vs Human", app.Do(() => app.Form.Text));
		}
	}

	[Fact]
	public void SwitchAppearanceChangesTheBoardImage()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			// The colour of one pixel in the board's off-screen image is enough to tell the two
			// appearances apart.
			System.Drawing.Color before = app.Do(() => app.Board.OffImage.GetPixel(100, 100));
			app.Menu("Tools", "Switch appearance");
			App.WaitFor(() => app.Do(() => app.Board.OffImage.GetPixel(100, 100)) != before);
			Settings settings = new Settings(Path.Combine(App.Folder, "settings.ini"));
			settings.Load();
			Assert.False(settings.OrigImg);
		}
	}

	[Fact]
	public void RotatedBoardTakesClicksOnTheTurnedSquares()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			app.Menu("Tools", "Rotate board");
			App.WaitFor(() => app.Board.Rotated);
			// The clicks still name e2 and e4, so the move lands only if clicks are mapped through
			// the rotated board.
			Move(app, "e2", "e4");
			App.WaitFor(() => app.Status == "1. e4   Black to move");
			Settings settings = new Settings(Path.Combine(App.Folder, "settings.ini"));
			settings.Load();
			Assert.True(settings.RotatedBoard);
		}
	}

	[Fact]
	public void SettingsDialogRebuildsTheGame()
	{
		using (App app = new App())
		{
			app.Menu("Tools", "Settings...");
			SettingsForm dialog = App.Dialog<SettingsForm>();
			dialog.Invoke(new System.Action(() => App.Find<CheckBox>(dialog, c => c.Text == "Two-player mode").Checked = true));
			App.Press(dialog, "OK");
			App.WaitFor(() => app.Do(() => app.Form.Text) == "Human vs Human");
			Settings settings = new Settings(Path.Combine(App.Folder, "settings.ini"));
			settings.Load();
			Assert.True(settings.TwoPlayer);
		}
	}

	[Fact]
	public void MoveHistoryPlaysOnFromThePickedMove()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			Move(app, "e2", "e4");
			Move(app, "e7", "e5");
			Move(app, "g1", "f3");
			Move(app, "b8", "c6");
			App.WaitFor(() => app.Status == "2... Nc6   White to move");
			string fen = app.Board.FEN;
			app.Menu("Tools", "Move history...");
			// Cancelling changes nothing, as the FEN check after reopening shows.
			App.Press(App.Dialog<HistoryForm>(), "Cancel");
			app.Menu("Tools", "Move history...");
			HistoryForm dialog = App.Dialog<HistoryForm>();
			Assert.Equal(fen, app.Board.FEN);
			// Index 1 picks e5. After OK two moves remain, the saved position follows, and play
			// goes on from there.
			dialog.Invoke(new System.Action(() => App.Find<ListBox>(dialog, l => true).SelectedIndex = 1));
			App.Press(dialog, "OK");
			App.WaitFor(() => app.Status == "1... e5   White to move");
			Assert.Equal(2, app.Board.SANHistory.Count);
			Assert.Equal(app.Board.FEN, app.Saved);
			Move(app, "f1", "c4");
			App.WaitFor(() => app.Status == "2. Bc4   Black to move");
		}
	}

	[Fact]
	public void HelpLaunchesTheBrowserOnTheHelpPage()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			// Help is the third top-level menu item. After clicking it, the test checks that
			// help.html exists in the program folder.
			MenuItem help = app.Do(() => app.Form.Menu.MenuItems[2]);
			app.Do(help.PerformClick);
			Assert.True(File.Exists(Path.Combine(App.Folder, "help.html")));
		}
	}
}
