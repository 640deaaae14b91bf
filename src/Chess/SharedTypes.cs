/*
 * Delegates and enums shared across the chess program: player kinds, board outcomes, change
 * levels.
 */
namespace Chess
{
	public delegate void PlayerDelegate();
	public delegate char PromotionDelegate();

	public enum PlayerType { Human, LocalComputer, WebService }
	public enum BoardStatus { Normal, Check, Checkmate, Stalemate,
								 Draw50MoveRule, DrawInsufficientMaterial, DrawRepetition }
	public enum ModifiedStatus { NoChange, NeedRepaint, Change }
}
