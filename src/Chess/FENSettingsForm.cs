/*
 * Lets the user view and change the parts of an edited position that are not on the squares. The
 * constructor only builds and lays out the controls. InitSettings must run before the dialog is
 * shown, to copy the board's values into them. Otherwise OK writes back the controls' defaults: no
 * side checked, no castling, halfmove clock 0, move 1. On OK, button_Click copies the control
 * values into the same Board, and either button closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Chess
{
	/// <summary>
	/// Modal dialog for the parts of an edited position that are not on the squares: side to move,
	/// castling, en passant square and clocks. Only OK writes them to the board.
	/// </summary>
	public class FENSettingsForm : Form
	{
		/// <summary>
		/// The board that InitSettings reads and an OK click overwrites; the dialog keeps no copy,
		/// so Cancel leaves the board unchanged.
		/// </summary>
		private Board board;
		private Panel panel1;
		private RadioButton white;
		private RadioButton black;
		private Label label1;
		private CheckBox[] castle;
		private Label label2;
		private TextBox ep;
		private Label label3;
		private NumericUpDown ply;
		private Label label4;
		private NumericUpDown moves;
		private Label label5;
		private Button cancel;
		private Button ok;
		
		public FENSettingsForm(Board board)
		{
			this.board = board;
			this.ClientSize = new Size(240, 304);
			this.Text = "Position settings";
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			
			// The two radio buttons get a panel of their own because WinForms groups radio buttons
			// by container: checking one unchecks only the others in the same panel.
			Controls.Add(panel1 = new Panel());
			panel1.Controls.Add(black = new RadioButton());
			panel1.Controls.Add(white = new RadioButton());
			panel1.Controls.Add(label1 = new Label());
			panel1.Location = new Point(8, 8);
			panel1.Size = new Size(224, 40);
			black.Location = new Point(104, 20);
			black.Size = new Size(72, 16);
			black.Text = "black";
			white.Location = new Point(104, 0);
			white.Size = new Size(72, 16);
			white.Text = "white";
			label1.Location = new Point(32, 12);
			label1.Size = new Size(72, 24);
			label1.Text = "To move";
			
			// white king side, white queen side, black king side, black queen side
			castle = new CheckBox[4];
			// Labels in the same index order as castle; InitSettings and button_Click rely on that
			// order, so changing it here alone would show and set the wrong side's rights.
			string[] names = { "white king side", "white queen side", "black king side", "black queen side" };
			for (int i = 0; i < 4; ++i)
			{
				Controls.Add(castle[i] = new CheckBox());
				// The boxes are 24 pixels apart: i = 0 sits at y = 56 and i = 3 at y = 128, ending
				// at 152, just above the en passant box at 156.
				castle[i].Location = new Point(88, 56 + i * 24);
				castle[i].Size = new Size(144, 24);
				castle[i].Text = names[i];
			}
			Controls.Add(label2 = new Label());
			label2.Location = new Point(24, 60);
			label2.Size = new Size(64, 24);
			label2.Text = "Castling";
			
			Controls.Add(ep = new TextBox());
			ep.Location = new Point(112, 156);
			ep.Size = new Size(48, 20);
			Controls.Add(label3 = new Label());
			label3.Location = new Point(24, 158);
			label3.Size = new Size(88, 24);
			label3.Text = "En passant";
			
			Controls.Add(ply = new NumericUpDown());
			ply.Location = new Point(112, 184);
			ply.Size = new Size(64, 20);
			ply.Maximum = 1000;
			Controls.Add(label4 = new Label());
			label4.Location = new Point(24, 186);
			label4.Size = new Size(88, 24);
			label4.Text = "Halfmove clock";
			
			Controls.Add(moves = new NumericUpDown());
			moves.Location = new Point(112, 212);
			moves.Size = new Size(64, 20);
			moves.Minimum = 1;
			moves.Maximum = 1000;
			Controls.Add(label5 = new Label());
			label5.Location = new Point(24, 214);
			label5.Size = new Size(88, 24);
			label5.Text = "Move number";
			
			Controls.Add(cancel = new Button());
			cancel.Location = new Point(16, 248);
			cancel.Size = new Size(88, 24);
			cancel.Text = "Cancel";
			cancel.Click += new EventHandler(button_Click);
			
			Controls.Add(ok = new Button());
			ok.Location = new Point(136, 248);
			ok.Size = new Size(88, 24);
			ok.Text = "OK";
			ok.Click += new EventHandler(button_Click);
		}
		
		public void InitSettings()
		{
			white.Checked = board.WhiteTurn;
			black.Checked = !board.WhiteTurn;
			castle[0].Checked = board.CastleWhiteKingSide;
			castle[1].Checked = board.CastleWhiteQueenSide;
			castle[2].Checked = board.CastleBlackKingSide;
			castle[3].Checked = board.CastleBlackQueenSide;
			ep.Text = board.EP > -1 ? Board.PositionToString(board.EP) : "-";
			// A NumericUpDown throws ArgumentOutOfRangeException for a Value outside its Minimum
			// and Maximum, so board.Ply must lie in 0..1000 and board.Moves in 1..1000; a Ply of
			// 1200, for example, stops InitSettings here.
			ply.Value = board.Ply;
			moves.Value = board.Moves;
		}
		
		private void button_Click(object sender, EventArgs e)
		{
			if (sender == ok)
			{
				// black need not be read, since the shared panel makes an unchecked white mean
				// black to move.
				board.WhiteTurn = white.Checked;
				board.CastleWhiteKingSide = castle[0].Checked;
				board.CastleWhiteQueenSide = castle[1].Checked;
				board.CastleBlackKingSide = castle[2].Checked;
				board.CastleBlackQueenSide = castle[3].Checked;
				// Anything but a square name, such as "-", means no en passant square.
				board.EP = Board.StringToPosition(ep.Text.Trim());
				board.Ply = (int) ply.Value;
				board.Moves = (int) moves.Value;
			}
			this.Close();
		}
	}
}
