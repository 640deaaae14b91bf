/*
 * Player for a remote opponent whose moves come from the server. Play only disables local input;
 * MakeMove replays a move string such as e7e8q as two clicks passed to the control through Invoke,
 * half a second apart, and GetPromotion then returns its fifth letter, or ' ' for a four-letter
 * move. Storing the move in serverEnc.LastMove first lets BoardDisplay.Select recognise it and not
 * send it back. EndGame likewise passes the end of the game to the form through Invoke.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Chess
{
	public class BuddyPlayer : Player
	{	
		/// <summary>
		/// Milliseconds between the two clicks of a replayed move.
		/// </summary>
		public const int pause = 500;
		private MultiplayerChess.ServerEncapsulation serverEnc;
		private char promotion;
		private int position;
		private EventHandler selectHandler;
		private EventHandler endHandler;
		
		public BuddyPlayer(BoardDisplay boardDisplay, MultiplayerChess.ServerEncapsulation serverEnc): base(boardDisplay)
		{
			this.serverEnc = serverEnc;
			this.selectHandler = new EventHandler(this.Select);
			this.endHandler = new EventHandler(this.EndMultiplayerGame);
		}
		
		public override void Play()
		{
			this.boardDisplay.CanReceiveInput = false;
		}
		
		public override char GetPromotion()
		{
			return promotion;
		}
		
		public void MakeMove(string move)
		{
			// Must precede the clicks: BoardDisplay.Select compares this value with Board.LastMove
			// to skip sending the move back.
			serverEnc.LastMove = move;
			if (move.Length == 4)
			{
				this.promotion = ' ';
			}
			else
			{
				// The fifth character, as 'q' in e7e8q, is what GetPromotion returns.
				this.promotion = move[4];
			}
			
			this.position = Board.StringToPosition(move.Substring(0, 2));
			// Control.Invoke runs Select on the control's thread and waits for it, so the piece is
			// selected before the pause.
			boardDisplay.Invoke(this.selectHandler);
			
			Thread.Sleep(pause);
			
			this.position = Board.StringToPosition(move.Substring(2, 2));
			boardDisplay.Invoke(this.selectHandler);
		}
		
		private void Select(object o, EventArgs e)
		{
			this.boardDisplay.Select(this.position);
		}
		
		public void EndGame()
		{
			boardDisplay.Form.Invoke(this.endHandler);
		}
		
		private void EndMultiplayerGame(object sender, EventArgs e)
		{
			boardDisplay.Form.EndMultiplayerGame();
		}
	}
}
