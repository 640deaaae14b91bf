// Stand-in for the two outside SOAP services that the program calls, on this machine:
// - the web-service engine (IBorlandChessservice, RPC/encoded XML_GetNextMove), whose move
//   comes from Debian's stockfish;
// - the multiplayer game server (ChessServer.Server, document/literal), which keeps its
//   players and games in memory.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace ChessStubs
{
	public class StubServer
	{
		const string GameNs = "http://www.rensavia.com/chess";
		const string EngineNs = "urn:BorlandChess-IBorlandChess";
		public const string Prefix = "http://127.0.0.1:8731/";

		class Player { public string Email, ScreenName; }
		class Game
		{
			public string White, ScreenWhite, Black, ScreenBlack, FEN, LastMove, Status = "Normal";
			public ArrayList Viewers = new ArrayList(); // emails that still see the game
		}

		HttpListener listener = new HttpListener();
		Hashtable players = new Hashtable(); // token -> Player
		ArrayList games = new ArrayList();
		Random random = new Random();

		public static void Main(string[] args)
		{
			new StubServer().Start(args.Length > 0 ? args[0] : Prefix);
			Console.WriteLine("Listening on " + (args.Length > 0 ? args[0] : Prefix));
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start(string prefix)
		{
			listener.Prefixes.Add(prefix);
			listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
			}
		}

		void Handle(HttpListenerContext context)
		{
			string body;
			int code = 200;
			try
			{
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				XmlElement call = (XmlElement) request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
				if (call.LocalName == "XML_GetNextMove")
					body = "<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><NS1:XML_GetNextMoveResponse xmlns:NS1=\"" + EngineNs
						+ "\"><return xsi:type=\"xsd:string\">" + GetNextMove(Arg(call, "Position"), Arg(call, "WhiteMovesNext") == "true", int.Parse(Arg(call, "SearchDepth")))
						+ "</return></NS1:XML_GetNextMoveResponse></soap:Body>";
				else
				{
					string result;
					lock (this) result = Call(call);
					body = "<soap:Body><" + call.LocalName + "Response xmlns=\"" + GameNs + "\">" + result + "</" + call.LocalName + "Response></soap:Body>";
				}
			}
			catch (Exception e)
			{
				code = 500;
				body = "<soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault></soap:Body>";
			}
			byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\""
				+ " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + body + "</soap:Envelope>");
			context.Response.StatusCode = code;
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static string Arg(XmlElement call, string name)
		{
			foreach (XmlNode node in call.ChildNodes)
				if (node.LocalName == name)
					return node.InnerText;
			return null;
		}

		// The game server's operations; the result element, if any, for the response.
		string Call(XmlElement call)
		{
			string op = call.LocalName;
			if (op == "Login")
			{
				Player player = new Player();
				player.Email = Arg(call, "email");
				player.ScreenName = Arg(call, "screenname");
				if (player.Email == null || player.Email.Trim() == "")
					throw new Exception("No e-mail address given");
				int token;
				do token = random.Next(1, int.MaxValue); while (players.ContainsKey(token));
				players[token] = player;
				return "<LoginResult>" + token + "</LoginResult>";
			}
			Player caller = (Player) players[int.Parse(Arg(call, "token"))];
			if (caller == null)
				throw new Exception("Not logged in");
			Game game = FindGame(caller.Email);
			switch (op)
			{
				case "NewGame":
					Player white = FindPlayer(Arg(call, "white")), black = FindPlayer(Arg(call, "black"));
					if (white == null || black == null)
						throw new Exception("Player '" + (white == null ? Arg(call, "white") : Arg(call, "black")) + "' is not logged in");
					if (white.Email != caller.Email && black.Email != caller.Email)
						throw new Exception("You must play in the game");
					if (white.Email == black.Email)
						throw new Exception("You cannot play against yourself");
					if (FindGame(white.Email) != null || FindGame(black.Email) != null)
						throw new Exception("A player is already in a game");
					game = new Game();
					game.White = white.Email;
					game.ScreenWhite = white.ScreenName;
					game.Black = black.Email;
					game.ScreenBlack = black.ScreenName;
					game.FEN = Arg(call, "fen");
					game.Viewers.Add(white.Email);
					game.Viewers.Add(black.Email);
					games.Add(game);
					return "<NewGameResult>" + Full(game) + "</NewGameResult>";
				case "GetGameFirstTime":
					return game == null ? "" : "<GetGameFirstTimeResult>" + Full(game) + "</GetGameFirstTimeResult>";
				case "GetStatus":
					if (game == null)
						throw new Exception("No game");
					return "<GetStatusResult>" + Simple(game) + "</GetStatusResult>";
				case "ModifyStatus":
					if (game == null)
						throw new Exception("No game");
					game.FEN = Arg(call, "fen");
					game.LastMove = Arg(call, "move");
					game.Status = Arg(call, "status");
					return "";
				case "Logout":
					players.Remove(int.Parse(Arg(call, "token")));
					// A finished game is no longer shown to a player who has left it.
					if (game != null && game.Status != "Normal")
					{
						game.Viewers.Remove(caller.Email);
						if (game.Viewers.Count == 0)
							games.Remove(game);
					}
					return "";
			}
			throw new Exception("Unknown operation " + op);
		}

		Player FindPlayer(string email)
		{
			foreach (Player player in players.Values)
				if (player.Email == (email == null ? null : email.Trim()))
					return player;
			return null;
		}

		Game FindGame(string email)
		{
			foreach (Game game in games)
				if (game.Viewers.Contains(email))
					return game;
			return null;
		}

		static string Element(string name, string value)
		{
			return value == null ? "" : "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
		}

		static string Simple(Game game)
		{
			return Element("LastMove", game.LastMove) + Element("Status", game.Status);
		}

		static string Full(Game game)
		{
			return Simple(game) + Element("White", game.White) + Element("ScreenWhite", game.ScreenWhite) + Element("Black", game.Black)
				+ Element("ScreenBlack", game.ScreenBlack) + Element("FEN", game.FEN);
		}

		// The 64 characters run from a8 to h1, a space for an empty square. Castling and en passant
		// are not sent, so none are given to the engine. The answer is from, to and the promotion
		// letter or a space.
		static string GetNextMove(string position, bool whiteMovesNext, int depth)
		{
			StringBuilder fen = new StringBuilder();
			for (int rank = 0; rank < 8; ++rank)
			{
				int empty = 0;
				for (int file = 0; file < 8; ++file)
				{
					char c = position[rank * 8 + file];
					if (c == ' ')
						++empty;
					else
					{
						if (empty > 0)
							fen.Append(empty);
						empty = 0;
						fen.Append(c);
					}
				}
				if (empty > 0)
					fen.Append(empty);
				if (rank < 7)
					fen.Append('/');
			}
			fen.Append(whiteMovesNext ? " w - - 0 1" : " b - - 0 1");
			ProcessStartInfo info = new ProcessStartInfo("/usr/games/stockfish");
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			Process stockfish = Process.Start(info);
			stockfish.StandardInput.WriteLine("position fen " + fen);
			stockfish.StandardInput.WriteLine("go depth " + depth);
			string line;
			while ((line = stockfish.StandardOutput.ReadLine()) != null && !line.StartsWith("bestmove "))
			{
			}
			stockfish.StandardInput.WriteLine("quit");
			stockfish.WaitForExit();
			if (line == null || line.Length < 13 || line.StartsWith("bestmove (none)"))
				throw new Exception("No move");
			string move = line.Split(' ')[1];
			return move.Length > 4 ? move : move + " ";
		}
	}
}
