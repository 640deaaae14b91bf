/*
 * Declares the e-mail and screen name every messenger account must expose.
 */
namespace MultiplayerChess
{
	public abstract class Messenger
	{
		public abstract string Email {get; set;}
		public abstract string ScreenName {get; set;}
	}
}
