/*
 * Black's pieces: each subclass supplies its sprite position, its move geometry in MightMove and,
 * where needed, special moves in MoveTo, while BlackPiece adds the shared rule that a move is only
 * possible if it leaves the black king out of check. Legality is tested in two stages: MightMove
 * checks geometry and occupancy on the real board, then IsPossibleMove replays the move on
 * board.VirtualBoard and asks whether the black king is attacked. MoveTo carries out a move: it
 * updates board.Squares, redraws the affected squares, sets board.InvalidRect and returns the move
 * in algebraic notation. Black's back rank is squares 0–7, and black pawns advance toward higher
 * ranks.
 */
using System;
using System.Drawing;

namespace Chess
{
    public abstract class BlackPiece : Piece
    {
        public BlackPiece(Board board) : base(board) {}

        /// <summary>
        /// Precondition: after ResetVirtualBoard, VirtualPiece must stand on the virtual board at
        /// this piece's square, because its Position is the square that gets emptied. Moving the
        /// virtual copy instead of this piece keeps the real board untouched while BlackKingInCheck
        /// is evaluated.
        /// </summary>
        public override bool IsPossibleMove(int to)
        {
            if (!MightMove(to))
                return false;
            board.ResetVirtualBoard();
            board.VirtualBoard.Squares[VirtualPiece.Position] = null;
            // The assignment inside the index both updates the virtual piece's Position and places
            // it, overwriting any captured piece, so the check test sees the position after the
            // move.
            board.VirtualBoard.Squares[VirtualPiece.Position = to] = VirtualPiece;
            return !board.VirtualBoard.BlackKingInCheck();           
        }

        /// <summary>
        /// Shared occupancy rule: the target must differ from the current square and must not hold
        /// a black piece, so empty squares and white pieces both pass. Subclasses add their
        /// geometry on top of this.
        /// </summary>
        public override bool MightMove(int to)
        {
            return Position != to && !(board.Squares[to] is BlackPiece);
        }
    } // BlackPiece

    public class BlackBishop : BlackPiece
    {
        public override char TypeChar
        {
            get
            {
                    return 'b';
            }
        }

        public BlackBishop(Board board) : base(board) {}

        public override Rectangle DrawPiece()
        {
            // X and Y pick this piece's image in board.Images. They must be assigned before
            // base.DrawPiece, which adds square-colour and selection offsets to X.
            board.pieceImageBounds.X = 120;
            board.pieceImageBounds.Y = 90;
            return base.DrawPiece();
        }

        public override bool MightMove(int to)
        {
            // Diagonal test: the file and rank distances must be equal, e.g. 2 to 20 is two files
            // and two ranks. base.MightMove runs first, which also rules out the zero-distance
            // case of staying put.
            return
                base.MightMove(to) &&
                Math.Abs(Board.File(Position) - Board.File(to)) == Math.Abs(Board.Rank(Position) - Board.Rank(to)) &&
                board.IsPathClear(Position, to);
        }
    } // BlackBishop

    public class BlackKing : BlackPiece
    {
        public override char TypeChar
        {
            get
            {
                return 'k';
            }
        }

        public BlackKing(Board board) : base(board) {}

        public override Rectangle DrawPiece()
        {
            board.pieceImageBounds.X = 120;
            board.pieceImageBounds.Y = 0;
            return base.DrawPiece();
        }

        public override bool MightMove(int to)
        {
            // Besides one-step moves in any direction, the king may target square 2 or 6 only when
            // the matching castling helper returns a rook. The helpers, not this method, check the
            // rights, the empty path and the attacked squares.
            return base.MightMove(to) &&
                ((Math.Abs(Board.Rank(Position) - Board.Rank(to)) <= 1 &&
                    Math.Abs(Board.File(Position) - Board.File(to)) <= 1) ||
                 (to == 2 && this.CouldCastleQueenSide() != null) ||
                 (to == 6 && this.CouldCastleKingSide() != null));
        }
        public override bool Attacks(int position)
        {
            // Unlike MightMove, this leaves out the castling destinations: only the eight
            // neighbouring squares count as attacked by this king.
            return
                base.MightMove(position) &&
                Math.Abs(Board.Rank(Position) - Board.Rank(position)) <= 1 &&
                Math.Abs(Board.File(Position) - Board.File(position)) <= 1;
        }
        /// <summary>
        /// Returns the rook on square 0 when black may still castle long, the squares between 0 and
        /// 4 are empty, and neither the king's square 4 nor the crossed square 3 is attacked by
        /// white; otherwise null. Square 2 itself is not tested here; IsPossibleMove's
        /// virtual-board check covers the king standing there. The cast requires
        /// CastleBlackQueenSide to be false whenever square 0 holds anything but a black rook.
        /// </summary>
        public BlackRook  CouldCastleQueenSide()
        {
            if (board.CastleBlackQueenSide && board.IsPathClear(0, 4) && !board.IsAttackedByWhite(4) && !board.IsAttackedByWhite(3))
                return (BlackRook)board.Squares[0];
            return null;
        }

