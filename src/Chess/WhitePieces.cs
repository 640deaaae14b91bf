/*
 * Defines the white pieces on a 64-square board indexed rank * 8 + file, with rank falling as
 * white advances, so pawns start on rank 6 and promote on rank 0. MightMove checks the shape of a
 * move on the real board; IsPossibleMove then plays it on the board's virtual copy and rejects it
 * if the white king would be in check. MoveTo applies the move to the real board, redraws the
 * squares it touched, sets board.InvalidRect to their union for repainting, updates castling
 * rights, Ply and board.EP, and returns the move text. DrawPiece writes this piece's sprite offset
 * into the board's shared pieceImageBounds before calling the base drawing code.
 */
using System;
using System.Drawing;

namespace Chess
{
	public abstract class WhitePiece : Piece
	{
		public WhitePiece(Board board)
			: base(board)
		{
		}

		/// <summary>
		/// VirtualPiece stands for this piece on the virtual board, which ResetVirtualBoard
		/// restores before each trial.
		/// </summary>
		public override bool IsPossibleMove(int to)
		{
			if (!MightMove(to))
			{ return false; }

			board.ResetVirtualBoard();
			// The source square is cleared before the piece is placed, so the trial board never
			// holds it twice.
			board.VirtualBoard.Squares[VirtualPiece.Position] = null;
			board.VirtualBoard.Squares[VirtualPiece.Position = to] = VirtualPiece;
			return !board.VirtualBoard.WhiteKingInCheck();
		}

		/// <summary>
		/// Rules out staying put and landing on another white piece; subclasses add their own
		/// geometry on top.
		/// </summary>
		public override bool MightMove(int to)
		{
			return Position != to && !(board.Squares[to] is WhitePiece);
		}
	}

	public class WhiteBishop : WhitePiece
	{
		public WhiteBishop(Board board)
			: base(board)
		{
		}

		public override char TypeChar
		{
			get
			{ return 'B'; }
		}

		public override Rectangle DrawPiece()
		{
			// pieceImageBounds is shared board state, so setting the offset and calling
			// base.DrawPiece must stay together.
			board.pieceImageBounds.X = 0;
			board.pieceImageBounds.Y = 90;
			return base.DrawPiece();
		}

		public override bool MightMove(int to)
		{
			// Equal file and rank distances mean a diagonal: 59 to 31 moves 4 files and 4 ranks.
			return base.MightMove(to) &&
				Math.Abs(Board.File(Position) - Board.File(to)) == Math.Abs(Board.Rank(Position) - Board.Rank(to)) &&
				board.IsPathClear(Position, to);
		}
	}

	public class WhiteKing : WhitePiece
	{
		public WhiteKing(Board board)
			: base(board)
		{
		}

		public override char TypeChar
		{
			get
			{ return 'K'; }
		}

		public override Rectangle DrawPiece()
		{
			board.pieceImageBounds.X = 0;
			board.pieceImageBounds.Y = 0;
			return base.DrawPiece();
		}

		public override bool MightMove(int to)
		{
			// Beside one-step moves, targets 58 and 62 count only while the matching castle is
			// still available.
			if (base.MightMove(to) &&
				(Math.Abs(Board.Rank(Position) - Board.Rank(to)) <= 1 &&
				Math.Abs(Board.File(Position) - Board.File(to)) <= 1 ||
				to == 58 && CouldCastleQueenSide() != null ||
				to == 62 && CouldCastleKingSide() != null))
			{ return true; }
			return false;
		}

		/// <summary>
		/// Castling targets are left out, so a square counts as attacked only when it is one step
		/// away.
		/// </summary>
		public override bool Attacks(int position)
		{
			return base.MightMove(position) &&
				Math.Abs(Board.Rank(Position) - Board.Rank(position)) <= 1 &&
				!(Math.Abs(Board.File(Position) - Board.File(position)) > 1);
		}

		public WhiteRook CouldCastleQueenSide()
		{
			// The path test covers the squares between 56 and 60; the king's start square 60 and
			// the square it crosses, 59, must not be attacked, while its landing square 58 is left
			// to IsPossibleMove's check test.
			if (board.CastleWhiteQueenSide && board.IsPathClear(56, 60) &&
				!board.IsAttackedByBlack(60) && !board.IsAttackedByBlack(59))
			{ return (WhiteRook)(board.Squares[56]); }
			return null;
		}

		public WhiteRook CouldCastleKingSide()
		{
			if (board.CastleWhiteKingSide && board.IsPathClear(60, 63) &&
				!board.IsAttackedByBlack(60) && !board.IsAttackedByBlack(61))
			{ return (WhiteRook)(board.Squares[63]); }
			return null;
		}

