/*
 * Client-side SOAP proxy for the chess game server, built on SoapHttpClientProtocol, together with
 * the XML-serialisable status types it exchanges. Each remote operation comes in three forms: a
 * blocking call, and a Begin/End pair for asynchronous use, where End must receive the
 * IAsyncResult returned by its own Begin. Login returns an int, and every other operation takes an
 * int token argument. Game state travels as SimpleStatusGame (last move and status) or as the
 * derived FullStatusGame, which adds player fields and a FEN string.
 */
namespace Chess.ChessServer {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// The debugger steps over this class's members, and DesignerCategory("code") keeps the
    /// designer from opening it as a component. The binding attribute names the SOAP binding and
    /// the XML namespace that the methods below use.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServerSoap", Namespace="http://www.rensavia.com/chess")]
    public class Server : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public Server() {
            // The endpoint comes from the config file's appSettings, with this URL as the fallback.
            // Assign Url on the instance afterwards to reach a different server.
            string urlSetting = System.Configuration.ConfigurationManager.AppSettings["Chess.ChessServer.Server"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "http://seltetra.europe.webmatrixhosting.net/ChessServer/Server.asmx";
            }
        }

        /// <summary>
        /// Document/literal, wrapped: the three arguments become child elements of one request
        /// element named after the operation, and the single return value comes back as results[0].
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.rensavia.com/chess/Login", RequestNamespace="http://www.rensavia.com/chess", ResponseNamespace="http://www.rensavia.com/chess", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int Login(string email, string screenname, string password) {
            object[] results = this.Invoke("Login", new object[] {
                        email,
                        screenname,
                        password});
            // Invoke returns an object array whose index 0 holds the return value, cast here to
            // the declared type.
            return ((int)(results[0]));
        }

        /// <summary>
        /// Starts the same Login request without blocking. The callback runs when the request
        /// completes, and asyncState is handed back through the IAsyncResult.
        /// </summary>
        public System.IAsyncResult BeginLogin(string email, string screenname, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Login", new object[] {
                        email,
                        screenname,
                        password}, callback, asyncState);
        }

        /// <summary>
        /// Blocks until the request started by BeginLogin finishes, then unpacks its result the
        /// same way as Login and surfaces any exception raised by the call.
        /// </summary>
        public int EndLogin(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.rensavia.com/chess/GetGameFirstTime", RequestNamespace="http://www.rensavia.com/chess", ResponseNamespace="http://www.rensavia.com/chess", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public FullStatusGame GetGameFirstTime(int token) {
            // The reply is deserialised as FullStatusGame; the XmlInclude on SimpleStatusGame
            // registers this derived type with the serializer.
            object[] results = this.Invoke("GetGameFirstTime", new object[] {
                        token});
            return ((FullStatusGame)(results[0]));
        }
        
        public System.IAsyncResult BeginGetGameFirstTime(int token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetGameFirstTime", new object[] {
                        token}, callback, asyncState);
        }
        
        public FullStatusGame EndGetGameFirstTime(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((FullStatusGame)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.rensavia.com/chess/GetStatus", RequestNamespace="http://www.rensavia.com/chess", ResponseNamespace="http://www.rensavia.com/chess", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SimpleStatusGame GetStatus(int token) {
            object[] results = this.Invoke("GetStatus", new object[] {
                        token});
            return ((SimpleStatusGame)(results[0]));
        }
        
        public System.IAsyncResult BeginGetStatus(int token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetStatus", new object[] {
                        token}, callback, asyncState);
        }
        
        public SimpleStatusGame EndGetStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SimpleStatusGame)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.rensavia.com/chess/NewGame", RequestNamespace="http://www.rensavia.com/chess", ResponseNamespace="http://www.rensavia.com/chess", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public FullStatusGame NewGame(string white, string black, string fen, int token) {
            // Sends the two player strings, a FEN string and the token in that order; the order
            // must match the array Invoke receives.
            object[] results = this.Invoke("NewGame", new object[] {
                        white,
                        black,
                        fen,
                        token});
            return ((FullStatusGame)(results[0]));
        }
        
        public System.IAsyncResult BeginNewGame(string white, string black, string fen, int token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("NewGame", new object[] {
                        white,
                        black,
                        fen,
                        token}, callback, asyncState);
        }
        
        public FullStatusGame EndNewGame(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((FullStatusGame)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.rensavia.com/chess/ModifyStatus", RequestNamespace="http://www.rensavia.com/chess", ResponseNamespace="http://www.rensavia.com/chess", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ModifyStatus(string fen, string move, GameStatus status, int token) {
            // The operation returns nothing, so Invoke's result is discarded; failures still
            // surface as exceptions.
            this.Invoke("ModifyStatus", new object[] {
                        fen,
                        move,
                        status,
                        token});
        }
        
        public System.IAsyncResult BeginModifyStatus(string fen, string move, GameStatus status, int token, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of ModifyStatus; EndModifyStatus only waits for completion and
            // rethrows errors.
            return this.BeginInvoke("ModifyStatus", new object[] {
                        fen,
                        move,
                        status,
                        token}, callback, asyncState);
        }
        
        public void EndModifyStatus(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.rensavia.com/chess/Logout", RequestNamespace="http://www.rensavia.com/chess", ResponseNamespace="http://www.rensavia.com/chess", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Logout(int token) {
            // Sends only the token and expects no return value.
            this.Invoke("Logout", new object[] {
                        token});
        }
        
        public System.IAsyncResult BeginLogout(int token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Logout", new object[] {
                        token}, callback, asyncState);
        }
        
        public void EndLogout(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }

    /// <summary>
    /// XmlInclude lets the serializer read or write a FullStatusGame wherever SimpleStatusGame is
    /// declared.
    /// </summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FullStatusGame))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rensavia.com/chess")]
    public class SimpleStatusGame {
        
        /// <summary>
        /// Public fields are serialised as elements named after the field.
        /// </summary>
        public string LastMove;
        
        public GameStatus Status;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rensavia.com/chess")]
    public class FullStatusGame : SimpleStatusGame {

        /// <summary>
        /// FullStatusGame adds four player strings and a FEN string to the inherited LastMove and
        /// Status.
        /// </summary>
        public string White;

        public string ScreenWhite;

        public string Black;

        public string ScreenBlack;

        public string FEN;
    }
}
