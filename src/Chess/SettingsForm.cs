/*
 * Builds a fixed-size dialog entirely in code to edit part of a shared Settings object. The
 * constructor lays out the controls, hooks their events and then calls load() to copy the current
 * settings into them. OK runs save(), which writes the control values back into the same Settings
 * instance and persists them through Settings.Save, then sets IsOK; Cancel only closes. Username,
 * screen name, password, OrigImg and RotatedBoard are left as they are. Ticking two-player mode
 * disables the side, opponent and difficulty panels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Chess
{
	public class SettingsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The caller's own instance; save() changes it in place, so the caller sees new values
		/// without reloading the file.
		/// </summary>
		private Settings settings;
		private Panel panel1;
		private Panel panel2;
		private Panel panel3;
		private RadioButton black;
		private RadioButton white;
		private RadioButton localAI;
		private RadioButton webService;
		private CheckBox useCursor;
		private CheckBox twoPlayer;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private TrackBar difficulty;
		private Button cancel;
		private Button ok;
		/// <summary>
		/// Stays false for every close except through OK, so the caller reads it after the dialog
		/// shuts to decide whether anything changed.
		/// </summary>
		public bool IsOK;

		public SettingsForm(Settings settings)
		{
			this.settings = settings;
			IsOK = false;

			this.ClientSize = new System.Drawing.Size(240, 304);
			this.Text = "Settings";
			// With no control box there is no title-bar close button, which leaves the two buttons
			// as the way out.
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;

			this.Controls.Add(twoPlayer = new CheckBox());
			this.twoPlayer.Location = new Point(88, 16);
			this.twoPlayer.Size = new Size(128, 24);
			this.twoPlayer.Text = "Two-player mode";
			// Hooked before load() runs, so a stored two-player setting flips Checked from false
			// to true and disables the panels at once; when it stays false no event fires and the
			// panels keep their default enabled state.
			this.twoPlayer.CheckStateChanged += new EventHandler(twoPlayer_CheckStateChanged);

			// Radio buttons in different panels form separate groups, so the side choice and the
			// opponent choice are each exclusive on their own.
			Controls.Add(panel1 = new Panel());
			panel1.Controls.Add(black = new RadioButton());
			panel1.Controls.Add(white = new RadioButton());
			panel1.Controls.Add(label1 = new Label());
			panel1.Location = new Point(8, 56);
			panel1.Size = new Size(224, 40);
			black.Location = new Point(104, 20);
			black.Size = new Size(72, 16);
			black.Text = "black";
			white.Location = new Point(104, 0);
			white.Size = new Size(72, 16);
			white.Text = "white";
			label1.Location = new Point(40, 12);
			label1.Size = new Size(72, 24);
			label1.Text = "Play with";

			Controls.Add(panel2 = new Panel());
			panel2.Controls.Add(webService = new RadioButton());
			panel2.Controls.Add(localAI = new RadioButton());
			panel2.Controls.Add(label2 = new Label());
			panel2.Location = new Point(8, 112);
			panel2.Size = new Size(224, 40);
			webService.Location = new Point(104, 20);
			webService.Size = new Size(104, 16);
			webService.Text = "web service";
			localAI.Location = new Point(104, 0);
			localAI.Size = new Size(104, 16);
			localAI.Text = "local engine";
			label2.Location = new Point(32, 12);
			label2.Size = new Size(72, 24);
			label2.Text = "Opponent";

			Controls.Add(panel3 = new Panel());
			panel3.Controls.Add(label4 = new Label());
			panel3.Controls.Add(difficulty = new TrackBar());
			panel3.Controls.Add(label3 = new Label());
			panel3.Location = new Point(8, 152);
			panel3.Size = new Size(224, 56);
			label4.Location = new Point(112, 38);
			label4.Size = new Size(120, 24);
			label4.Text = "1   2   3   4   5   6";
			difficulty.LargeChange = 1;
			difficulty.Location = new Point(104, 8);
			// Settings.DifficultyLevel must lie in 1 to 6 when load() runs, because setting
			// TrackBar.Value outside Minimum to Maximum throws.
			difficulty.Maximum = 6;
			difficulty.Minimum = 1;
			difficulty.Size = new Size(120, 64);
			difficulty.Value = 1;
			label3.Location = new Point(40, 16);
			label3.Size = new Size(80, 40);
			label3.Text = "Difficulty\r\n     level";

			Controls.Add(useCursor = new CheckBox());
			useCursor.Location = new Point(88, 216);
			useCursor.Size = new Size(88, 24);
			useCursor.Text = "Use cursor";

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

			// Runs last, since it writes into controls that must already exist.
			load();
		}

		private void button_Click(object sender, EventArgs e)
		{
			// Both buttons share this handler; only OK saves before the form closes.
			if (sender == ok)
			{
				save();
				IsOK = true;
			}
			this.Close();
		}

		private void load()
		{
			twoPlayer.Checked = settings.TwoPlayer;
			// Checking one radio button clears its partner in the same panel, so only one
			// assignment is needed.
			if (settings.HumanIsWhite)
			{ white.Checked = true; }
			else
			{ black.Checked = true; }
			if (settings.LocalAI)
			{ localAI.Checked = true; }
			else
			{ webService.Checked = true; }
			difficulty.Value = settings.DifficultyLevel;
			useCursor.Checked = settings.UseCursor;
		}

		private void save()
		{
			settings.TwoPlayer = twoPlayer.Checked;
			// Black is implied whenever white is not checked.
			settings.HumanIsWhite = white.Checked;
			settings.LocalAI = localAI.Checked;
			settings.DifficultyLevel = difficulty.Value;
			settings.UseCursor = useCursor.Checked;
			settings.Save();
		}

		private void twoPlayer_CheckStateChanged(object sender, EventArgs e)
		{
			// The cursor option stays enabled because it matters in either mode.
			panel1.Enabled = panel2.Enabled = panel3.Enabled = !twoPlayer.Checked;
		}
	}
}
