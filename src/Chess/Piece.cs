/*
 * Base class for all chess pieces. It holds the owning Board, the square index, a selected flag
 * and a virtual twin used for trial moves, and it implements drawing, ordinary move execution with
 * algebraic notation, and creation of pieces from FEN letters. Subclasses supply TypeChar,
 * MightMove and IsPossibleMove, and may override DrawPiece, Attacks and MoveTo for special moves.
 * Drawing writes into board.OffGraphics and reports the changed area through board.InvalidRect.
 */
using System;
using System.Drawing;

namespace Chess
{
    public abstract class Piece
    {
        protected Board       board;
        private int           position;
        /// <summary>
        /// Copy of this piece on board.VirtualBoard; subclasses move it, not this piece, when
        /// testing a move.
        /// </summary>
        private Piece         virtualPiece;
        private bool          selected;

        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }
        public abstract char TypeChar
        {
            get;
        }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }
        public Piece VirtualPiece
        {
            get
            {
                return virtualPiece;
            }
            set
            {
                virtualPiece = value;
            }
        }
        public Piece(Board board)
        {
            this.board = board;
        }

        /// <summary>
        /// Assumes the caller has just set board.pieceImageBounds to the piece's base image, since
        /// X is shifted with +=: one ImageDimension for squares whose file plus rank is odd, and
        /// two more when selected. A selected piece on such a square ends up 3 * ImageDimension to
        /// the right.
        /// </summary>
        public virtual Rectangle DrawPiece()
        {
            if ((Board.File(Position) + Board.Rank(Position))%2 == 1)
                board.pieceImageBounds.X += Board.ImageDimension;
            if (Selected)
                board.pieceImageBounds.X += 2 * Board.ImageDimension;
            // rotate the board for the player with BLACK pieces
            board.pieceBounds.X = Board.File(board.Rotated ? 63 - Position : Position) * Board.ImageDimension;
            board.pieceBounds.Y = Board.Rank(board.Rotated ? 63 - Position : Position) * Board.ImageDimension;
            board.OffGraphics.DrawImage(board.Images, board.pieceBounds, board.pieceImageBounds, GraphicsUnit.Pixel);
            return board.pieceBounds;
        } // DrawPiece

        public virtual bool Attacks(int position)
        {
            // By default a piece attacks exactly the squares it might move to; pawns and the king
            // override this.
            return MightMove(position);
        } // Attacks

        public abstract bool MightMove(int to);
        public abstract bool IsPossibleMove(int to);

        // executes a move
        public virtual string MoveTo(int to)
        {
            string res;
            Rectangle rect1;
            Rectangle rect2;

            // Notation is built before board.Squares changes, because GetDisambiguationString
            // reads the current occupants. A quiet move adds to Ply, while a capture resets it to
            // 0.
            if (board.Squares[to] == null)
            {
                board.Ply++;
                res = TypeChar.ToString().ToUpper() + GetDisambiguationString(to) + Board.PositionToString(to);
            }
            else
            {
                board.Ply          = 0;
                res = TypeChar.ToString().ToUpper() + GetDisambiguationString(to) + 'x' + Board.PositionToString(to);                
                // Capturing a rook on its starting corner removes that side's castling right:
                // squares 56 and 63 for white, 0 and 7 for black.
                if (board.Squares[to] is WhiteRook)
                {
                    if (to == 56)
                        board.CastleWhiteQueenSide = false;
                    else if (to == 63)
                        board.CastleWhiteKingSide = false;
                }
                else if (board.Squares[to] is BlackRook)
                {
                    if (to == 0)
                        board.CastleBlackQueenSide = false;
                    else if (to == 7)
                        board.CastleBlackKingSide = false;
                }
            }
            board.Squares[Position] = null;
            rect1                   = board.DrawEmptySquare(Position);
            board.Squares[Position = to] = this;
            rect2                   = DrawPiece();
            board.InvalidRect       = Rectangle.Union(rect1, rect2);
            board.EP                = -1;
            return res;
        } // MoveTo

        private string GetDisambiguationString(int to)
        {
            // Moves in board.PossibleMoves are packed as from * 64 + to, so move & 63 is the
            // target and move >> 6 the origin; e.g. 12 to 28 is 796. Other pieces with the same
            // TypeChar that reach the target are collected. With none, there is no prefix;
            // otherwise the origin's file letter is used if no rival shares the file, else its
            // rank digit if no rival shares the rank, else the whole square.
            board.DisambiguationList.Clear();

            foreach (int move in board.PossibleMoves)
                if ((move & 63) == to && this.TypeChar == board.Squares[move >> 6].TypeChar
                                      && board.Squares[move >> 6] != this)
                    board.DisambiguationList.Add(move >> 6);

            if (board.DisambiguationList.Count == 0)
                return "";
            bool result = true;
            //if there is a knight and a knight with different column -> then the column is an identifier
            foreach (int move in board.DisambiguationList)
                if (Board.File(this.Position) == Board.File(move))
                {
                    result = false;
                    break;
                }
            if (result)
                return Board.PositionToString(Position)[0].ToString();
            result = true;
            foreach (int move in board.DisambiguationList)
                if (Board.Rank(this.Position) == Board.Rank(move))
                {
                    result = false;
                    break;
                }
            if (result)
                return Board.PositionToString(Position)[1].ToString();
            
            return Board.PositionToString(Position);
        } // GetDisambiguationString

        public static Piece GeneratePiece(Board board, char type)
        {
            // Maps a FEN piece letter to a new piece, uppercase for white and lowercase for black.
            // Any other character returns null.
            switch (type)
            {
                case 'P':
                    return new WhitePawn(board);
                case 'Q':
                    return new WhiteQueen(board);
                case 'R':
                    return new WhiteRook(board);
                case 'N':
                    return new WhiteKnight(board);
                case 'B':
                    return new WhiteBishop(board);
                case 'K':
                    return new WhiteKing(board);
                case 'p':
                    return new BlackPawn(board);
                case 'q':
                    return new BlackQueen(board);
                case 'r':
                    return new BlackRook(board);
                case 'n':
                    return new BlackKnight(board);
                case 'b':
                    return new BlackBishop(board);
                case 'k':
                    return new BlackKing(board);
                default:
                    return null;
            } // switch
        } // GeneratePiece
    } // Piece
} // Chess
