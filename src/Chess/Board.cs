/*
 * Holds a chess position as 64 squares, 0 for a8 through 63 for h1, row by row from the top, with
 * the FEN fields, and drives a game from it. FromFEN parses a position, CheckBoardStatus validates
 * it, GenerateFEN records it, and Init sets the status and calls the delegate of the player to
 * move. Clicks reach Select; a move found in possibleMoves is made by the piece, labelled in SAN,
 * judged for check, mate or draw, then SetBoard flips the turn and extends both histories. A
 * display board draws into an off-screen bitmap; the virtual board mirrors only the pieces'
 * placement.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace Chess
{
	public partial class Board
	{	
		/// <summary>
		/// Standard initial position, in the six-field layout FromFEN parses.
		/// </summary>
		public const string StartingFEN = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
		/// <summary>
		/// Pixel side of one square and of each sprite in the image; the board is eight of them,
		/// 240 pixels, across.
		/// </summary>
		public const int ImageDimension = 30;
		
		// Squares
		private Piece[] squares;
		
		public Piece[] Squares
		{
			get { return this.squares; }
		}
		
		// The display board gets the graphic setup; the virtual board only needs the squares and lists.
		// Rectangles point into the image: pieces at Y 0-179, the two empty squares at Y 180, the
		// board picture at Y 210.
		public Board(bool graphics)
		{
			squares = new Piece[64];
			fenHistory = new ArrayList();
			sanHistory = new ArrayList();
			repetitiveMoves = new Hashtable();
			possibleMoves = new ArrayList();
			disambiguationList = new ArrayList();
			san = "";
			if (graphics)
			{
				// Everything is drawn first into this 240 by 240 bitmap, which BoardDisplay copies
				// to the screen in OnPaint.
				offImage = new Bitmap(Size.Width, Size.Height);
				offGraphics = Graphics.FromImage(offImage);
				bounds = new Rectangle(new Point(0, 0), Size);
				imageBounds = new Rectangle(new Point(0, 7 * ImageDimension), Size);
				squareBounds = new Rectangle(0, 0, ImageDimension, ImageDimension);
				squareImageBounds = new Rectangle(0, 6 * ImageDimension, ImageDimension, ImageDimension);
				pieceBounds = new Rectangle(0, 0, ImageDimension, ImageDimension);
				pieceImageBounds = new Rectangle(0, 0, ImageDimension, ImageDimension);
			}
		}
		
		// FEN
		private bool whiteTurn;
		private bool castleWhiteKingSide;
		private bool castleWhiteQueenSide;
		private bool castleBlackKingSide;
		private bool castleBlackQueenSide;
		/// <summary>
		/// En passant target square; FromFEN sets -1 when the field is "-".
		/// </summary>
		private int ep;
		/// <summary>
		/// Halfmove clock from the FEN; at 100 or more Init and SelectMove declare a draw by the
		/// 50-move rule.
		/// </summary>
		private int ply;
		/// <summary>
		/// Fullmove number, raised by SetBoard after each Black move and written before each SAN
		/// entry.
		/// </summary>
		private int moves;
		
		// Methods
		public bool WhiteTurn
		{
			get { return this.whiteTurn; }
			set { this.whiteTurn = value; }
		}
		
		public bool CastleWhiteKingSide
		{
			get { return this.castleWhiteKingSide; }
			set { this.castleWhiteKingSide = value; }
		}
		
		public bool CastleWhiteQueenSide
		{
			get { return this.castleWhiteQueenSide; }
			set { this.castleWhiteQueenSide = value; }
		}
		
		public bool CastleBlackKingSide
		{
			get { return this.castleBlackKingSide; }
			set { this.castleBlackKingSide = value; }
		}
		
		public bool CastleBlackQueenSide
		{
			get { return this.castleBlackQueenSide; }
			set { this.castleBlackQueenSide = value; }
		}
		
		public int EP
		{
			get { return this.ep; }
			set { this.ep = value; }
		}
		
		public int Ply
		{
			get { return this.ply; }
			set { this.ply = value; }
		}
		
		public int Moves
		{
			get { return this.moves; }
			set { this.moves = value; }
		}
		
		// To record FEN and SAN while playing
		private ArrayList fenHistory;
		private ArrayList sanHistory;
		private Hashtable repetitiveMoves; // FEN without the halfmove clock and fullmove number, Occurrences
		/// <summary>
		/// Occurrence count of the position GenerateFEN last recorded; SelectMove declares a
		/// repetition draw once it exceeds 2, that is on the third occurrence.
		/// </summary>
		private int moveFrequency;
		
		public ArrayList FENHistory
		{
			get { return this.fenHistory; }
		}

		public ArrayList SANHistory
		{
			get { return this.sanHistory; }
		}
		
		// Used for starting the game from a certain point
		public void StartFrom(int index)
		{
			// The table is rebuilt from history entries 0 to index-1 only; entry index is counted
			// again when FromFEN reaches GenerateFEN, which also appends it back to FENHistory.
			repetitiveMoves.Clear();
			for (int i = 0; i < index; ++i)
			{
				string fenline = (string) fenHistory[i];
				// Cut the last two fields, the clocks, so the hashed text matches what GenerateFEN
				// hashes: "... w KQkq - 0 1" becomes "... w KQkq -".
				int j = fenline.LastIndexOf(' ');
				j = fenline.LastIndexOf(' ', j - 1);
				int hash = fenline.Substring(0, j).GetHashCode();
				repetitiveMoves[hash] = repetitiveMoves.ContainsKey(hash) ? (int) repetitiveMoves[hash] + 1 : 1;
			}
			// Read before truncating, since RemoveRange drops this very entry.
			string fen = (string) fenHistory[index];
			fenHistory.RemoveRange(index, fenHistory.Count - index);
			sanHistory.RemoveRange(index, sanHistory.Count - index);
			FromFEN(fen);
			// SANHistory now holds index moves, so its last entry is the move that led to this
			// position; at index 0 there is none.
			san = index > 0 ? (string) sanHistory[index - 1] : "";
		}
		
		// Used for clearing history when the position is sent by the server
		public void ClearHistory()
		{
			sanHistory.Clear();
			fenHistory.Clear();
			repetitiveMoves.Clear();
			san = "";
		}
		
		// To know which piece is currently selected, if any
		private Piece currentPiece;
		
		// Utility objects
		private Board virtualBoard;
		public Board VirtualBoard
		{
			get { return this.virtualBoard; }
		}
		
		/// <summary>
		/// Each entry is (from &lt;&lt; 6) + to; e2 (52) to e4 (36) is 52 * 64 + 36 = 3364. The
		/// list is shared and cleared by every Generate call, so it holds the moves of whichever
		/// side was generated last.
		/// </summary>
		private ArrayList possibleMoves;
		private ArrayList disambiguationList;
		/// <summary>
		/// Coordinate form of the last move, such as e2e4, with a lowercase promotion letter
		/// appended, as in e7e8q.
		/// </summary>
		private string lastMove;
		
		public ArrayList PossibleMoves
		{
			get { return this.possibleMoves; }
		}
		
		public ArrayList DisambiguationList
		{
			get { return this.disambiguationList; }
		}
		
		public Piece CurrentPiece
		{
			get { return this.currentPiece; }
			set { this.currentPiece = value; }
		}
		
		public string LastMove
		{
			get { return this.lastMove; }
		}
		
		// Graphic objects
		private Bitmap images;
		private Graphics offGraphics;
		private Bitmap offImage;
		
		// For hand made clipping
		private Rectangle bounds;
		private Rectangle imageBounds;
		private Rectangle squareBounds;
		private Rectangle squareImageBounds;
		public Rectangle pieceBounds;
		public Rectangle pieceImageBounds;
		
		public Bitmap Images
		{
			get { return this.images; }
			set { this.images = value; }
		}
		
		public Bitmap OffImage
		{
			get { return this.offImage; }
		}
		
		public Graphics OffGraphics
		{
			get { return this.offGraphics; }
		}
		
		public Size Size
		{
			get
			{
				return new Size(ImageDimension * 8, ImageDimension * 8);
			}
		}
		
		/// <summary>
		/// Area SelectNewPiece and SelectPiece set for BoardDisplay to invalidate after Select.
		/// </summary>
		private Rectangle invalidRect;
		public Rectangle InvalidRect
		{
			get { return this.invalidRect; }
			set { this.invalidRect = value; }
		}
		
		/// <summary>
		/// When true, square p is drawn and clicked at screen square 63 - p, turning the board half
		/// a turn.
		/// </summary>
		private bool rotated;
		
		public bool Rotated
		{
			get { return this.rotated; }
			set { this.rotated = value; }
		}
		
		// Player objects' delegates
		private PromotionDelegate whitePromotion;
		private PromotionDelegate blackPromotion;
		/// <summary>
		/// Init and SelectMove call the delegate of the side to move whenever the game goes on, so
		/// both must be set before FromFEN or a move reaches that point.
		/// </summary>
		private PlayerDelegate playWhite;
		private PlayerDelegate playBlack;
		
		public PromotionDelegate WhitePromotion
		{
			get { return this.whitePromotion; }
			set { this.whitePromotion = value; }
		}
		
		public PromotionDelegate BlackPromotion
		{
			get { return this.blackPromotion; }
			set { this.blackPromotion = value; }
		}
		
		public PlayerDelegate PlayWhite
		{
			get { return this.playWhite; }
			set { this.playWhite = value; }
		}
		
		public PlayerDelegate PlayBlack
		{
			get { return this.playBlack; }
			set { this.playBlack = value; }
		}
		
		// Algebraic notation
		private BoardStatus status;
		
		public BoardStatus Status
		{
			get { return this.status; }
		}
		
		private string san;
		
		public string SAN
		{
			get { return this.san; }
		}
		
		private string fen;
		
		public string FEN
		{
			get { return fen; }
		}
		
		// Conversions with rank, file and position
		public static int Rank(int position)
		{
			// Rank 0 is the top row, the eighth rank: position 52 gives rank 6 and file 4, which
			// PositionToString turns into "e2".
			return position >> 3;
		}
		
		public static int File(int position)
		{
			return position & 7;
		}
		
		public static int StringToPosition(string s)
		{
			if (s.Length != 2 || s[0] < 'a' || s[0] > 'h' || s[1] < '1' || s[1] > '8')
			{
				return -1;
			}
			// "e2" gives file 4 plus (8 - 2) << 3 = 48, so 52; anything but a letter a-h followed
			// by a digit 1-8 yields -1 above.
			return (s[0] - 'a') + ((8 - (s[1] - '0')) << 3);
		}
		
		public static string PositionToString(int position)
		{
			if (position < 0 || position > 63)
			{
				return null;
			}
			// Inverse of StringToPosition: 52 gives 'a' + 4 = 'e' and '8' - 6 = '2'; a value
			// outside 0-63 gives null.
			return ((char) (File(position) + 'a')).ToString() + (char) ('8' - Rank(position));
		}
		
		// Graphal method
		public void DrawWholeBoard()
		{
			// Needs Images set and the graphic objects the constructor creates for a display
			// board; the board picture goes down first so each piece's DrawPiece paints over it.
			offGraphics.DrawImage(images, bounds, imageBounds, GraphicsUnit.Pixel);
			for (int i = 0; i < 64; ++i)
			{
				if (Squares[i] != null)
				{
					Squares[i].DrawPiece();
				}
			}
		}
		
		public Rectangle DrawEmptySquare(int position)
		{
			// The screen square comes from the rotated index and the tile colour from the
			// unrotated one; 63 - p keeps the parity of file plus rank, so the colour is the same
			// either way.
			squareBounds.X = File(Rotated ? 63 - position : position) * ImageDimension;
			squareBounds.Y = Rank(Rotated ? 63 - position : position) * ImageDimension;
			// Even file plus rank (a8 is 0 + 0) takes the tile at X 0, odd the one at X 30;
			// position % 2 equals the file parity because a row has 8 squares. b8, position 1,
			// gives 1 and the tile at X 30.
			squareImageBounds.X = ((position % 2 + position / 8 % 2) % 2) == 0 ? 0 : ImageDimension;
			offGraphics.DrawImage(Images, squareBounds, squareImageBounds, GraphicsUnit.Pixel);
			return squareBounds;
		}
		
		// Check if a straight path is clear of pieces, not checking the extreme squares
		public bool IsPathClear(int from, int to)
		{
			// Both coordinates step by the sign of their difference, so the walk follows a rank,
			// file or diagonal; from a1 (56) to a8 (0) it checks 48, 40 ... 8 and skips both ends.
			// Equal squares return true at once.
			int offsetR = Math.Sign(Rank(to) - Rank(from));
			int offsetF = Math.Sign(File(to) - File(from));
			int r = Rank(from) + offsetR;
			int f = File(from) + offsetF;
			while (r != Rank(to) || f != File(to))
			{
				if (squares[(r << 3) + f] != null)
				{
					return false;
				}
				r += offsetR;
				f += offsetF;
			}
			return true;
		}
		
		// Used by King to know his possible moves and long-range pieces for checking he's not in check
		public bool IsAttackedByWhite(int position)
		{
			// Stops at the first white piece whose Attacks covers the square.
			for (int i = 0; i < 64; ++i)
			{
				if (squares[i] is WhitePiece && squares[i].Attacks(position))
				{
					return true;
				}
			}
			return false;
		}
		
		public bool IsAttackedByBlack(int position)
		{
			for (int i = 0; i < 64; ++i)
			{
				if (squares[i] is BlackPiece && squares[i].Attacks(position))
				{
					return true;
				}
			}
			return false;
		}
		
		// Initialize the virtual board or reset its pieces' position
		public void ResetVirtualBoard()
		{
			// The virtual board is made once, without graphics, and reused on every reset.
			if (virtualBoard == null)
			{
				virtualBoard = new Board(false);
			}
			for (int i = 0; i < 64; ++i)
			{
				if (squares[i] != null)
				{
					// Each real piece keeps its own virtual twin, created once from its TypeChar
					// and moved to the real square on every reset. Turn, castling and en passant
					// fields of the virtual board are left untouched.
					if (squares[i].VirtualPiece == null) // New piece
					{
						squares[i].VirtualPiece = Piece.GeneratePiece(VirtualBoard, Squares[i].TypeChar);
					}
					
					// Ensure the pieces are at the right position
					squares[i].VirtualPiece.Position = squares[i].Position;
					virtualBoard.Squares[i] = squares[i].VirtualPiece;
				}
				else
				{
					// Clearing empty squares makes pieces captured on the real board vanish here
					// too.
					virtualBoard.Squares[i] = null;
				}
			}
		}
		
		public bool WhiteKingInCheck()
		{
			for (int i = 0; i < 64; ++i)
			{
				// Uses the first white king found; with no white king the answer is false.
				if (squares[i] is WhiteKing)
				{
					return this.IsAttackedByBlack(squares[i].Position);
				}
			}
			return false;
		}
		
		public bool BlackKingInCheck()
		{
			for (int i = 0; i < 64; ++i)
			{
				if (squares[i] is BlackKing)
				{
					return this.IsAttackedByWhite(squares[i].Position);
				}
			}
			return false;
		}

		private bool Check
		{
			get
			{
				// True when either king is attacked, not only the king of the side to move.
				return BlackKingInCheck() || WhiteKingInCheck();
			}
		}
		
		public void GenerateWhitePossibleMoves()
		{
			possibleMoves.Clear();
			for (int i = 0; i < 64; ++i)
			{
				if (squares[i] is WhitePiece)
				{
					// Every target square is tried with IsPossibleMove, so each white piece costs
					// 64 calls; whether a move is allowed is decided by the piece.
					for (int j = 0; j < 64; ++j)
					{
						if (squares[i].IsPossibleMove(j))
						{
							possibleMoves.Add((i << 6) + j); // We rely on the fact that j < 64
						}
					}
				}
			}
		}
		
		public void GenerateTurnPossibleMoves()
		{
			if (whiteTurn)
			{
				GenerateWhitePossibleMoves();
			}
			else
			{
				GenerateBlackPossibleMoves();
			}
		}
		
		/// <summary>
		/// SelectMove calls this before SetBoard flips whiteTurn, so it yields the replies of the
		/// side about to move.
		/// </summary>
		public void GenerateOppositePossibleMoves()
		{
			if (whiteTurn)
			{
				GenerateBlackPossibleMoves();
			}
			else
			{
				GenerateWhitePossibleMoves();
			}
		}
		
		public void GenerateBlackPossibleMoves()
		{
			possibleMoves.Clear();
			for (int i = 0; i < 64; ++i)
			{
				if (squares[i] is BlackPiece)
				{
					for (int j = 0; j < 64; ++j)
					{
						if (squares[i].IsPossibleMove(j))
						{
							possibleMoves.Add((i << 6) + j); // We rely on the fact that j < 64
						}
					}
				}
			}
		}

		public bool IsValidMove(int from, int to)
		{
			int move = (from << 6) + to;
			// Linear search of PossibleMoves, so the list must hold the moves of the side now
			// moving, as Init and SelectMove leave it.
			foreach (int possibleMove in PossibleMoves)
			{
				if (possibleMove == move)
				{
					return true;
				}
			}
			return false;
		}
		
		private bool IsTurnPiece(int position)
		{
			// False for an empty square.
			return (whiteTurn && squares[position] is WhitePiece) || (!whiteTurn && squares[position] is BlackPiece);
		}
		
		private void GenerateFEN()
		{
			StringBuilder fen = new StringBuilder();
			
			int empty = 0;
			int i;
			// Squares are walked a8 to h1, the order FEN lists them; runs of empties become one
			// digit, flushed at each rank boundary and at the end, so a rank with a lone white
			// pawn on e reads "4P3".
			for (i = 0; i < 64; ++i)
			{
				if (i % 8 == 0 && i > 0)
				{
					if (empty != 0)
					{
						fen.Append(empty);
						empty = 0;
					}
					fen.Append('/');
				}
				if (squares[i] == null)
				{
					empty++;
				}
				else
				{
					if (empty != 0)
					{
						fen.Append(empty);
						empty = 0;
					}
					fen.Append(squares[i].TypeChar);
				}
			}
			if (empty != 0)
			{
				fen.Append(empty);
			}
			
			// White or black turn
			fen.Append(this.WhiteTurn ? " w" : " b");
			
			// Letters go in the fixed order K, Q, k, q; with no right left the field is "-".
			if (this.CastleBlackKingSide || this.CastleBlackQueenSide || this.CastleWhiteKingSide || this.CastleWhiteQueenSide)
			{
				fen.Append(' ');
				
				if (this.CastleWhiteKingSide)
				{
					fen.Append('K');
				}
				
				if (this.CastleWhiteQueenSide)
				{
					fen.Append('Q');
				}
				
				if (this.CastleBlackKingSide)
				{
					fen.Append('k');
				}
				
				if (this.CastleBlackQueenSide)
				{
					fen.Append('q');
				}
			}
			else
			{
				fen.Append(" -");
			}
			
			// En passant
			fen.Append(" " + (this.EP > 0 ? Board.PositionToString(this.EP) : "-"));
			
			// Record history (will be done every time after a move is made)
			int hash = fen.ToString().GetHashCode();
			// The count goes into the table and into moveFrequency; a position seen for the third
			// time yields 3.
			repetitiveMoves[hash] = moveFrequency = repetitiveMoves.ContainsKey(hash) ? (int) repetitiveMoves[hash] + 1 : 1;
			
			// Move clocks
			fen.Append(" " + this.Ply);
			fen.Append(" " + this.Moves);

			this.fen = fen.ToString();
			FENHistory.Add(fen.ToString());
		}
		
		// Set board from FEN
		public void FromFEN(string fen)
		{
			// Clear the board
			int i;
			for (i = 0; i < 64; ++i)
			{
				squares[i] = null;
			}

			// Board status
			int j;
			Piece currentPiece;
			// Piece letters are placed and advance the square; digits skip that many squares;
			// characters that produce no piece and are not digits, such as '/', only advance j.
			// The loop stops on the space before the side-to-move field.
			for (j = 0, i = 0; fen[j] != ' '; ++j)
			{
				currentPiece = Piece.GeneratePiece(this, fen[j]);
				if (currentPiece != null)
				{
					squares[i] = currentPiece;
					currentPiece.Position = i;
					++i;
				}
				else if (fen[j] >= '1' && fen[j] <= '8')
				{
					i += fen[j] - '0';
				}
			}
			++j;

			// White turn
			this.whiteTurn = fen[j] == 'w';
			++j;
			
			// Initially unset castling availability
			this.CastleWhiteKingSide = this.CastleWhiteQueenSide = this.CastleBlackKingSide = this.CastleBlackQueenSide = false;
			// Castling availability
			if (fen[j] != '-')
			{
				do
				{
					switch (fen[j])
					{
						case 'K':
							this.CastleWhiteKingSide = true;
							break;
						case 'Q':
							this.CastleWhiteQueenSide = true;
							break;
						case 'k':
							this.CastleBlackKingSide = true;
							break;
						case 'q':
							this.CastleBlackQueenSide = true;
							break;
					}
				} while (fen[++j] != ' ');
			}
			++j;
			
			// En passant
			if (fen[j] == '-')
			{
				this.EP = -1;
				j += 2;
			}
			else
			{
				this.EP = Board.StringToPosition(fen.Substring(j, 2));
				j += 3;
			}
			
			// Ply
			this.Ply = int.Parse(fen.Substring(j, fen.IndexOf(' ', j) - j));
			j = fen.IndexOf(' ', j) + 1;

			// Moves
			this.Moves = int.Parse(fen.Substring(j));
			
			// Init
			InitWithFEN();
		}
		
		// Initialize status and draw board
		public void InitWithFEN()
		{
			// Validation comes before recording, and Init runs last because it may call the player
			// delegate, which can start the next move. If CheckBoardStatus throws, squares already
			// hold the new placement.
			CheckBoardStatus();
			GenerateFEN();
			UnselectPieces();
			DrawWholeBoard();
			Init();
		}
		
		public void Init()
		{	
			GenerateTurnPossibleMoves();
			if (possibleMoves.Count == 0) // If there is no piece left, there is no possible move; it is checkmate or stalemate
			{
				// No move for the side on turn: checkmate when a king is attacked, stalemate
				// otherwise.
				if (Check)
				{
					this.status = BoardStatus.Checkmate;
				}
				else
				{
					this.status = BoardStatus.Stalemate;
				}
			}
			else
			{
				// To avoid calling methods for ordinary game, we check the events in the same order as in the FIDE rules
				if (DrawByInsufficientMaterial())
				{
					this.status = BoardStatus.DrawInsufficientMaterial;
				}
				else if (this.Ply >= 100)
				{
					this.status = BoardStatus.Draw50MoveRule;
				}
				else
				{
					if (Check)
					{
						this.status = BoardStatus.Check;
					}
					else
					{
						this.status = BoardStatus.Normal;
					}

					if (this.whiteTurn)
					{
						// Only a game still going is handed to a player; repetition is not tested
						// here, only in SelectMove.
						this.PlayWhite();
					}
					else
					{
						this.PlayBlack();
					}
				}
			}
		}
		
		private void CheckBoardStatus()
		{
			// One counter per piece letter, all starting at 0.
			Hashtable pieces = new Hashtable(12);
			pieces['P'] = pieces['p'] = pieces['Q'] = pieces['q'] = pieces['B'] = pieces['b'] = pieces['R'] = pieces['r'] = pieces['N'] = pieces['n'] = pieces['K'] = pieces['k'] = 0;
			for (int i = 0; i < 64; ++i)
			{
				if (squares[i] != null)
				{
					// Indices 56-63 are the first rank and 0-7 the eighth, where no pawn of that
					// colour may stand.
					if (squares[i].TypeChar == 'P' && i > 55)
					{
						throw new IllegalBoardStatusException("No white pawn must have rank 1");
					}
					if (squares[i].TypeChar == 'p' && i < 8)
					{
						throw new IllegalBoardStatusException("No black pawn must have rank 8");
					}
					pieces[squares[i].TypeChar] = (int) pieces[squares[i].TypeChar] + 1;
				}
			}
			// Every queen beyond one and every rook, knight or bishop beyond two must come from a
			// promoted pawn, so pawns plus such extras may not pass 8: seven pawns and two queens
			// give 8 and pass, eight pawns and two queens give 9 and throw.
			if ((int) pieces['P'] + Math.Max((int) pieces['Q'] - 1, 0) + Math.Max((int) pieces['R'] - 2, 0) + Math.Max((int) pieces['N'] - 2, 0) + Math.Max((int) pieces['B'] - 2, 0) > 8)
			{
				throw new IllegalBoardStatusException("Too many white pieces");
			}
			if ((int) pieces['p'] + Math.Max((int) pieces['q'] - 1, 0) + Math.Max((int) pieces['r'] - 2, 0) + Math.Max((int) pieces['n'] - 2, 0) + Math.Max((int) pieces['b'] - 2, 0) > 8)
			{
				throw new IllegalBoardStatusException("Too many black pieces");
			}
			if ((int) pieces['K'] != 1)
			{
				throw new IllegalBoardStatusException("No white king or too many white kings");
			}
			if ((int) pieces['k'] != 1)
			{
				throw new IllegalBoardStatusException("No black king or too many black kings");
			}
			// Each castling right needs the king and that rook on their home squares: e1 (60) with
			// h1 (63) or a1 (56), e8 (4) with h8 (7) or a8 (0).
			if (this.CastleWhiteKingSide)
			{
				if (!(squares[60] is WhiteKing) || !(squares[63] is WhiteRook))
				{
					throw new IllegalBoardStatusException("Illegal castling availability for white kingside");
				}
			}
			if (this.CastleWhiteQueenSide)
			{
				if (!(squares[60] is WhiteKing) || !(squares[56] is WhiteRook))
				{
					throw new IllegalBoardStatusException("Illegal castling availability for white queenside");
				}
			}
			if (this.CastleBlackKingSide)
			{
				if (!(squares[4] is BlackKing) || !(squares[7] is BlackRook))
				{
					throw new IllegalBoardStatusException("Illegal castling availability for black kingside");
				}
			}
			if (this.CastleBlackQueenSide)
			{
				if (!(squares[4] is BlackKing) || !(squares[0] is BlackRook))
				{
					throw new IllegalBoardStatusException("Illegal castling availability for black queenside");
				}
			}
			if (this.EP > -1)
			{
				// A target on row 5, the third rank (e3 = 44), needs a white pawn on the square
				// above (36, e4) with Black to move; one on row 2, the sixth rank, needs a black
				// pawn on the square below with White to move.
				if (!(((this.EP / 8 == 5 && squares[this.EP - 8] is WhitePawn && !this.WhiteTurn) || (this.EP / 8 == 2 && squares[this.EP + 8] is BlackPawn && this.WhiteTurn))))
				{
					throw new IllegalBoardStatusException("Illegal en passant target");
				}
			}
		}
		
		// Can modify the board or not
		public ModifiedStatus Select(int position)
		{
			// Clicks off the board or after the game has ended change nothing.
			if (position < 0 || position > 63 || (Status != BoardStatus.Normal && Status != BoardStatus.Check))
			{
				return ModifiedStatus.NoChange;
			}

			// If we have no selected piece
			if (this.currentPiece == null && this.IsTurnPiece(position))
			{
				return SelectNewPiece(position);
			}
			// If we have already selected a piece and click on a different piece with the same color
			else if (this.currentPiece != null && this.IsTurnPiece(position) && this.currentPiece.Position != position)
			{
				return SelectPiece(position);
			}
			// If we have already selected a piece and select another position
			else if (this.currentPiece != null && !this.IsTurnPiece(position))
			{
				return SelectMove(position);
			}
			return ModifiedStatus.NoChange;
		}
		
		public void UnselectPieces()
		{
			if (this.currentPiece != null)
			{
				this.currentPiece.Selected = false;
				// Redraws the piece in its unselected look before forgetting it.
				currentPiece.DrawPiece();
				this.currentPiece = null;
			}
		}
		
		public ModifiedStatus SelectNewPiece(int position)
		{
			// Select only calls this for a square holding a piece of the side to move.
			this.currentPiece = squares[position];
			this.currentPiece.Selected = true;
			InvalidRect = currentPiece.DrawPiece();
			return ModifiedStatus.NeedRepaint;
		}
		
		public ModifiedStatus SelectPiece(int position)
		{
			this.currentPiece.Selected = false;
			Rectangle unselect = this.currentPiece.DrawPiece();
			this.currentPiece = squares[position];
			this.currentPiece.Selected = true;
			Rectangle select = this.currentPiece.DrawPiece();
			// Both the old and the new piece changed look, so the repaint area covers both.
			InvalidRect = Rectangle.Union(unselect, select);
			return ModifiedStatus.NeedRepaint;
		}
		
		// Used by Select - will handle promotion, check and checkmate
		private ModifiedStatus SelectMove(int position)
		{
			// Only moves in possibleMoves go through; anything else leaves the board unchanged.
			if (IsValidMove(currentPiece.Position, position))
			{
				this.lastMove = Board.PositionToString(currentPiece.Position) + Board.PositionToString(position); // Do not put += with PositionToString in case of exception from MoveTo (e.g. Multiplayer with illegal move)
				this.san = currentPiece.MoveTo(position);
				// SAN ends in "=Q" style on promotion; the piece letter is added to lastMove in
				// lower case, as e7e8q, the form the pawns' promotion switch reads.
				if (this.san[this.san.Length - 2] == '=')	
				// Promotion
				{
					this.lastMove += char.ToLower(this.san[this.san.Length - 1]);
				}
				// Append move number if white and dots if black
				this.san = Moves + (WhiteTurn ? ". " : "... ") + this.san;
				
				GenerateOppositePossibleMoves();
				// The side now to reply has no move: checkmate if a king is attacked, otherwise
				// stalemate; the SAN gains '#' before SetBoard stores it.
				if (this.possibleMoves.Count == 0)
				{
					// Checkmate or stalemate
					if (Check)
					{
						this.san += '#';
						this.status = BoardStatus.Checkmate;
					}
					else
					{
						this.status = BoardStatus.Stalemate;
					}
					SetBoard();
					return ModifiedStatus.Change;
				}
				// Draw
				if (this.DrawByInsufficientMaterial() || this.Ply >= 100)
				{
					// When both draw conditions hold, the 50-move rule gives the label.
					this.status = this.Ply >= 100 ? BoardStatus.Draw50MoveRule : BoardStatus.DrawInsufficientMaterial;
					SetBoard();
					return ModifiedStatus.Change;
				}
				
				// Else, no special condition
				if (Check)
				{
					this.san += '+';
					this.status = BoardStatus.Check;
				}
				else
				{
					this.status = BoardStatus.Normal;
				}
				// SetBoard records the new position, which sets moveFrequency for the repetition
				// test below.
				SetBoard();
				// Status can be overwritten by draw by repetition if any
				if (moveFrequency > 2)
				{
					this.status = BoardStatus.DrawRepetition;
				}
				// Play if we are after a move of a PC player and the game is not over, else BoardStatus keeps its expected value
				if (Status == BoardStatus.Normal || Status == BoardStatus.Check)
				{
					if (this.whiteTurn)
					{
						this.PlayWhite();
					}
					else
					{
						this.PlayBlack();
					}
				}
				return ModifiedStatus.Change;
			}
			return ModifiedStatus.NoChange;
		}
		
		private void SetBoard()
		{
			// Read before the flip, so Moves grows only after Black has moved.
			if (!this.WhiteTurn)
			{
				this.Moves++;
			}
			this.whiteTurn = !this.WhiteTurn;
			// Runs after the flip so the recorded FEN names the side now to move.
			GenerateFEN();
			SANHistory.Add(this.san);
		}
		
		private bool DrawByInsufficientMaterial()
		{
			bool whiteBishopDark = false, whiteBishopLight = false, whiteKnight = false, whiteKing = false, 
				 blackBishopDark = false, blackBishopLight = false, blackKnight = false, blackKing = false;
			// Any pawn, rook or queen, or a second knight or bishop of one side, returns false at
			// once, leaving only lone minor pieces for the patterns below.
			for (int i = 0; i < 64; ++i)
			{
				if (this.squares[i] != null)
				{
					switch (this.squares[i].TypeChar)
					{
						case 'K':
							whiteKing = true;
							break;
						case 'N':
							if (whiteKnight)
							{
								return false;
							}
							else
							{
								whiteKnight = true;
								break;
							}
						case 'B':
							if (whiteBishopDark || whiteBishopLight)
							{
								return false;
							}
							else
							{
								// Parity of file plus rank decides the flag; for a lone bishop
								// exactly one of the two is set.
								whiteBishopDark = ((i % 2) + (i / 8) % 2) % 2 == 0; // Determine bishop color
								whiteBishopLight = !whiteBishopDark;
								break;
							}
						case 'k':
							blackKing = true;
							break;
						case 'n':
							if (blackKnight)
							{
								return false;
							}
							else
							{
								blackKnight = true;
								break;
							}
						case 'b':
							if (blackBishopDark || blackBishopLight)
							{
								return false;
							}
							else
							{
								blackBishopDark = ((i % 2) + (i / 8) % 2) % 2 == 0; // Determine bishop color
								blackBishopLight = !blackBishopDark;
								break;
							}
						default:
						{
							return false;
						}
					}
				}
			}
			
			// King vs. King
			if (whiteKing && blackKing)
			{
				if (!whiteBishopDark && !whiteBishopLight && !whiteKnight && !blackBishopDark && !blackBishopLight && !blackKnight)
				{
					return true;
				}
			}
			
			// King and Bishop vs. King
			if ((whiteKing && blackKing && blackBishopDark && !blackBishopLight && !whiteBishopDark && !whiteBishopLight && !whiteKnight 
			    && !blackKnight) || (blackKing && whiteKing && whiteBishopDark && !whiteBishopLight && !blackBishopDark && !blackBishopLight 
			    && !blackKnight && !whiteKnight) || (whiteKing && blackKing && blackBishopLight && !blackBishopDark && !whiteBishopDark && !whiteBishopLight && !whiteKnight 
			    && !blackKnight) || (blackKing && whiteKing && whiteBishopLight && !whiteBishopDark && !blackBishopDark && !blackBishopLight && !blackKnight && !whiteKnight))
			{
				return true;
			}
			
			// King and Knight vs. King
			if ((whiteKing && blackKing && blackKnight && !whiteKnight && !whiteBishopDark && !whiteBishopLight && !blackBishopDark && !blackBishopLight) || (blackKing && whiteKing && whiteKnight && !blackKnight && !blackBishopDark && !blackBishopLight && !whiteBishopDark && !whiteBishopLight))
			{
				return true;
			}
			
			// King and Bishop vs. King and Bishop, same colour
			if (whiteKing && blackKing && (whiteBishopDark || whiteBishopLight) && (blackBishopDark || blackBishopLight) && !whiteKnight && !blackKnight)
			{
				if (((whiteBishopDark && !whiteBishopLight) || (!whiteBishopDark && whiteBishopLight)) && ((blackBishopDark && !blackBishopLight) || (!blackBishopDark && blackBishopLight)))
				{
					if (whiteBishopDark == blackBishopDark)
					{
						return true;
					}
				}
			}
			
			return false;
		}
	}
}
