/*
 * Wraps a MessengerAPI client to track the signed-in user's identity and which contacts are
 * online. A contact status change rebuilds the buddy list from the client's contacts and then
 * notifies listeners through UpdateBuddyList. On sign-in, the client's sign-in and friendly names
 * are copied into the local fields.
 */
using MessengerAPI;
using System.Windows.Forms;


namespace MultiplayerChess
{
    public delegate void UpdateDelegate();

    /// <summary>
    /// Holds a contact's sign-in name and friendly name, set only by the constructor.
    /// </summary>
    public class Buddy
    {
        private string email;
        private string screenname;

        public string Email
        {
            get { return email; }
        }

        public string Screenname
        {
            get { return screenname; }
        }

        public Buddy(string email, string screenname)
        {
            this.email = email;
            this.screenname = screenname;
        }
    }

    public class DesktopMessenger : Messenger
    {
        private string email;
        private string screenname;

        private MessengerClass msg;

        public override string Email
        {
            get { return email; }
            set { email = value; }
        }

        public override string ScreenName
        {
            get { return screenname; }
            set { screenname = value; }
        }        

        private void msg_OnContactStatusChange(object pMContact, MISTATUS mStatus)
        {
            // The list is rebuilt before listeners are invoked, so handlers see the refreshed
            // contacts.
            SetBuddyList();
            if (UpdateBuddyList != null)
            {
                UpdateBuddyList.Invoke();
            }
        }

        private void SetBuddyList()
        {
            // Clearing first drops contacts who have gone offline, so each call rebuilds the list
            // from scratch.
            BuddyList.Clear();
            foreach (IMessengerContact contact in (IMessengerContacts)msg.MyContacts)
            {
                if (contact.Status != MISTATUS.MISTATUS_OFFLINE)
                    BuddyList.Add(new Buddy(contact.SigninName,contact.FriendlyName));        
            }
        } 
                
        private void msg_OnSignin(int hr)
        {
            // The hr argument is not checked, and both fields are overwritten on every sign-in.
            email = msg.MySigninName;
            screenname = msg.MyFriendlyName;
        }
    }
}
