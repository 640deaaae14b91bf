/*
 * Marks one board square by drawing red L-shaped brackets at its four corners. Position selects
 * the square, and Draw turns it into pixel coordinates using Board.ImageDimension as the square
 * size.
 */
using System.Drawing;

namespace Chess
{
	public class ScreenCursor
	{
		/// <summary>
		/// Bracket arm thickness and length in pixels. Each corner is a width-by-length bar plus a
		/// bar of length minus width beside it, so the two bars never overlap.
		/// </summary>
		const int width = 3;
		const int length = 10;

		int			position;
		SolidBrush	brush;
		int			x;
		int			y;
		
		public int Position
		{
			get
			{
				return this.position;
			}
			set
			{
				this.position = value;
			}
		}
		
		public ScreenCursor()
		{
			// Starting square: 0x24 is 36, which Draw places at column 36 % 8 = 4 and row 36 / 8 =
			// 4.
			this.Position = 0x24;
			this.brush = new SolidBrush(Color.FromArgb(200, 0, 0));
		}
		
		// draws itself to a graphics surface
		public void Draw(Graphics g)
		{
			// Position is a row-major square index, so x and y are the top-left pixel of column
			// Position % 8 and row Position / 8.
			x = Position % 8 * Board.ImageDimension;
			y = Position / 8 * Board.ImageDimension;
			
			g.FillRectangle(brush, x, y, width, length);
			g.FillRectangle(brush, x + width, y, length - width, width);
			g.FillRectangle(brush, x + Board.ImageDimension - width, y, width, length);
			g.FillRectangle(brush, x + Board.ImageDimension - length, y, length - width, width);

			// The bottom corners mirror the top ones, measured up from the square's bottom edge.
			g.FillRectangle(brush, x, y + Board.ImageDimension - length, width, length);
			g.FillRectangle(brush, x + width, y + Board.ImageDimension - width, length - width, width);
			g.FillRectangle(brush, x + Board.ImageDimension - width, y + Board.ImageDimension - length, width, length);
			g.FillRectangle(brush, x + Board.ImageDimension - length, y + Board.ImageDimension - width, length - width, width);
		}
	}
}
