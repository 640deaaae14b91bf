using System;
using System.Drawing;
using System.Windows.Forms;

namespace Chess
{
	/// <summary>
	/// Shows the same Board as BoardDisplay for editing: a drag moves a piece, a tap shows a menu
	/// to put any piece on the square or to empty it.
	/// </summary>
	public class EditBoardDisplay : Control
	{
		// Menu entries in order; the last one, a space, empties the square.
		private const string types = "KQRBNPkqrbnp ";
		private static readonly string[] names = { "White king", "White queen", "White rook", "White bishop", "White knight", "White pawn",
			"Black king", "Black queen", "Black rook", "Black bishop", "Black knight", "Black pawn", "Empty" };
		
		private Board board;
		private ContextMenu menu;
		private int from;
		private int tapped;
		
		public EditBoardDisplay(Board board): base()
		{
			this.board = board;
			base.Size = board.Size;
			menu = new ContextMenu();
			for (int i = 0; i < names.Length; ++i)
			{
				menu.MenuItems.Add(names[i], new EventHandler(menu_Click));
			}
			MouseDown += new MouseEventHandler(this.handleDown);
			MouseUp += new MouseEventHandler(this.handleUp);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawImage(board.OffImage, 0, 0);
		}
		
		// Nothing to do because the whole control is repaint
		protected override void OnPaintBackground(PaintEventArgs e) {}
		
		// Squares map as in BoardDisplay, rotated boards included; -1 outside the board.
		private int Position(int x, int y)
		{
			if (x < 0 || y < 0 || x >= Size.Width || y >= Size.Height)
			{
				return -1;
			}
			int position = (y / Board.ImageDimension) * 8 + x / Board.ImageDimension;
			return board.Rotated ? 63 - position : position;
		}
		
		private void handleDown(object o, MouseEventArgs e)
		{
			from = Position(e.X, e.Y);
		}
		
		private void handleUp(object o, MouseEventArgs e)
		{
			int to = Position(e.X, e.Y);
			if (from < 0 || to < 0)
			{
				return;
			}
			if (to == from)
			{
				tapped = to;
				menu.Show(this, new Point(e.X, e.Y));
			}
			else if (board.Squares[from] != null)
			{
				// A piece on the target is replaced.
				board.Squares[to] = board.Squares[from];
				board.Squares[to].Position = to;
				board.Squares[from] = null;
				Redraw();
			}
		}
		
		private void menu_Click(object o, EventArgs e)
		{
			Piece piece = Piece.GeneratePiece(board, types[((MenuItem) o).Index]);
			if (piece != null)
			{
				piece.Position = tapped;
			}
			board.Squares[tapped] = piece;
			Redraw();
		}
		
		private void Redraw()
		{
			board.DrawWholeBoard();
			Refresh();
		}
	}
}
