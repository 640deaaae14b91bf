/*
 * Holds one session's shared state for the multiplayer forms. White reports whether the local
 * e-mail matches the game's white player.
 */
namespace MultiplayerChess
{
	public class ServerEncapsulation
	{
		public Messenger Messenger;
		public Chess.ChessServer.Server Server;
		public Chess.ChessServer.FullStatusGame Game;
		public int Token;
		public GamePlayThread Thread;
		public string LastMove;
		
		public bool White
		{
			get
			{
				return this.Game.White == this.Messenger.Email;
			}
		}
	}
}
