using MultiplayerChess;

namespace Chess
{
	/// <summary>
	/// High-level game object: makes one Player per side and hands their delegates to the Board.
	/// </summary>
	public class Game
	{
		private static readonly string[] names = { "Human", "Computer", "Web service" };
		private string title;
		
		public string Title
		{
			get { return this.title; }
		}
		
		public Game(BoardDisplay boardDisplay, PlayerType white, PlayerType black, int level)
		{
			SetPlayers(boardDisplay.Board, CreatePlayer(boardDisplay, white, level), CreatePlayer(boardDisplay, black, level));
			this.title = names[(int) white] + " vs " + names[(int) black];
		}
		
		/// <summary>
		/// The local colour is played here and the other by the buddy through the server. The
		/// server's last move is already in its FEN, so it is not played again.
		/// </summary>
		public Game(BoardDisplay boardDisplay, ServerEncapsulation serverEnc)
		{
			Player human = new HumanPlayer(boardDisplay);
			BuddyPlayer buddy = new BuddyPlayer(boardDisplay, serverEnc);
			serverEnc.LastMove = serverEnc.Game.LastMove;
			serverEnc.Thread = new GamePlayThread(serverEnc, buddy, boardDisplay.Board);
			if (serverEnc.White)
			{
				SetPlayers(boardDisplay.Board, human, buddy);
			}
			else
			{
				SetPlayers(boardDisplay.Board, buddy, human);
			}
			this.title = serverEnc.Game.ScreenWhite + " vs " + serverEnc.Game.ScreenBlack;
		}
		
		private static Player CreatePlayer(BoardDisplay boardDisplay, PlayerType type, int level)
		{
			switch (type)
			{
				case PlayerType.LocalComputer:
					return new ComputerPlayer(boardDisplay, new ChessEngine.AIChessEngine(), level);
				case PlayerType.WebService:
					return new ComputerPlayer(boardDisplay, new ChessEngine.WebServiceChessEngine(), level);
				default:
					return new HumanPlayer(boardDisplay);
			}
		}
		
		private static void SetPlayers(Board board, Player white, Player black)
		{
			board.PlayWhite = white.PlayerDelegate;
			board.WhitePromotion = white.PromotionDelegate;
			board.PlayBlack = black.PlayerDelegate;
			board.BlackPromotion = black.PromotionDelegate;
		}
	}
}
