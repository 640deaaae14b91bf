/*
 * Chooses a move for a position given as a FEN string. The FEN is parsed into 64-entry piece and
 * colour arrays plus side, castling and en passant values, then either the static opening book or
 * the native search function get_move picks the move. The result comes back packed as an int, with
 * the target in bits 0–5, the origin in bits 6–11 and a promotion piece type above, and is turned
 * into coordinate notation such as "e7e8q". LoadBook must have been called before GetNextMove gets
 * a position within the first five moves.
 */
using System;
using System.Runtime.InteropServices;

namespace ChessEngine
{
    public class AIChessEngine : ChessEngine
    {
        /// <summary>
        /// These values fill the arrays passed to get_move, and EMPTY marks an empty square in both
        /// the piece and the colour array.
        /// </summary>
        public const int LIGHT = 0;
        public const int DARK  = 1;

        public const int PAWN   = 0;
        public const int KNIGHT = 1;
        public const int BISHOP = 2;
        public const int ROOK   = 3;
        public const int QUEEN  = 4;
        public const int KING   = 5;
        public const int EMPTY  = 6;

        private struct board
        {
            // in this chess board the squares are numbered as
            //  0  1  2  3  4  5  6  7
            //  8  9 10 11 12 13 14 15
            // 16 17 18 19 20 21 22 23
            // 24 25 26 27 28 29 30 31
            // 32 33 34 35 36 37 38 39
            // 40 41 42 43 44 45 46 47
            // 48 49 50 51 52 53 54 55
            // 56 57 58 59 60 61 62 63

            public int[] pieces;    // the type of piece at each square
            public int[] colors;    // the colors of pieces at each square
            public int side;        // current side to move
            public int castle;      // 1 - castle KS, 2 - castle QS, 4 - black KS castle and 8 - black QS castle
            public int ep;          // en passant square else -1
            public int ply;         // plys since a capture occured or a pawn moved
            public int moves;       // total number of moves made
        } // board

        /// <summary>
        /// Reused by every FromFEN call; its two arrays are allocated once, in the constructor.
        /// </summary>
        private board b;
        /// <summary>
        /// Only the two arrays, side, castle, ep and the depth cross to native code; the ply and
        /// move counts stay on the managed side.
        /// </summary>
        [DllImport("engine.dll", EntryPoint = "get_move")]
        private static extern int get_move(int[] board_color, int[] board_pieces, int board_side, int board_castle, int board_ep, int board_max_depth);
        /// <summary>
        /// Static and shared by all instances; it stays null until LoadBook runs.
        /// </summary>
        private static OpeningBook book;

        public static void LoadBook()
        {
            book = new OpeningBook();
        }

        public AIChessEngine()
        {
            b = new board();
            b.pieces = new int[64];
            b.colors = new int[64];
        }

        /// <summary>
        /// Decoding example: res = (4 &lt;&lt; 12) | (12 &lt;&lt; 6) | 4 gives promotion type
        /// QUEEN, origin 12 = "e7" and target 4 = "e8", hence "e7e8q". Ordinary moves have 0 in the
        /// top bits, which is PAWN and maps to a space, so no suffix is added.
        /// </summary>
        public string GetNextMove(string FEN, int depth)
        {
            int res = -1;
            // The local struct is a copy of the field b, but its arrays are the same objects, so
            // the next FromFEN call overwrites them.
            board b = FromFEN(FEN);
            // if this is a game start use the OpeningBook
            if (b.moves <= 5)
                res = book.GetMove(FEN);
            // A book result of -1 means no book move; positions past move 5 always go to the
            // native search.
            if (res == -1)
                res = get_move(b.colors, b.pieces, b.side, b.castle, b.ep, depth);
            char promoType = GetChar(res >> 12);
            // 4095 keeps the low 12 bits, dropping the promotion code before the squares are
            // extracted.
            res &= 4095;
            string srcPos = PositionToString(res >> 6);
            string dstPos = PositionToString(res & 63);
            if (promoType == ' ')
                return srcPos + dstPos;
            else
                return srcPos + dstPos + promoType;
        }

        /// <summary>
        /// Square 0 is a8 and 63 is h1: the file letter comes from the low three bits, and the rank
        /// digit counts down from 8 as the index grows. Out-of-range input gives null.
        /// </summary>
        private static string PositionToString(int position)
        {
            if (position < 0 || position > 63)
                return null;
            return ((char)((position & 7) + 'a')).ToString() + (char)('8' - (position >> 3));
        }

