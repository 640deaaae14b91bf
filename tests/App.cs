using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Chess;

/// <summary>
/// Runs the program as its Main does, on a UI thread of its own, in its folder, with its config file and
/// the stand-in servers; the tests drive it through its menus, board, keys and dialogs.
/// </summary>
public sealed class App : IDisposable
{
	public static readonly string Folder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

	static App()
	{
		// Inside the test host System.Web puts its own config system in place when first loaded;
		// the program's config file is put back under it.
		FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
		object client = field.GetValue(null);
		client.GetType().GetField("cfg", Hidden).SetValue(client, ConfigurationManager.OpenExeConfiguration(typeof(MainForm).Assembly.Location));
		new Chess.ChessServer.Server();
		field.SetValue(null, client);
		new ChessStubs.StubServer().Start(ChessStubs.StubServer.Prefix);
	}

	public MainForm Form;

	public App(Action<Settings> setup = null, string fen = null)
	{
		File.Delete(Path.Combine(Folder, "autosave.fen"));
		Settings settings = new Settings(Path.Combine(Folder, "settings.ini"));
		File.Delete(Path.Combine(Folder, "settings.ini"));
		settings.Load();
		setup?.Invoke(settings);
		settings.Save();
		if (fen != null)
			File.WriteAllText(Path.Combine(Folder, "autosave.fen"), fen);
		Start();
	}

	public void Start()
	{
		Form = null;
		Thread thread = new Thread(() => { Form = new MainForm(); Application.Run(Form); });
		thread.SetApartmentState(ApartmentState.STA);
		thread.IsBackground = true;
		thread.Start();
		WaitFor(() => Form != null && Form.IsHandleCreated && Do(() => Display != null));
	}

	public Board Board => Form.Board;
	public BoardDisplay Display => Form.Controls.OfType<BoardDisplay>().FirstOrDefault();
	public string Status => Do(() => Form.Controls.OfType<StatusBar>().First().Text);
	/// <summary>The autosaved position, read once the UI thread is done with its current handler.</summary>
	public string Saved => Do(() => File.ReadAllText(Path.Combine(Folder, "autosave.fen")));

	public T Do<T>(Func<T> action) => (T) Form.Invoke(action);
	public void Do(Action action) => Form.Invoke(action);

	public static void WaitFor(Func<bool> condition, int seconds = 30)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.Now > end)
				throw new TimeoutException();
			Thread.Sleep(100);
		}
	}

	/// <summary>Clicks a menu item, by its texts from the menu bar down; a dialog it opens stays open.</summary>
	public void Menu(params string[] path)
	{
		Menu menu = Form.Menu;
		foreach (string text in path)
			menu = Do(() => menu.MenuItems.Cast<MenuItem>().First(item => item.Text == text));
		Post(((MenuItem) menu).PerformClick);
	}

	/// <summary>
	/// Runs an action on the UI thread and waits until it is done or has opened a dialog. Mono may run
	/// actions posted one after another out of order, so each waits for the one before.
	/// </summary>
	public void Post(Action action)
	{
		IAsyncResult result = Form.BeginInvoke(action);
		WaitFor(() => result.IsCompleted || Application.OpenForms.Cast<Form>().Any(f => f != Form && f.Visible));
	}

	/// <summary>A mouse click on a board square, at the pixels where the display shows it.</summary>
	public void Click(string square) => Click(Display, Chess.Board.StringToPosition(square));

	public void Click(Control display, int position) => Drag(display, position, position);

	/// <summary>Presses the mouse on one square and lets it go on another, or on the same one for a click.</summary>
	public void Drag(Control display, int from, int to)
	{
		Post(() => Raise(display, "OnMouseDown", Mouse(from)));
		Post(() => Raise(display, "OnMouseUp", Mouse(to)));
	}

	public MouseEventArgs Mouse(int position)
	{
		int screen = Board.Rotated ? 63 - position : position;
		return new MouseEventArgs(MouseButtons.Left, 1, screen % 8 * 30 + 15, screen / 8 * 30 + 15, 0);
	}

	/// <summary>A key press on the board, taken as the message loop takes it: dialog keys first, then KeyDown.</summary>
	public void Key(Keys key) => Do(() =>
	{
		System.Windows.Forms.Message message = System.Windows.Forms.Message.Create(Display.Handle, 0x100, (IntPtr) key, IntPtr.Zero);
		if (Display.PreProcessControlMessage(ref message) != PreProcessControlState.MessageProcessed)
			typeof(Control).GetMethod("WndProc", Hidden).Invoke(Display, new object[] { message });
	});

	public static void Raise(Control control, string method, EventArgs e) =>
		typeof(Control).GetMethod(method, Hidden).Invoke(control, new object[] { e });

	/// <summary>Waits for an open form of the given type, a dialog or a message box.</summary>
	public static Form Dialog(Func<Form, bool> match)
	{
		Form found = null;
		WaitFor(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f))) != null);
		return found;
	}

	public static T Dialog<T>() where T : Form => (T) Dialog(f => f is T);

	/// <summary>Answers the next message box and returns its text.</summary>
	public static string Message(DialogResult answer = DialogResult.OK)
	{
		Form box = Dialog(f => f.GetType().Name == "MessageBoxForm");
		string text = (string) box.GetType().GetField("msgbox_text", Hidden).GetValue(box);
		// An answer given before the box runs its dialog loop is reset, so it is given until the box closes.
		WaitFor(() =>
		{
			try { box.Invoke(new Action(() => box.DialogResult = answer)); }
			catch (InvalidOperationException) {}
			return !box.Visible;
		});
		return text;
	}

	/// <summary>A button of a dialog, by its text, clicked on the dialog's thread; the result tells when the click is done.</summary>
	public static IAsyncResult Press(Form dialog, string text) =>
		dialog.BeginInvoke(new Action(() => Find<Button>(dialog, b => b.Text == text).PerformClick()));

	/// <summary>Types a full path into the program's open or save file dialog and confirms it.</summary>
	public static void ChooseFile(string title, string path)
	{
		Form dialog = Dialog(f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm" && f.Text == title);
		dialog.Invoke(new Action(() => Find<ComboBox>(dialog, c => c.GetType() == typeof(ComboBox) && !c.Text.StartsWith("FEN")).Text = path));
		Press(dialog, title == "Open" ? "Open" : "Save");
	}

	public static T Find<T>(Control parent, Func<T, bool> match) where T : Control =>
		parent.Controls.OfType<T>().FirstOrDefault(match) ?? parent.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);

	public void Dispose()
	{
		// A message box that a failed test left open would answer the next test's question.
		foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
			box.Invoke(new Action(box.Close));
		MainForm form = Form;
		form.Invoke(new Action(form.Dispose));
	}
}