        /// <summary>
        /// Kingside counterpart: the rook is on square 7, the path from 4 to 7 is clear, and
        /// squares 4 and 5 are not attacked by white. Destination 6 is likewise left to the
        /// virtual-board check.
        /// </summary>
        public BlackRook CouldCastleKingSide()
        {
            if (board.CastleBlackKingSide && board.IsPathClear(4, 7) && !board.IsAttackedByWhite(4) && !board.IsAttackedByWhite(5))
                return (BlackRook)board.Squares[7];
            return null;
        }
        // castle move
        public override string MoveTo(int to)
        {
            // Castling moves the rook first, then the king. Both emptied squares lie on one row,
            // so the union of their rectangles (squares 0 and 4) also covers the landing squares 2
            // and 3, even when the board is drawn rotated.
            if (to == 2)
            {
                BlackRook rook;
                if ((rook = this.CouldCastleQueenSide()) != null)
                {
                    // A castle is neither a capture nor a pawn move, so Ply counts up, and
                    // board.EP is reset to -1 as after other non-pawn moves.
                    board.Ply++;
                    board.EP        = -1;

                    board.Squares[rook.Position]    = null;
                    Rectangle rect1                 = board.DrawEmptySquare(rook.Position);
                    board.Squares[rook.Position = 3] = rook;
                    rook.DrawPiece();

                    board.Squares[Position]         = null;
                    Rectangle rect2                 = board.DrawEmptySquare(Position);
                    board.Squares[Position = to] = this;
                    DrawPiece();
                    
                    board.CastleBlackKingSide       = board.CastleBlackQueenSide = false;
                    board.InvalidRect               = Rectangle.Union(rect1, rect2);                    
                    return "O-O-O";
                }
            }
            // Square 6 castles short: the rook goes from 7 to 5, and the rectangles of squares 7
            // and 4 span the landing squares 5 and 6.
            if (to == 6)
            {
                BlackRook rook;
                if ((rook = this.CouldCastleKingSide()) != null)
                {
                    board.Ply++;
                    board.EP        = -1;

                    board.Squares[rook.Position]    = null;
                    Rectangle rect1                 = board.DrawEmptySquare(rook.Position);
                    board.Squares[rook.Position = 5] = rook;
                    rook.DrawPiece();
                    
                    board.Squares[Position]         = null;
                    Rectangle rect2                 = board.DrawEmptySquare(Position);
                    board.Squares[Position = to] = this;
                    DrawPiece();
                    
                    board.CastleBlackKingSide = board.CastleBlackQueenSide = false;
                    board.InvalidRect         = Rectangle.Union(rect1, rect2);
                    return "O-O";
                }
            }
            // Any king move that is not a completed castle gives up both castling rights and is
            // then carried out as an ordinary move.
            board.CastleBlackKingSide = board.CastleBlackQueenSide = false;
            return base.MoveTo(to);
        }
    } // BlackKing

    public class BlackKnight : BlackPiece
    {
        public override char TypeChar
        {
            get
            {
                return 'n';
            }
        }

        public BlackKnight(Board board) : base(board) {}

        public override Rectangle DrawPiece()
        {
            board.pieceImageBounds.X = 120;
            board.pieceImageBounds.Y = 120;
            return base.DrawPiece();
        }

        public override bool MightMove(int to)
        {
            // Files and ranks must both change and their distances must add to 3, which leaves
            // only the 1+2 and 2+1 jumps; e.g. 1 to 18 is one file and two ranks. Without the two
            // inequality tests, a straight slide of three squares would also pass.
            return
                base.MightMove(to) &&
                Board.File(Position) != Board.File(to) &&
                Board.Rank(Position) != Board.Rank(to) &&
                Math.Abs(Board.File(Position) - Board.File(to)) + Math.Abs(Board.Rank(Position) - Board.Rank(to)) == 3;
        }
    } // BlackKnigth

