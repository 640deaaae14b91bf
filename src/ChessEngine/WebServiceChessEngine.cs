/*
 * Turns a FEN placement field into a 64-character string with spaces for empty squares, plus a
 * white-to-move flag, asks the web service for a move and trims the reply to four or five
 * characters.
 */
using ChessEngine;
using Chess.ChessWebService;
using System.Text;

namespace ChessEngine
{
	public class WebServiceChessEngine : ChessEngine
	{
		public struct board
		{
			public string pieces;
			public bool side;
		}
		private IBorlandChessservice service = new IBorlandChessservice();
		private const string empty = "                                                                ";

		public string GetNextMove(string FEN, int depth)
		{
			board b = FromFEN(FEN);
			string move = service.XML_GetNextMove(b.pieces, b.side, depth);
			// A fifth character is kept only when it is not a space.
			if (move[4] != ' ')
			{ return move.Substring(0, 5); }
			return move.Substring(0, 4);
		}

		private board FromFEN(string fen)
		{
			board b = new board();
			StringBuilder p = new StringBuilder(empty);
			int i = 0, j = 0;
			while (fen[i] != ' ')
			{
				// Piece letters fill one square each, a digit 1 to 8 skips that many, and slashes
				// are skipped; "r3k" puts r at 0 and k at 4.
				if (fen[i] != '/' && (fen[i] < '0' || fen[i] > '9'))
				{
					p[j] = fen[i];
					j++;
				}
				else if ('1' <= fen[i] && fen[i] <= '8')
				{ j += fen[i] - '0'; }
				i++;
			}
			b.pieces = p.ToString();
			i++;
			b.side = (fen[i] == 'w');
			return b;
		}
	}
}
