/*
 * Base for the sides of a game: each player supplies Play and GetPromotion, and these are exposed
 * wrapped in the delegate types that Board's PlayWhite, PlayBlack, WhitePromotion and
 * BlackPromotion take.
 */
namespace Chess
{
	public abstract class Player
	{
		protected BoardDisplay boardDisplay;
		
		public Player(BoardDisplay boardDisplay)
		{
			this.boardDisplay = boardDisplay;
		}
		
		public PromotionDelegate PromotionDelegate
		{
			get
			{
				// Each read creates a new delegate bound to this player.
				return new PromotionDelegate(this.GetPromotion);
			}
		}
		
		public PlayerDelegate PlayerDelegate
		{
			get
			{
				return new PlayerDelegate(this.Play);
			}
		}
		
		public abstract char GetPromotion();
		public abstract void Play();
	}
}