    public class BlackPawn : BlackPiece
    {
        public override char TypeChar
        {
            get
            {
                return 'p';
            }
        }
        
        public BlackPawn(Board board) : base(board) {}

        public override Rectangle DrawPiece()
        {
            board.pieceImageBounds.X = 120;
            board.pieceImageBounds.Y = 150;
            return base.DrawPiece();
        }

        public override bool MightMove(int to)
        {
            // Does not call base.MightMove; each clause does its own occupancy test: one step
            // straight onto an empty square, one step diagonally onto a white piece, two steps
            // from rank 1 with both squares ahead empty, or the diagonal step onto board.EP that
            // captures the pawn alongside. Example: 12 (rank 1, file 4) to 28 needs squares 20 and
            // 28 empty. Requiring board.EP > 0 means -1 never matches.
            return
                (Board.Rank(to) == Board.Rank(Position) + 1 &&
                 Board.File(to) == Board.File(Position) &&
                 board.Squares[to] == null) ||
                (Board.Rank(to) == Board.Rank(Position) + 1 &&
                    Math.Abs(Board.File(to) - Board.File(Position)) == 1 &&
                    board.Squares[to] is WhitePiece) ||
                (Board.Rank(Position) == 1 &&
                    Board.Rank(to) == 3 &&
                    Board.File(Position) == Board.File(to) &&
                    board.Squares[16+Board.File(to)] == null &&
                    board.Squares[24+Board.File(to)] == null) ||
                (board.EP > 0 &&
                    to == board.EP &&
                    Board.Rank(Position) == 4 &&
                    Board.Rank(board.EP) == 5 &&
                    Math.Abs(Board.File(Position) - Board.File(to)) == 1);
        }

        /// <summary>
        /// Same virtual-board test as BlackPiece.IsPossibleMove with one addition: for the en
        /// passant capture, the captured pawn sits beside the mover rather than on the target, so
        /// it is removed from the virtual board too, and any check it was blocking along that rank
        /// is seen.
        /// </summary>
        public override bool IsPossibleMove(int to)
        {
            if (!MightMove(to))
                return false;
            board.ResetVirtualBoard();
            board.VirtualBoard.Squares[VirtualPiece.Position] = null;
            // The captured square takes the mover's rank and the target's file: a pawn on 36
            // capturing onto 45 clears square 32 + 5 = 37.
            if (board.EP > 0 &&
                    to == board.EP &&
                    Board.Rank(VirtualPiece.Position) == 4 &&
                    Board.Rank(board.EP) == 5 &&
                    Math.Abs(Board.File(Position) - Board.File(to)) == 1)
                board.VirtualBoard.Squares[(Board.Rank(VirtualPiece.Position) << 3) + Board.File(to)] = null;

            board.VirtualBoard.Squares[VirtualPiece.Position = to] = VirtualPiece;
            return !board.VirtualBoard.BlackKingInCheck();           
        }