		/// <summary>
		/// For castling the rook moves first, then the king; queen side sends the rook 56 to 59 and
		/// the king 60 to 58, and the union of the two start squares' rectangles, 56 and 60, spans
		/// the whole changed stretch.
		/// </summary>
		public override string MoveTo(int to)
		{
			WhiteRook wr;
			if (to == 58)
			{
				wr = CouldCastleQueenSide();
				if (wr != null)
				{
					board.Ply++;
					board.EP = -1;
					board.Squares[wr.Position] = null;
					Rectangle r1 = board.DrawEmptySquare(wr.Position);
					board.Squares[wr.Position = 59] = wr;
					wr.DrawPiece();
					board.Squares[Position] = null;
					Rectangle r2 = board.DrawEmptySquare(Position);
					board.Squares[Position = to] = this;
					DrawPiece();
					board.CastleWhiteKingSide = board.CastleWhiteQueenSide = false;
					board.InvalidRect = Rectangle.Union(r1, r2);
					return "O-O-O";
				}
			}
			if (to == 62)
			{
				wr = CouldCastleKingSide();
				if (wr != null)
				{
					board.Ply++;
					board.EP = -1;
					board.Squares[wr.Position] = null;
					Rectangle r1 = board.DrawEmptySquare(wr.Position);
					board.Squares[wr.Position = 61] = wr;
					wr.DrawPiece();
					board.Squares[Position] = null;
					Rectangle r2 = board.DrawEmptySquare(Position);
					board.Squares[Position = to] = this;
					DrawPiece();
					board.CastleWhiteKingSide = board.CastleWhiteQueenSide = false;
					board.InvalidRect = Rectangle.Union(r1, r2);
					return "O-O";
				}
			}
			// Any other king move gives up both castling rights before the base move runs.
			board.CastleWhiteKingSide = board.CastleWhiteQueenSide = false;
			return base.MoveTo(to);
		}
	}

	public class WhiteKnight : WhitePiece
	{
		public WhiteKnight(Board board)
			: base(board)
		{
		}

		public override char TypeChar
		{
			get
			{ return 'N'; }
		}

		public override Rectangle DrawPiece()
		{
			board.pieceImageBounds.X = 0;
			board.pieceImageBounds.Y = 120;
			return base.DrawPiece();
		}

		public override bool MightMove(int to)
		{
			// Different file and rank with distances summing to 3 leaves only the 1+2 and 2+1
			// shapes: 57 to 42 moves 1 file and 2 ranks.
			return base.MightMove(to) &&
				Board.File(Position) != Board.File(to) &&
				Board.Rank(Position) != Board.Rank(to) &&
				Math.Abs(Board.File(Position) - Board.File(to))
				+ Math.Abs(Board.Rank(Position) - Board.Rank(to)) == 3;
		}
	}

	public class WhitePawn : WhitePiece
	{
		public WhitePawn(Board board)
			: base(board)
		{
		}

		public override char TypeChar
		{
			get
			{ return 'P'; }
		}

		public override Rectangle DrawPiece()
		{
			board.pieceImageBounds.X = 0;
			board.pieceImageBounds.Y = 150;
			return base.DrawPiece();
		}

		public override bool MightMove(int to)
		{
			// Four cases: one step onto an empty square; a diagonal step onto a black piece; a
			// two-step from rank 6 to 4 with both squares ahead empty, at indexes 40 + file and 32
			// + file; or a diagonal step from rank 3 onto board.EP. The base check is skipped
			// because each case already excludes the start square and white pieces.
			return Board.Rank(to) == Board.Rank(Position) - 1 &&
				Board.File(to) == Board.File(Position) && board.Squares[to] == null ||
				(Board.Rank(to) == Board.Rank(Position) - 1 && Math.Abs(Board.File(to) - Board.File(Position)) == 1 &&
				board.Squares[to] is BlackPiece) ||
				(Board.Rank(Position) == 6 && Board.Rank(to) == 4 && Board.File(Position) == Board.File(to)
				&& board.Squares[40 + Board.File(to)] == null && board.Squares[32 + Board.File(to)] == null) ||
				(board.EP > 0 && to == board.EP && Board.Rank(Position) == 3 && Board.Rank(board.EP) == 2 &&
				Math.Abs(Board.File(Position) - Board.File(to)) == 1);
		}

		public override bool Attacks(int position)
		{
			// Only the two forward diagonals count; straight pushes never attack.
			return Board.Rank(position) == Board.Rank(Position) - 1 &&
				Math.Abs(Board.File(position) - Board.File(Position)) == 1 &&
				!(board.Squares[position] is WhitePiece);
		}

		public override bool IsPossibleMove(int to)
		{
			if (!MightMove(to))
			{ return false; }

			board.ResetVirtualBoard();
			board.VirtualBoard.Squares[VirtualPiece.Position] = null;
			// On the board.EP case the black pawn beside the start square is removed too: a pawn
			// on 27 moving to 18 clears (3 << 3) + 2 = 26.
			if (board.EP > 0 && to == board.EP && Board.Rank(VirtualPiece.Position) == 3 &&
				Board.Rank(board.EP) == 2 &&
				Math.Abs(Board.File(VirtualPiece.Position) - Board.File(to)) == 1)
			{ board.VirtualBoard.Squares[(Board.Rank(VirtualPiece.Position) << 3) + Board.File(to)] = null; }

			board.VirtualBoard.Squares[VirtualPiece.Position = to] = VirtualPiece;
			return !board.VirtualBoard.WhiteKingInCheck();
		}

