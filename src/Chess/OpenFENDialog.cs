/*
 * Lets the user pick a .fen file from the given folder. Existing files appear by name, without
 * extension, in a combo box. The Open and Cancel menu items share one handler that closes the
 * form. The caller reads OpenFile afterwards, which is set only when Open is chosen with a
 * selection and stays null otherwise.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Chess
{
	public class OpenFENDialog : Form
	{
		private string path;
		private ComboBox files;
		private MenuItem open;
		private MenuItem cancel;
		public string OpenFile;
		
		public OpenFENDialog(string path)
		{
			this.path = path;
			
			Text = "Open file";
			Menu = new MainMenu();
			Menu.MenuItems.Add(open = new MenuItem());
			open.Text = "Open";
			open.Click += new EventHandler(button_Click);
			Menu.MenuItems.Add(cancel = new MenuItem());
			cancel.Text = "Cancel";
			cancel.Click += new EventHandler(button_Click);
			
			Controls.Add(files = new ComboBox());
			files.Location = new Point(8, 8);
			files.Size = new Size(152, 26);
			// GetFiles returns full paths, which are cut down to bare names, so
			// "C:\games\start.fen" shows as "start". The click handler later rebuilds the path
			// from the folder, the name and ".fen".
			string[] f = Directory.GetFiles(path, "*.fen");
			for(int i = 0; i < f.Length; ++i)	f[i] = Path.GetFileNameWithoutExtension(f[i]);
			files.DataSource = f;
			files.SelectedIndex = files.Items.Count > 0 ? 0 : -1;
		}
		
		private void button_Click(object sender, EventArgs e)
		{
			if(sender == open && files.SelectedIndex > -1)	OpenFile = path + '\\' + files.Items[files.SelectedIndex] + ".fen";
			Close();
		}
	}
}