        public override bool Attacks(int position)
        {
            // Counts only the forward diagonals, and does so whether or not a white piece stands
            // there, so empty squares count as attacked. MightMove, by contrast, demands an enemy
            // on the diagonal.
            return                
                Board.Rank(position) == Board.Rank(Position) + 1 &&
                Math.Abs(Board.File(position) - Board.File(Position)) == 1 &&
                !(board.Squares[position] is BlackPiece);     
        }
        // promotions
        public override string MoveTo(int to)
        {
            // Every pawn move resets Ply to 0, just as a capture does.
            board.Ply = 0;
            string tail;
            // En passant branch: the white pawn beside is removed, then this pawn moves. The
            // notation is the origin's first character, then 'x', then the target.
            if (to == board.EP)
            {
                board.Squares[(Board.Rank(Position) << 3) + Board.File(to)] = null;
                board.DrawEmptySquare((Board.Rank(Position) << 3) + Board.File(to));
                board.Squares[Position] = null;
                Rectangle rect = board.DrawEmptySquare(Position);
                char head = Board.PositionToString(Position)[0];
                board.Squares[Position = to] = this;
                Rectangle rect2 = DrawPiece();
                board.EP                = -1;
                board.InvalidRect       = Rectangle.Union(rect, rect2);
                return head.ToString() + "x" + Board.PositionToString(to);
            }
            // A two-step advance from rank 1 to rank 3 stores the jumped square, e.g. 12 to 28
            // gives 20. Any other pawn move stores -1.
            board.EP                = (Board.Rank(Position) == 1 && Board.Rank(to) == 3) ? to - 8 : -1;
            tail                    = "";
            // The target's occupant is read before the move overwrites it, and it decides between
            // plain and capture notation at the end.
            Piece enemy             = board.Squares[to];
            char file               = Board.PositionToString(Position)[0];
            // Rank 7 is black's last rank, so reaching it promotes the pawn.
            if (Board.Rank(to) != 7)
            {
                board.Squares[Position] = null;
                Rectangle rect          = board.DrawEmptySquare(Position);
                board.Squares[Position = to] = this;
                Rectangle rect2         = DrawPiece();
                board.InvalidRect       = Rectangle.Union(rect, rect2);
            }
            else
            {
                Piece newPiece;
                // board.BlackPromotion supplies the choice; any character other than n, b, q or r
                // falls back to a queen.
                switch (board.BlackPromotion())
                {
                    case 'n':
                        tail        = "=N";
                        newPiece    = new BlackKnight(board);
                        break;
                    case 'b':
                        tail        = "=B";
                        newPiece    = new BlackBishop(board);
                        break;
                    case 'q':
                        tail        = "=Q";
                        newPiece    = new BlackQueen(board);
                        break;
                    case 'r':
                        tail        = "=R";
                        newPiece    = new BlackRook(board);
                        break;
                    default:
                        tail        = "=Q";
                        newPiece    = new BlackQueen(board);
                        break;
                } // switch
                // The new piece replaces the pawn on the target and becomes board.CurrentPiece,
                // marked as selected. It is drawn instead of this pawn, which no longer stands on
                // any square.
                board.Squares[Position]     = null;
                Rectangle rect              = board.DrawEmptySquare(Position);
                board.CurrentPiece = board.Squares[to] = newPiece;
                board.CurrentPiece.Position = to;
                board.CurrentPiece.Selected = true;
                Rectangle rect2             = newPiece.DrawPiece();
                board.InvalidRect           = Rectangle.Union(rect, rect2);
            }
            if (enemy == null)
                return Board.PositionToString(to) + tail;
            // Taking a white rook on its corner square, 56 or 63, removes white's castling right
            // on that side, as Piece.MoveTo does.
            if (enemy is WhiteRook)
            {
                if (to == 56)
                    board.CastleWhiteQueenSide = false;
                else if (to == 63)
                    board.CastleWhiteKingSide = false;
            }
            return file + "x" + Board.PositionToString(to) + tail;
        } // MoveTo
    } // BlackPawn

    public class BlackQueen : BlackPiece
    {
        public override char TypeChar
        {
            get
            {
                return 'q';
            }
        }
        
        public BlackQueen(Board board) : base(board) {}

        public override Rectangle DrawPiece()
        {
            board.pieceImageBounds.X = 120;
            board.pieceImageBounds.Y = 30;
            return base.DrawPiece();
        }

        public override bool MightMove(int to)
        {
            // Queen moves are rook lines or bishop diagonals. Short-circuiting means IsPathClear
            // is only evaluated once the target lies on such a line.
            return
                base.MightMove(to) &&
                (Board.File(Position) == Board.File(to) ||
                Board.Rank(Position) == Board.Rank(to) ||
                Math.Abs(Board.File(Position) - Board.File(to)) == Math.Abs(Board.Rank(Position) - Board.Rank(to))) &&
                board.IsPathClear(Position, to);
        }
    } // BlackQueen

    public class BlackRook : BlackPiece
    {
        public override char TypeChar
        {
            get
            {
                return 'r';
            }
        }
        
        public BlackRook(Board board) : base(board) {}

        public override Rectangle DrawPiece()
        {
            board.pieceImageBounds.X = 120;
            board.pieceImageBounds.Y = 60;
            return base.DrawPiece();
        }

        public override bool MightMove(int to)
        {
            return
                base.MightMove(to) &&
                (Board.File(Position) == Board.File(to) ||
                Board.Rank(Position) == Board.Rank(to)) &&
                board.IsPathClear(Position, to);
        }

        public override string MoveTo(int to)
        {
            // Leaving a corner square gives up castling on that side. The test reads Position
            // before base.MoveTo changes it, which is why it runs first.
            if (Position == 0)
                board.CastleBlackQueenSide = false;
            if (Position == 7)
                board.CastleBlackKingSide = false;
            return base.MoveTo(to);
        }
    } // BlackRook
} // Chess