		public override string MoveTo(int to)
		{
			// Every pawn move resets Ply to 0.
			board.Ply = 0;
			if (to == board.EP)
			{
				board.Squares[(Board.Rank(Position) << 3) + Board.File(to)] = null;
				board.DrawEmptySquare((Board.Rank(Position) << 3) + Board.File(to));
				board.Squares[Position] = null;
				Rectangle r1 = board.DrawEmptySquare(Position);
				char c = Board.PositionToString(Position)[0];
				board.Squares[Position = to] = this;
				Rectangle r2 = DrawPiece();
				board.EP = -1;
				board.InvalidRect = Rectangle.Union(r1, r2);
				return c + "x" + Board.PositionToString(to);
			}
			// A two-step sets board.EP to the square passed over, so 52 to 36 gives 44; every
			// other pawn move sets -1.
			board.EP = Board.Rank(Position) == 6 && Board.Rank(to) == 4 ? to + 8 : -1;
			string s = "";
			// The target's piece is kept before it is overwritten, for the capture text and the
			// black castling update below.
			Piece p = board.Squares[to];
			char file = Board.PositionToString(Position)[0];
			if (Board.Rank(to) != 0)
			{
				board.Squares[Position] = null;
				Rectangle r1 = board.DrawEmptySquare(Position);
				board.Squares[Position = to] = this;
				Rectangle r2 = DrawPiece();
				board.InvalidRect = Rectangle.Union(r1, r2);
			}
			else
			{
				WhitePiece piece;
				// Answers 'n', 'b' and 'r' give those pieces; any other answer gives a queen. The
				// new piece takes the square and becomes the board's selected current piece, and
				// the pawn is dropped.
				switch (board.WhitePromotion())
				{
					case 'n': s = "=N"; piece = new WhiteKnight(board); break;
					case 'b': s = "=B"; piece = new WhiteBishop(board); break;
					case 'r': s = "=R"; piece = new WhiteRook(board); break;
					default: s = "=Q"; piece = new WhiteQueen(board); break;
				}
				board.Squares[Position] = null;
				Rectangle r1 = board.DrawEmptySquare(Position);
				board.CurrentPiece = board.Squares[piece.Position = to] = piece;
				piece.Selected = true;
				Rectangle r2 = piece.DrawPiece();
				board.InvalidRect = Rectangle.Union(r1, r2);
			}
			if (p == null)
			{ return Board.PositionToString(to) + s; }
			// Taking a black rook still on its corner, 0 or 7, removes black's castling right on
			// that side.
			if (p is BlackRook)
			{
				if (to == 0)
				{ board.CastleBlackQueenSide = false; }
				else if (to == 7)
				{ board.CastleBlackKingSide = false; }
			}
			return file + "x" + Board.PositionToString(to) + s;
		}
	}

	public class WhiteQueen : WhitePiece
	{
		public WhiteQueen(Board board)
			: base(board)
		{
		}

		public override char TypeChar
		{
			get
			{ return 'Q'; }
		}

		public override Rectangle DrawPiece()
		{
			board.pieceImageBounds.X = 0;
			board.pieceImageBounds.Y = 30;
			return base.DrawPiece();
		}

		public override bool MightMove(int to)
		{
			// Same file, same rank or an equal-distance diagonal, with every square in between
			// empty.
			return base.MightMove(to) &&
				(Board.File(Position) == Board.File(to) ||
				Board.Rank(Position) == Board.Rank(to) ||
				Math.Abs(Board.File(Position) - Board.File(to))
				== Math.Abs(Board.Rank(Position) - Board.Rank(to))) &&
				board.IsPathClear(Position, to);
		}
	}

	public class WhiteRook : WhitePiece
	{
		public WhiteRook(Board board)
			: base(board)
		{
		}

		public override char TypeChar
		{
			get
			{ return 'R'; }
		}

		public override Rectangle DrawPiece()
		{
			board.pieceImageBounds.X = 0;
			board.pieceImageBounds.Y = 60;
			return base.DrawPiece();
		}

		public override bool MightMove(int to)
		{
			return base.MightMove(to) &&
				(Board.File(Position) == Board.File(to) ||
				Board.Rank(Position) == Board.Rank(to)) &&
				board.IsPathClear(Position, to);
		}

		public override string MoveTo(int to)
		{
			// Leaving corner 56 or 63 gives up castling on that side; moves from elsewhere leave
			// the rights alone.
			if (Position == 56)
			{ board.CastleWhiteQueenSide = false; }
			if (Position == 63)
			{ board.CastleWhiteKingSide = false; }
			return base.MoveTo(to);
		}
	}
}
