/*
 * Holds the player's preferences and keeps them in a binary file at the path given to the
 * constructor. Load and Save read and write the fields in one fixed order, so a change to either
 * must be mirrored in the other or every later field is misread. The password passes through
 * Protect before it is written and through Unprotect after it is read. A missing or unreadable
 * file leaves Load setting fixed defaults, so the properties hold usable values after any call to
 * Load.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Chess
{
	public class Settings
	{
		private string settingsPath;

		private bool twoPlayer;
		private bool humanIsWhite;
		private bool localAI;
		private bool useCursor;
		private bool origImg;
		private bool rotatedBoard;
		private int difficultyLevel;
		private string username;
		private string screenname;
		private string password;
		
		public Settings(string settingsPath)
		{
			this.settingsPath = settingsPath;
		}

		public bool TwoPlayer
		{
			get
			{ return twoPlayer; }
			set
			{ twoPlayer = value; }
		}

		public bool HumanIsWhite
		{
			get
			{ return humanIsWhite; }
			set
			{ humanIsWhite = value; }
		}

		public bool LocalAI
		{
			get
			{ return localAI; }
			set
			{ localAI = value; }
		}

		public bool UseCursor
		{
			get
			{ return useCursor; }
			set
			{ useCursor = value; }
		}

		public int DifficultyLevel
		{
			get
			{ return difficultyLevel; }
			set
			{ difficultyLevel = value; }
		}

		public string Username
		{
			get { return username; }
			set { username = value; }
		}

		public string Screenname
		{
			get { return screenname; }
			set { screenname = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public bool OrigImg
		{
			get { return origImg; }
			set { origImg = value; }
		}

		public bool RotatedBoard
		{
			get { return rotatedBoard; }
			set { rotatedBoard = value; }
		}

		/// <summary>
		/// A partial read may already have set some properties before throwing; the catch falls
		/// through to the defaults below, which overwrite every property.
		/// </summary>
		public void Load()
		{
			if (File.Exists(settingsPath))
			{
				BinaryReader r = null;
				try
				{
					r = new BinaryReader(
						new FileStream(settingsPath, FileMode.Open));

					TwoPlayer = r.ReadBoolean();
					HumanIsWhite = r.ReadBoolean();
					LocalAI = r.ReadBoolean();
					// Read as a 4-byte integer between booleans; Save writes it at the same point
					// in the order.
					DifficultyLevel = r.ReadInt32();
					UseCursor = r.ReadBoolean();
					Username = r.ReadString();
					Screenname = r.ReadString();
					// Unprotect hands back the raw text when it does not decrypt.
					Password = Unprotect(r.ReadString());
					OrigImg = r.ReadBoolean();
					RotatedBoard = r.ReadBoolean();

					r.Close();
					return;
				}
				catch (Exception)
				{
					if (r != null)
						r.Close();
				}
			}

			TwoPlayer = false;
			HumanIsWhite = true;
			LocalAI = true;
			// The default of 3 sits inside the 1 to 6 range that SettingsForm's track bar accepts.
			DifficultyLevel = 3;
			UseCursor = false;
			Username = Screenname = Password = "";
			OrigImg = true;
			RotatedBoard = false;
		}

		/// <summary>
		/// Any exception is swallowed, so a failed save gives the caller no sign.
		/// </summary>
		public void Save()
		{
			try
			{
				BinaryWriter w = new BinaryWriter(
					new FileStream(settingsPath, FileMode.OpenOrCreate));

				w.Write(TwoPlayer);
				w.Write(HumanIsWhite);
				w.Write(LocalAI);
				w.Write(DifficultyLevel);
				w.Write(UseCursor);
				w.Write(Username);
				w.Write(Screenname);
				w.Write(Protect(Password));
				w.Write(OrigImg);
				w.Write(RotatedBoard);

				w.Flush();
				w.Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The password is stored encrypted for the current user, so only that user can read it
		/// back from the file.
		/// </summary>
		private static string Protect(string password)
		{
			// Base64 turns the encrypted bytes into text, so the result can be written through
			// BinaryWriter's string overload.
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
		}

		/// <summary>
		/// A stored value that does not decrypt was written in plain text by an older version and
		/// is taken as it is.
		/// </summary>
		private static string Unprotect(string stored)
		{
			try
			{
				// Text that is not Base64, or that does not decrypt for this user, throws here and
				// lands in the catch.
				return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
			}
			catch (Exception)
			{
				return stored;
			}
		}
	}
}