        /// <summary>
        /// Inverse of PositionToString: "e2" gives 4 + (('8' - '2') &lt;&lt; 3) = 4 + 48 = 52.
        /// Anything other than a file letter followed by a rank digit returns -1.
        /// </summary>
        public static int StringToPosition(string s)
        {
            if (s.Length != 2 || s[0] < 'a' || s[0] > 'h' || s[1] < '1' || s[1] > '8')
                return -1;
            return s[0] - 'a' + (('8' - s[1]) << 3);
        }

        /// <summary>
        /// Reads the FEN fields in order: placement, side to move, castling, en passant, halfmove
        /// clock and fullmove number. It assumes every field is present and separated by single
        /// spaces; malformed input ends in an exception from indexing or Int32.Parse.
        /// </summary>
        private board FromFEN(string fen)
        {
            for (int i = 0; i < 64; i++)
            {
                b.pieces[i] = EMPTY;
                b.colors[i] = EMPTY;
            } // for

            int sq = 0;
            int j = 0;
            // Letters fill the next square and digits skip that many empty squares. '/' passes
            // neither test and is simply stepped over, so "rnbqkbnr/..." puts a dark rook on
            // square 0.
            while (fen[j] != ' ')
            {
                int piece = GetPiece(fen[j]);
                if (piece > -1)
                {
                    b.pieces[sq] = piece;
                    b.colors[sq++] = Char.IsUpper(fen[j]) ? LIGHT : DARK;
                }
                else
                {   // empty squares
                    if (fen[j] >= '1' && fen[j] <= '8')
                        sq += fen[j] - '0';
                }
                j++;
            } // while
            j++;

            b.side = (fen[j] == 'w') ? LIGHT : DARK;
            j++;

            // castle flags
            b.castle = 0;
            // Castling letters OR their bits into b.castle until the next space; "KQkq" yields 15
            // and "-" leaves 0.
            if (fen[j] != '-')
                do
                {
                    switch (fen[j])
                    {
                        case 'K':
                            b.castle |= 1;
                            break;
                        case 'Q':
                            b.castle |= 2;
                            break;
                        case 'k':
                            b.castle |= 4;
                            break;
                        case 'q':
                            b.castle |= 8;
                            break;
                    }
                } while (fen[++j] != ' ');

            j++;
            // en passant square
            if (fen[j] == '-')
            {
                b.ep = -1;
                // Skips the one-character '-' and its space; a square such as "e3" needs three
                // characters skipped instead.
                j += 2;
            }
            else
            {
                b.ep = StringToPosition(fen.Substring(j, 2));
                j += 3;
            }

            // halfmove ply since last pawn move
            b.ply = Int32.Parse(fen.Substring(j, fen.IndexOf(' ', j) - j));            
            // Moves past the halfmove clock to the fullmove number, which runs to the end of the
            // string.
            j = fen.IndexOf(' ', j) + 1;


            // fullmove number starting from 1
            b.moves = Int32.Parse(fen.Substring(j));            

            return b;
        } // FromFEN

        /// <summary>
        /// Ignores colour, which FromFEN takes from the letter's case instead. Non-piece characters
        /// give -1.
        /// </summary>
        private static int GetPiece(char type)
        {
            switch (type)
            {
                case 'P': case 'p':
                    return PAWN;
                case 'Q': case 'q':
                    return QUEEN;
                case 'R': case 'r':
                    return ROOK;
                case 'N': case 'n':
                    return KNIGHT;
                case 'B': case 'b':
                    return BISHOP;
                case 'K': case 'k':
                    return KING;
                default:
                    return -1;
            } // switch
        } // GetPiece

        /// <summary>
        /// Maps promotion codes to suffix letters only: PAWN, KING and any unknown code give a
        /// space, which GetNextMove treats as no promotion.
        /// </summary>
        private static char GetChar(int type)
        {
            switch (type)
            {
                case PAWN:
                    return ' ';
                case QUEEN:
                    return 'q';
                case ROOK:
                    return 'r';
                case KNIGHT:
                    return 'n';
                case BISHOP:
                    return 'b';
                case KING:
                    return ' ';
                default:
                    return ' ';
            } // switch
        } // GetChar
    } // AIChessEngine
} // ChessEngine
