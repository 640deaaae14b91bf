/*
 * Checks the rules without the window. Board builds a board from a FEN with an image sheet, empty
 * play callbacks and queen promotion. Move selects two squares the way two clicks would. The tests
 * cover refused positions, the notation and status after a single move, threefold repetition, the
 * opening book, and the engine's moves in from-to form.
 */
using System.Drawing;
using Chess;
using ChessEngine;
using Xunit;

/// <summary>The rules that play rests on: legal positions, how a move ends the game, the book and the engine.</summary>
public class RuleTests
{
	static Board Board(string fen)
	{
		Board board = new Board(true);
		board.Images = new Bitmap(240, 450);
		// Empty callbacks mean neither side is played automatically, and promotion always answers
		// queen.
		board.PlayWhite = board.PlayBlack = () => {};
		board.WhitePromotion = board.BlackPromotion = () => 'q';
		board.FromFEN(fen);
		return board;
	}

	static ModifiedStatus Move(Board board, string move)
	{
		// The first Select picks up the piece, and the second reports whether the move changed the
		// board.
		board.Select(Chess.Board.StringToPosition(move.Substring(0, 2)));
		return board.Select(Chess.Board.StringToPosition(move.Substring(2, 2)));
	}

	[Theory]
	[InlineData("4k3/8/8/8/8/8/8/4K1P1 w - - 0 1", "No white pawn must have rank 1")]
	[InlineData("4k3/8/8/8/8/8/8/4K3 w - - 0 1 extra", null)]
	[InlineData("QQQQk3/QQQQ4/QQ6/8/8/8/8/4K3 w - - 0 1", "Too many white pieces")]
	[InlineData("8/8/8/8/8/8/8/4K3 w - - 0 1", "No black king or too many black kings")]
	[InlineData("4k3/8/8/8/8/8/8/4K3 w K - 0 1", "Illegal castling availability for white kingside")]
	[InlineData("4k3/8/8/8/4P3/8/8/4K3 w - e3 0 1", "Illegal en passant target")]
	public void IllegalPositionsAreRefused(string fen, string error)
	{
		// A null error marks text that fails to parse at all. It throws a FormatException rather
		// than the illegal-position exception.
		if (error == null)
			Assert.ThrowsAny<System.FormatException>(() => Board(fen));
		else
			Assert.Equal(error, Assert.Throws<IllegalBoardStatusException>(() => Board(fen)).Message);
	}

	/// <summary>
	/// Each row plays one move: stalemate, mate, a capture leaving king against king, castling from
	/// halfmove 99 that reaches the fifty-move draw, en passant, and promotion with check.
	/// </summary>
	[Theory]
	[InlineData("7k/8/6Q1/8/8/8/8/K7 w - - 0 1", "g6f7", "1. Qf7", BoardStatus.Stalemate)]
	[InlineData("6k1/5ppp/8/8/8/8/8/K2R4 w - - 0 1", "d1d8", "1. Rd8#", BoardStatus.Checkmate)]
	[InlineData("4k3/8/8/8/8/8/3r4/4K3 w - - 0 1", "e1d2", "1. Kxd2", BoardStatus.DrawInsufficientMaterial)]
	[InlineData("4k3/8/8/8/8/8/8/R3K3 w Q - 99 80", "e1c1", "80. O-O-O", BoardStatus.Draw50MoveRule)]
	[InlineData("4k3/8/8/3pP3/8/8/8/4K3 w - d6 0 1", "e5d6", "1. exd6", BoardStatus.Normal)]
	[InlineData("4k3/8/8/8/8/8/2p5/4K3 b - - 0 1", "c2c1", "1... c1=Q+", BoardStatus.Check)]
	public void MovesGiveTheirNotationAndStatus(string fen, string move, string san, BoardStatus status)
	{
		Board board = Board(fen);
		Assert.Equal(ModifiedStatus.Change, Move(board, move));
		Assert.Equal(san, board.SAN);
		Assert.Equal(status, board.Status);
	}

	[Fact]
	public void ThirdRepetitionIsADraw()
	{
		Board board = Board("4k3/8/8/8/8/8/8/R3K3 w - - 0 1");
		foreach (string move in new[] { "a1a2", "e8e7", "a2a1", "e7e8", "a1a2", "e8e7", "a2a1" })
			Assert.Equal(BoardStatus.Normal, (Move(board, move), board.Status).Item2);
		Move(board, "e7e8");
		// This eighth move brings the opening position back for the third time.
		Assert.Equal(BoardStatus.DrawRepetition, board.Status);
	}

	[Fact]
	public void BookAnswersTheOpeningAndNothingElse()
	{
		OpeningBook book = new OpeningBook();
		int move = book.GetMove(PlayTests.Start);
		// Any of four book moves is accepted for the start position. A position outside the book
		// gives -1.
		Assert.Contains(move, new[] { 52 << 6 | 36, 51 << 6 | 35, 50 << 6 | 34, 62 << 6 | 45 });
		Assert.Equal(-1, book.GetMove("4k3/8/8/8/8/8/8/R3K3 w - - 0 1"));
	}

	[Theory]
	[InlineData("7k/P5r1/8/8/8/8/8/K7 w - - 0 60", 3, "a7a8q")]
	[InlineData("6k1/5ppp/8/8/8/8/8/K2R4 w - - 0 40", 1, "d1d8")]
	[InlineData("4r1k1/8/8/8/8/8/5PPP/6K1 b - - 0 40", 1, "e8e1")]
	public void EngineMovesArriveInTheProgramsNotation(string fen, int depth, string expected)
	{
		// The book is loaded before the search. The second argument is the search depth.
		AIChessEngine.LoadBook();
		Assert.Equal(expected, new AIChessEngine().GetNextMove(fen, depth));
	}
}
