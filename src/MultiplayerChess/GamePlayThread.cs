using System;
using System.Threading;
using System.Windows.Forms;
using Chess;
using Chess.ChessServer;

namespace MultiplayerChess
{
	/// <summary>
	/// Runs a multiplayer game against the server: asks it about every 2 seconds for the buddy's
	/// move and the game's status, and sends the local moves and statuses.
	/// </summary>
	public class GamePlayThread
	{
		public const int delay = 2000;
		ServerEncapsulation	serverEnc;
		BuddyPlayer			buddy;
		Board				board;
		bool				isRunning;
		
		public GamePlayThread(ServerEncapsulation serverEnc, BuddyPlayer buddy, Board board)
		{
			this.serverEnc = serverEnc;
			this.buddy = buddy;
			this.board = board;
		}
		
		public void Start()
		{
			isRunning = true;
			Thread thread = new Thread(new ThreadStart(this.run));
			thread.IsBackground = true;
			thread.Start();
		}
		
		/// <summary>
		/// Only clears the flag: the caller is the UI thread, which the polling thread may be
		/// waiting for in Invoke.
		/// </summary>
		public void Stop()
		{
			isRunning = false;
		}
		
		/// <summary>
		/// The move is recorded before it is sent, under the same lock as the polling, so a poll
		/// never takes the local move, or the buddy's move before it, for a new one.
		/// </summary>
		public void SendMove(string fen, string move, GameStatus status)
		{
			lock (this)
			{
				serverEnc.LastMove = move;
				serverEnc.Server.ModifyStatus(fen, move, status, serverEnc.Token);
			}
		}
		
		public void SendStatus(GameStatus status)
		{
			SendMove(board.FEN, serverEnc.LastMove, status);
		}
		
		void run()
		{
			int	begin, remaining;
			while (isRunning)
			{
				begin = Environment.TickCount;
				SimpleStatusGame game = null;
				bool isNew = false;
				try
				{
					lock (this)
					{
						game = serverEnc.Server.GetStatus(serverEnc.Token);
						isNew = game.LastMove != null && game.LastMove != serverEnc.LastMove;
					}
				}
				catch (Exception)
				{
					// tried again after the delay
				}
				if (game != null && isRunning)
				{
					if (isNew)
					{
						buddy.MakeMove(game.LastMove);
					}
					if (game.Status != GameStatus.Normal)
					{
						isRunning = false;
						MessageBox.Show(Message(game.Status), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						buddy.EndGame();
						return;
					}
				}
				remaining = delay - Environment.TickCount + begin;
				if (remaining > 0)
				{
					Thread.Sleep(remaining);
				}
			}
		}
		
		string Message(GameStatus status)
		{
			switch (status)
			{
				case GameStatus.WhiteDraw:
				case GameStatus.BlackDraw:
					return "Draw";
				case GameStatus.WhiteResigned:
					return serverEnc.Game.ScreenWhite + " has resigned";
				case GameStatus.BlackResigned:
					return serverEnc.Game.ScreenBlack + " has resigned";
				default:
					return "The game is over";
			}
		}
	}
}
