/*
 * Asks the player which piece a pawn becomes. GetPromotion shows the form modally and, once the
 * Promote handler has closed it, returns the letter that handler stored in type, which is 'q' if
 * none was stored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Chess
{
	public class PromotionForm: Form
	{
		RadioButton queen;
		RadioButton rook;
		RadioButton bishop;
		RadioButton knight;
		Button		promote;

		/// <summary>
		/// Lowercase piece letter handed back by GetPromotion: 'q', 'r', 'b' or 'n'. It starts as
		/// 'q', so a dialog closed without clicking Promote still yields a queen.
		/// </summary>
		char	type;
		
		public char GetPromotion()
		{
			// Blocks until the form closes, so type is read only after the player's choice is
			// stored.
			base.ShowDialog();
			return type;
		}

		public PromotionForm()
		{
			type = 'q';
			this.ClientSize = new Size(240, 100);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			// With no control box the title bar has no close button, which leaves Promote as the
			// form's way out.
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.Text = "Promotion";
			
			this.Controls.Add(this.queen = new RadioButton());
			// Preselected to agree with the 'q' default held in type.
			this.queen.Checked = true;
			this.queen.Location = new Point(16, 8);
			this.queen.Size = new Size(96, 16);
			this.queen.Text = "QUEEN";

			this.Controls.Add(this.rook = new RadioButton());
			this.rook.Location = new Point(16, 32);
			this.rook.Size = new Size(96, 16);
			this.rook.Text = "ROOK";

			this.Controls.Add(this.bishop = new RadioButton());
			this.bishop.Location = new Point(112, 8);
			this.bishop.Size = new Size(96, 16);
			this.bishop.Text = "BISHOP";

			this.Controls.Add(this.knight = new RadioButton());
			this.knight.Location = new Point(112, 32);
			this.knight.Size = new Size(96, 16);
			this.knight.Text = "KNIGHT";

			this.Controls.Add(this.promote = new Button());
			this.promote.Location = new Point(104, 64);
			this.promote.Size = new Size(96, 24);
			this.promote.Text = "Promote";
			this.promote.Click += new EventHandler(promote_Click);
		}

		private void promote_Click(object sender, EventArgs e)
		{
			// All four radio buttons sit directly on this form, so checking one clears the others.
			// The first checked button in this chain decides the letter, and knight maps to 'n'.
			if (queen.Checked)
			{
				type = 'q';
			}
			else if (knight.Checked)
			{
				type = 'n';
			}
			else if (bishop.Checked)
			{
				type = 'b';
			}
			else if (rook.Checked)
			{
				type = 'r';
			}
			this.Close();
		}
	}
}
