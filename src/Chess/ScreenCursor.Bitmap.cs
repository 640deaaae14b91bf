/*
 * Keyboard cursor drawn over the board: it loads one cursor bitmap from an embedded resource,
 * makes magenta transparent, and draws it at the screen square in Position, which BoardDisplay
 * moves with the arrow keys.
 */
using System.Drawing;
using System.Reflection;

namespace Chess
{
	public class ScreenCursor
	{	
		private int position;
		private Bitmap[] images;
		private int activeImage;
		
		public int Position
		{
			get { return this.position; }
			set { this.position = value; }
		}
		
		public ScreenCursor()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			images = new Bitmap[1];
			images[0] = new Bitmap(assembly.GetManifestResourceStream("Chess.cursor.bmp"));
			images[0].MakeTransparent(Color.Magenta);
			position = 0;
			activeImage = 0;
		}
		
		public void Draw(Graphics graphics)
		{
			// Position 11 draws at (90, 30), the top-left corner of the fourth column in the
			// second row.
			graphics.DrawImage(images[activeImage], position % 8 * Board.ImageDimension, position / 8 * Board.ImageDimension);
		}
	}
}
