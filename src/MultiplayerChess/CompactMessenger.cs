/*
 * Keeps the Messenger e-mail and screen name in plain fields, with no checks on the values set.
 */
namespace MultiplayerChess
{
	public class CompactMessenger: Messenger
	{
		string email;
		string screenname;

		public override string Email
		{
			get
			{
				return this.email;
			}
			set
			{
				this.email = value;
			}
		}

		public override string ScreenName
		{
			get
			{
				return this.screenname;
			}
			set
			{
				this.screenname = value;
			}
		}
	}
}
