/*
 * Contract for engines that return the next move for a FEN position and depth.
 */
namespace ChessEngine
{
	public interface ChessEngine
	{
		string GetNextMove(string FEN, int depth);
	}
}
