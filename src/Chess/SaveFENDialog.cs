/*
 * Asks for a name under which to save a .fen file. Existing names in the folder fill a combo box,
 * and choosing one copies it into the text box so it can be kept or edited. Save sets SaveFile
 * from the trimmed text, while Cancel leaves it null. Both buttons close the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Chess
{
	public class SaveFENDialog : Form
	{
		private string path;
		private ComboBox files;
		private MenuItem save;
		private MenuItem cancel;
		private TextBox file;
		public string SaveFile;
		
		public SaveFENDialog(string path)
		{
			this.path = path;
			
			Text = "Save file";
			Menu = new MainMenu();
			Menu.MenuItems.Add(save = new MenuItem());
			save.Text = "Save";
			save.Click += new EventHandler(button_Click);
			Menu.MenuItems.Add(cancel = new MenuItem());
			cancel.Text = "Cancel";
			cancel.Click += new EventHandler(button_Click);
			
			Controls.Add(files = new ComboBox());
			files.Location = new Point(8, 8);
			files.Size = new Size(152, 26);
			string[] f = Directory.GetFiles(path, "*.fen");
			for(int i = 0; i < f.Length; ++i)	f[i] = Path.GetFileNameWithoutExtension(f[i]);
			files.DataSource = f;
			files.SelectedIndex = files.Items.Count > 0 ? 0 : -1;
			// The handler is attached only after the first selection is set, so that selection
			// fires nothing, and the constructor copies it into the text box itself.
			files.SelectedIndexChanged += new EventHandler(files_SelectedIndexChanged);
			
			Controls.Add(file = new TextBox());
			file.Location = new Point(8, 42);
			file.Size = new Size(152, 26);
			if(files.SelectedIndex > -1)	file.Text = files.Items[files.SelectedIndex].ToString();
			file.Focus();
		}
		
		private void button_Click(object sender, EventArgs e)
		{
			// A blank or whitespace-only name leaves SaveFile null even on Save. For example, "
			// game1 " becomes path\game1.fen.
			if(sender == save && file.Text.Trim().Length > 0)	SaveFile = path + '\\' + file.Text.Trim() + ".fen";
			Close();
		}
		
		private void files_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(files.SelectedIndex > -1)	file.Text = files.Items[files.SelectedIndex].ToString();
		}
	}
}
