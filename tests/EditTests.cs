/*
 * Drives the board editor end to end. Put opens the editor's context menu through reflection and
 * clicks a piece entry. The test builds a position square by square, sets castling rights in the
 * FEN settings dialog, plays from that position and castles. It then goes back into the editor,
 * adds a second white king and checks that Play refuses the position and leaves the editor on the
 * form.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Chess;
using Xunit;

/// <summary>Edit board, move history and multiplayer, each through the program's menus and dialogs.</summary>
[Collection("program")]
public class EditTests
{
	/// <summary>Taps a square of the editor and picks a piece from the menu that the tap shows.</summary>
	static void Put(App app, EditBoardDisplay editor, string square, string piece)
	{
		// The menu is a private field, so reflection reads it. The Popup handler below reports
		// when the tap has really opened it.
		ContextMenu menu = (ContextMenu) typeof(EditBoardDisplay).GetField("menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
		bool shown = false;
		EventHandler popup = (o, e) => shown = true;
		menu.Popup += popup;
		MouseEventArgs mouse = app.Mouse(Board.StringToPosition(square));
		app.Post(() => App.Raise(editor, "OnMouseDown", mouse));
		// The menu runs its own loop until it is hidden, as a user's pick would.
		IAsyncResult up = app.Form.BeginInvoke(new Action(() => App.Raise(editor, "OnMouseUp", mouse)));
		// Blocks until Popup has fired, so the pick below runs while the menu is open.
		App.WaitFor(() => shown);
		app.Do(() =>
		{
			menu.MenuItems.Cast<MenuItem>().First(item => item.Text == piece).PerformClick();
			// Hide is looked up with both public and non-public flags, so it is found either way.
			// Hiding ends the menu's loop, which lets the posted mouse-up call return.
			typeof(ContextMenu).GetMethod("Hide", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(menu, null);
		});
		// Waiting for the mouse-up call to finish keeps one Put from overlapping the next.
		App.WaitFor(() => up.IsCompleted);
		// Unhooking stops handlers from piling up on the shared menu across calls.
		menu.Popup -= popup;
	}

	[Fact]
	public void EditedPositionPlaysAndAnIllegalOneStaysInTheEditor()
	{
		using (App app = new App(s => s.TwoPlayer = true))
		{
			app.Menu("Tools", "Edit board");
			Assert.Equal("Editing mode", App.Message());
			Assert.Equal("Drag to move; tap to show menu", app.Status);
			EditBoardDisplay editor = app.Do(() => app.Form.Controls.OfType<EditBoardDisplay>().First());
			app.Menu("Game", "Empty board");
			Put(app, editor, "e1", "White king");
			Put(app, editor, "a1", "White rook");
			Put(app, editor, "e7", "Black king");
			// Dragging the king from e7 to e8 tests the editor's drag path as well as its menu.
			app.Drag(editor, Board.StringToPosition("e7"), Board.StringToPosition("e8"));
			app.Menu("Tools", "Settings...");
			FENSettingsForm dialog = App.Dialog<FENSettingsForm>();
			// Castling rights come from this dialog, not from the pieces. Ticking white queen side
			// is what puts the Q into the FEN checked below.
			dialog.Invoke(new System.Action(() => App.Find<CheckBox>(dialog, c => c.Text == "white queen side").Checked = true));
			App.Press(dialog, "OK");
			app.Menu("Game", "Play");
			Assert.Equal("Playing mode", App.Message());
			Assert.Equal("4k3/8/8/8/8/8/8/R3K3 w Q - 0 1", app.Board.FEN);
			app.Click("e1");
			// With the rook on a1 and the Q right set, e1 to c1 castles long.
			app.Click("c1");
			App.WaitFor(() => app.Status == "1. O-O-O   Black to move");

			app.Menu("Tools", "Edit board");
			App.Message();
			editor = app.Do(() => app.Form.Controls.OfType<EditBoardDisplay>().First());
			// The king now stands on c1, so a second white king on h1 makes the position illegal.
			Put(app, editor, "h1", "White king");
			app.Menu("Game", "Play");
			Assert.Equal("No white king or too many white kings", App.Message());
			Assert.True(app.Do(() => app.Form.Controls.Contains(editor)));
		}
	}
}
