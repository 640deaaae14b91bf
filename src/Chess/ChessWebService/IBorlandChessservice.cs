/*
 * SOAP client proxy for a remote move-suggestion service with a single operation, XML_GetNextMove,
 * callable blocking or through a Begin/End pair. It sends a position string, the side to move and
 * a search depth, and receives a string.
 */
namespace Chess.ChessWebService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IBorlandChessbinding", Namespace="http://tempuri.org/")]
    public class IBorlandChessservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public IBorlandChessservice() {
            // The config file's appSettings may point the proxy elsewhere; this URL is the fallback.
            string urlSetting = System.Configuration.ConfigurationManager.AppSettings["Chess.ChessWebService.IBorlandChessservice"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "http://www.lorlenex.com/WebServices/ChessCGIServer.exe/soap/IBorlandChess";
            }
        }
        
        /// <summary>
        /// RPC style, unlike the document/literal game server proxy. The return value is read from
        /// the element named "return".
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:BorlandChess-IBorlandChess#XML_GetNextMove", RequestNamespace="urn:BorlandChess-IBorlandChess", ResponseNamespace="urn:BorlandChess-IBorlandChess")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string XML_GetNextMove(string Position, bool WhiteMovesNext, int SearchDepth) {
            object[] results = this.Invoke("XML_GetNextMove", new object[] {
                        Position,
                        WhiteMovesNext,
                        SearchDepth});
            // The reply holds one value at index 0, the string result passed back unchanged.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginXML_GetNextMove(string Position, bool WhiteMovesNext, int SearchDepth, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("XML_GetNextMove", new object[] {
                        Position,
                        WhiteMovesNext,
                        SearchDepth}, callback, asyncState);
        }
        
        public string EndXML_GetNextMove(System.IAsyncResult asyncResult) {
            // Pairs with BeginXML_GetNextMove and waits until that call's reply has arrived.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
