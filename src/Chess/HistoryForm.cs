using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Chess
{
	/// <summary>
	/// Modal list of the moves played; GetIndex returns how many moves Board.StartFrom keeps to
	/// show the position right after the picked one, or -1.
	/// </summary>
	public class HistoryForm : Form
	{
		private ListBox moves;
		private Button cancel;
		private Button ok;
		private int index;
		
		public HistoryForm(ArrayList sanHistory)
		{
			index = -1;
			this.ClientSize = new Size(240, 304);
			this.Text = "Move history";
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			
			Controls.Add(moves = new ListBox());
			moves.Location = new Point(16, 16);
			moves.Size = new Size(208, 216);
			foreach (string san in sanHistory)
			{
				moves.Items.Add(san);
			}
			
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
		
		public int GetIndex()
		{
			ShowDialog();
			return index;
		}
		
		private void button_Click(object sender, EventArgs e)
		{
			// The move at list index i is move i + 1 of the history.
			if (sender == ok && moves.SelectedIndex > -1)
			{
				index = moves.SelectedIndex + 1;
			}
			this.Close();
		}
	}
}
