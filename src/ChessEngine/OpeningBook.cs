using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace ChessEngine
{
	/// <summary>
	/// Book records in the embedded resource are an Int32 position hash followed by move byte
	/// pairs, ending with 0xFF.
	/// </summary>
	public class OpeningBook
	{
		public const int MaxDepth = 5;
		
		Hashtable	book;
		Random		random;
		
		public OpeningBook()
		{
			book = new Hashtable(1714);
			random = new Random((int)(DateTime.Now.Ticks));
			
			// initialize the book
			BinaryReader reader = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Chess.book.bin"));
			int val;
			byte move;
			ArrayList list = new ArrayList(50);
			try
			{
				while (true)
				{
					val = reader.ReadInt32();
					list.Clear();
					while ((move = reader.ReadByte()) != 0xFF)
					{
						list.Add(move);
					}
					// ToArray with the byte type yields byte[], which is what GetMove casts to.
					book.Add(val, list.ToArray(typeof(byte)));
				}
			}
			catch (EndOfStreamException)
			{
				// OK
			}
			reader.Close();
		}

		// it gives a random move from the book. It returns -1 if there is no move for this position
		public int GetMove(string fen)
		{
			// truncate the rest of the fen
			int cur = fen.Length;
			do
			{
			} while (fen[--cur] != ' ');
			do
			{
			} while (fen[--cur] != ' ');

			// get the moves
			int hash = FENHash(fen.Substring(0, cur));
			byte[] moves = (byte[])book[hash];

			// no book move
			if (moves == null)
			{
				return -1;
			}
			else if (moves.Length == 2)
			{
				// Each move is its two bytes combined as first*64 + second: 12 and 28 give 796.
				return (moves[0] << 6) + moves[1];
			}

			// return random move
			int random = this.random.Next(moves.Length >> 1);
			return (moves[random << 1] << 6) + moves[(random << 1) + 1];
		}
		
		private int FENHash(string fen)
		{
			int hash = 0;
			for (int i = 0; i < fen.Length; i++)
			{
				// Overflow wraps silently. The value must match the hashes stored in the resource.
				hash = 31 * hash + fen[i];
			}
			return hash;
		}
	}
}
