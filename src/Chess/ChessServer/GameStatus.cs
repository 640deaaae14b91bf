/*
 * Names the game states, each outcome tagged White or Black, with XML type mapping for
 * serialization.
 */
namespace Chess.ChessServer {
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rensavia.com/chess")]
	public enum GameStatus {
		Normal,
		WhiteDraw,
		BlackDraw,
		WhiteResigned,
		BlackResigned,
		WhiteCheckmate,
		BlackCheckmate,
	}
}
