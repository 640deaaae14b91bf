using System;
using System.Windows.Forms;
using System.Threading;

namespace Chess
{
	/// <summary>
	/// Side played by an engine, local or web service; the move is searched off the UI thread and
	/// replayed as two clicks, as BuddyPlayer does.
	/// </summary>
	public class ComputerPlayer : Player
	{
		private ChessEngine.ChessEngine engine;
		private int depth;
		private string fen;
		private string move;
		private int position;
		private EventHandler selectHandler;
		
		public ComputerPlayer(BoardDisplay boardDisplay, ChessEngine.ChessEngine engine, int depth): base(boardDisplay)
		{
			this.engine = engine;
			this.depth = depth;
			this.selectHandler = new EventHandler(this.Select);
		}
		
		public override void Play()
		{
			this.boardDisplay.CanReceiveInput = false;
			this.fen = boardDisplay.Board.FEN;
			Thread thread = new Thread(new ThreadStart(this.Think));
			thread.IsBackground = true;
			thread.Start();
		}
		
		public override char GetPromotion()
		{
			return move.Length > 4 ? move[4] : 'q';
		}
		
		private void Think()
		{
			try
			{
				move = engine.GetNextMove(fen, depth);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return;
			}
			// The form is invoked, not the board: the board may not have its window yet when the
			// autosaved position is loaded at start.
			this.position = Board.StringToPosition(move.Substring(0, 2));
			boardDisplay.Form.Invoke(this.selectHandler);
			Thread.Sleep(BuddyPlayer.pause);
			this.position = Board.StringToPosition(move.Substring(2, 2));
			boardDisplay.Form.Invoke(this.selectHandler);
		}
		
		private void Select(object o, EventArgs e)
		{
			// A position changed meanwhile (new game, opened file) does not get this move.
			if (boardDisplay.Board.FEN == fen)
			{
				this.boardDisplay.Select(this.position);
			}
		}
	}
}
