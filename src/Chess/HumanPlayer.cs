namespace Chess
{
	/// <summary>
	/// Side played at this device: the board takes clicks and keys while it is to move.
	/// </summary>
	public class HumanPlayer : Player
	{
		public HumanPlayer(BoardDisplay boardDisplay): base(boardDisplay)
		{
		}
		
		public override void Play()
		{
			this.boardDisplay.CanReceiveInput = true;
		}
		
		public override char GetPromotion()
		{
			PromotionForm form = new PromotionForm();
			char type = form.GetPromotion();
			form.Dispose();
			return type;
		}
	}
}
