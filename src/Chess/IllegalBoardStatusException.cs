using System;

namespace Chess
{
	/// <summary>
	/// Thrown by Board.CheckBoardStatus for a position that cannot come from a legal game.
	/// </summary>
	public class IllegalBoardStatusException : Exception
	{
		public IllegalBoardStatusException(string message): base(message)
		{
		}
	}
}
