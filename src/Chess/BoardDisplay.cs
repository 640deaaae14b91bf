/*
 * A Windows Forms control that shows a display Board and turns clicks and keys into square
 * selections. The constructor builds the board, loads the sprite sheet from an embedded resource
 * picked by the settings, and sizes the control to 240 pixels. Mouse clicks, and arrow and Enter
 * keys when UseCursor is on, end in Select, which passes the square to Board.Select, repaints the
 * reported area and, after a finished move, updates the form and either autosaves or sends the
 * move to the server. Input is ignored while CanReceiveInput is false.
 */
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace Chess
{
	public class BoardDisplay : Control
	{	
		private MainForm form;
		private Board board;
		private bool canReceiveInput;
		
		private ScreenCursor cursor;
		private KeyEventHandler cursorHandler;
		private MouseEventHandler pointerHandler;
		
		public MainForm Form
		{
			get { return this.form; }
		}
		
		public Board Board
		{
			get { return this.board; }
		}
		
		public bool UseCursor
		{
			get
			{
				return cursor != null;
			}
			set
			{
				// The key handler is registered with the form only once; turning the cursor off
				// removes it again.
				if (value)
				{
					if (cursor == null)
					{
						cursor = new ScreenCursor();
						form.AddKeyHandler(cursorHandler = new KeyEventHandler(this.handleCursor));
					}
				}
				else
				{
					if (cursor != null)
					{
						form.RemoveKeyHandler(cursorHandler);
						cursor = null;
						cursorHandler = null;
					}
				}
			}
		}
		
		public bool CanReceiveInput
		{
			get { return this.canReceiveInput; }
			set { this.canReceiveInput = value; }
		}
		
		public BoardDisplay(MainForm form): base()
		{
			this.form = form;
			board = new Board(true);
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			board.Images = new Bitmap(assembly.GetManifestResourceStream(form.Settings.OrigImg ? "Chess.original.png" : "Chess.blue&white.png"));
			board.Rotated = form.Settings.RotatedBoard;
			base.Size = board.Size;
			MouseDown += pointerHandler = new MouseEventHandler(this.handlePointer);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The whole board comes from the off-screen bitmap; the cursor is drawn on top of it.
			e.Graphics.DrawImage(board.OffImage, 0, 0);
			if (UseCursor)
			{
				cursor.Draw(e.Graphics);
			}
		}
		
		// Nothing to do because the whole control is repaint
		protected override void OnPaintBackground(PaintEventArgs e) {}
		
		// On a desktop runtime the arrow keys reach KeyDown only as input keys of the control
		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}
		
		private void handlePointer(object o, MouseEventArgs e)
		{
			if (!CanReceiveInput)
			{
				return;
			}
			
			// Pixel to screen square: a click at (100, 50) gives row 1 and column 3, square 11
			// (d7), or 52 when the board is rotated.
			int position = (e.Y / Board.ImageDimension) * 8 + e.X / Board.ImageDimension;
			this.Select(board.Rotated ? 63 - position : position);
		}
		
		private void handleCursor(object sender, KeyEventArgs e)
		{
			if (!CanReceiveInput)
			{
				return;
			}
			switch (e.KeyData)
			{
				case Keys.Up:
					// Cursor positions are screen squares; only Enter maps them back to a board
					// square. Each repaint rectangle spans the old and new squares; moving up it
					// starts at the new square and is two squares tall.
					if (cursor.Position >= 8)
					{
						cursor.Position -= 8;
						Invalidate(new Rectangle(cursor.Position % 8 * Board.ImageDimension, cursor.Position / 8 * Board.ImageDimension, Board.ImageDimension, 2 * Board.ImageDimension));
						Update();
					}
					break;
				case Keys.Down:
					if (cursor.Position < 56)
					{
						cursor.Position += 8;
						// Starts one row above the new square, at the old one.
						Invalidate(new Rectangle(cursor.Position % 8 * Board.ImageDimension, (cursor.Position / 8 - 1) * Board.ImageDimension, Board.ImageDimension, 2 * Board.ImageDimension));
						Update();
					}
					break;
				case Keys.Left:
					if (cursor.Position % 8 > 0)
					{
						cursor.Position--;
						Invalidate(new Rectangle(cursor.Position % 8 * Board.ImageDimension, cursor.Position / 8 * Board.ImageDimension, 2 * Board.ImageDimension, Board.ImageDimension));
						Update();
					}
					break;
				case Keys.Right:
					if (cursor.Position % 8 < 7)
					{
						cursor.Position++;
						// Starts one column left of the new square, at the old one.
						Invalidate(new Rectangle((cursor.Position - 1) % 8 * Board.ImageDimension, cursor.Position / 8 * Board.ImageDimension, 2 * Board.ImageDimension, Board.ImageDimension));
						Update();
					}
					break;
			    case Keys.Enter:
					this.Select(board.Rotated ? 63 - cursor.Position : cursor.Position);
					break;
			}
		}
		
		public void Select(int position)
		{
			ModifiedStatus modifiedStatus = board.Select(position);
			if (modifiedStatus == ModifiedStatus.NeedRepaint)
			{
				Invalidate(board.InvalidRect);
				Update();
			}
			else if (modifiedStatus == ModifiedStatus.Change)
			{
				Invalidate(board.InvalidRect);
				Update();
				form.SetTurnInformation();
				// Without a server connection the game is saved after every move.
				if (form.ServerEnc == null)
				{
					form.AutoSave();
				}
				// Send if the user (not the server) moved
				else if (board.LastMove != form.ServerEnc.LastMove)
				{
					form.ServerEnc.Thread.SendMove(board.FEN, board.LastMove, form.ServerEnc.Game.Status);
				}
			}
		}
	}
}
