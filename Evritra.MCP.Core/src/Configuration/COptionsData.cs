/*
 * Holds the user's message-centre preferences: the message types to show, when a message was last
 * shown, the do-not-show-again choice, and two lists of program paths. These are persisted as a
 * small XML document. Create builds an instance from the field defaults and overwrites whatever
 * the file supplies. Save rebuilds the whole document from the fields, so nothing from the old
 * file is kept. Both path lists go through IndexOf, which compares without regard to case, so Add
 * and Remove treat "C:\A.exe" and "c:\a.EXE" as the same entry.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.Message;

namespace Evritra.MCP.Core.Configuration
{
	/// <summary>
	/// The user's settings, kept in the per-user file
	/// %APPDATA%\Evritra\MessageCenterPlus\Options.xml (~/.config/Evritra/MessageCenterPlus/Options.xml
	/// under Mono).
	/// </summary>
	public class COptionsData
	{
		/// <summary>
		/// Computed once when the class loads; the nested two-argument Path.Combine calls join four
		/// parts.
		/// </summary>
		private static readonly string m_OptionsFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evritra"), Path.Combine("MessageCenterPlus", "Options.xml"));

		private MessageTypes m_SelectedMessageTypes = MessageTypes.AllMessages;
		/// <summary>
		/// Null means no message was recorded as shown, and Save then writes no MessageLastShown
		/// element.
		/// </summary>
		private DateTime? m_MessageLastShown = null;
		private bool m_UserCheckedDoNotShowAgain = false;
		/// <summary>
		/// Entries are kept exactly as added; only LoadRestrictedAppList normalises them.
		/// </summary>
		private ArrayList m_RestrictedAppList = new ArrayList();
		private ArrayList m_SuggestedAppList = new ArrayList();

		/// <summary>
		/// Private, so instances come only from Create, which applies the file over these defaults.
		/// </summary>
		private COptionsData()
		{
		}

		/// <summary>
		/// Reads the settings file; without one the defaults apply. An unreadable file throws.
		/// </summary>
		public static COptionsData Create()
		{
			COptionsData data = new COptionsData();

			if (File.Exists(m_OptionsFile))
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, no external resources such as DTDs are fetched while loading.
				doc.XmlResolver = null;
				doc.Load(m_OptionsFile);

				XmlElement root = doc.DocumentElement;
				// SelectedMessageTypes and UserCheckedDoNotShowAgain must be present: indexing a
				// missing element gives null, and reading its InnerText then throws.
				data.m_SelectedMessageTypes = (MessageTypes)Convert.ToInt32(root["SelectedMessageTypes"].InnerText, CultureInfo.InvariantCulture);
				if (root["MessageLastShown"] != null)
				{
					// RoundtripKind pairs with the "o" format Save writes, so a UTC or local value
					// reads back with the same Kind.
					data.m_MessageLastShown = DateTime.Parse(root["MessageLastShown"].InnerText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				}
				data.m_UserCheckedDoNotShowAgain = Convert.ToBoolean(root["UserCheckedDoNotShowAgain"].InnerText, CultureInfo.InvariantCulture);
				// A missing list element leaves that list empty, because ReadList ignores null.
				ReadList(root["RestrictedApps"], data.m_RestrictedAppList);
				ReadList(root["SuggestedApps"], data.m_SuggestedAppList);
			}

			return data;
		}

		/// <summary>
		/// Writes the settings file; a write failure throws.
		/// </summary>
		public bool Save()
		{
			// A fresh document each time, so the saved file holds only what the fields hold now.
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Options");
			doc.AppendChild(root);

			AddElement(root, "SelectedMessageTypes", ((int)m_SelectedMessageTypes).ToString(CultureInfo.InvariantCulture));
			if (m_MessageLastShown.HasValue)
			{
				AddElement(root, "MessageLastShown", m_MessageLastShown.Value.ToString("o", CultureInfo.InvariantCulture));
			}
			AddElement(root, "UserCheckedDoNotShowAgain", m_UserCheckedDoNotShowAgain.ToString(CultureInfo.InvariantCulture));
			// Null text gives an empty element, which WriteList then fills with one App child per
			// entry.
			WriteList(AddElement(root, "RestrictedApps", null), m_RestrictedAppList);
			WriteList(AddElement(root, "SuggestedApps", null), m_SuggestedAppList);

			// Creates the folder on first save, since doc.Save does not; on later saves this does
			// nothing.
			Directory.CreateDirectory(Path.GetDirectoryName(m_OptionsFile));
			doc.Save(m_OptionsFile);
			// Never false: a failure throws before this line.
			return true;
		}

		public MessageTypes SelectedMessageTypes
		{
			get { return m_SelectedMessageTypes; }
			set { m_SelectedMessageTypes = value; }
		}

		public DateTime? MessageLastShown
		{
			get { return m_MessageLastShown; }
			set { m_MessageLastShown = value; }
		}

		public bool UserCheckedDoNotShowAgain
		{
			get { return m_UserCheckedDoNotShowAgain; }
			set { m_UserCheckedDoNotShowAgain = value; }
		}

		/// <summary>
		/// Fills list with the "do not interrupt" programs as upper-cased full paths, the form
		/// PrivacyCheck.exe matches running programs in.
		/// </summary>
		public bool LoadRestrictedAppList(ArrayList list)
		{
			bool bRet = false;

			try
			{
				foreach (string appPath in m_RestrictedAppList)
				{
					// GetFullPath resolves a relative entry against the current directory. A path
					// it rejects throws; entries added to list before that point stay there, and
					// the method returns false.
					list.Add(Path.GetFullPath(appPath).ToUpperInvariant());
				}
				bRet = true;
			}
			catch (Exception e)
			{
				CLog.writeException("Exception loading the restricted program list", "COptionsData.LoadRestrictedAppList", e);
			}

			return bRet;
		}

		/// <summary>
		/// Fills the two lists with the programs as they were added.
		/// </summary>
		public bool LoadAppLists(ArrayList restrictedList, ArrayList suggestedList)
		{
			bool bRet = false;

			try
			{
				// Appends without clearing, so callers should pass empty lists to avoid mixing.
				restrictedList.AddRange(m_RestrictedAppList);
				suggestedList.AddRange(m_SuggestedAppList);
				bRet = true;
			}
			catch (Exception e)
			{
				CLog.writeException("Exception loading the program lists", "COptionsData.LoadAppLists", e);
			}

			return bRet;
		}

		public bool AddToRestrictedAppList(string appPath)
		{
			return AddToList(m_RestrictedAppList, appPath);
		}

		public bool RemoveFromRestrictedAppList(string appPath)
		{
			return RemoveFromList(m_RestrictedAppList, appPath);
		}

		public bool AddToSuggestedAppList(string appPath)
		{
			return AddToList(m_SuggestedAppList, appPath);
		}

		public bool RemoveFromSuggestedAppList(string appPath)
		{
			return RemoveFromList(m_SuggestedAppList, appPath);
		}

		public bool ExistsInSuggestedAppList(string appPath)
		{
			return IndexOf(m_SuggestedAppList, appPath) >= 0;
		}

		/// <summary>
		/// Paths compare without regard to case; a path already listed is not added twice.
		/// </summary>
		private static int IndexOf(ArrayList list, string appPath)
		{
			for (int i = 0; i < list.Count; i++)
			{
				// Ordinal ignore-case comparison, independent of the current culture.
				if (0 == string.Compare((string)list[i], appPath, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		private static bool AddToList(ArrayList list, string appPath)
		{
			// Null is never stored; a duplicate gives false and leaves the list unchanged.
			if (appPath == null || IndexOf(list, appPath) >= 0)
			{
				return false;
			}
			list.Add(appPath);
			return true;
		}

		private static bool RemoveFromList(ArrayList list, string appPath)
		{
			int index = IndexOf(list, appPath);
			if (index < 0)
			{
				return false;
			}
			// Removes only the first match. ReadList does not check for duplicates, so a
			// hand-edited file can leave a second copy behind.
			list.RemoveAt(index);
			return true;
		}

		private static void ReadList(XmlElement listElement, ArrayList list)
		{
			if (listElement != null)
			{
				// Takes the text of every child node whatever its name, so any child element
				// becomes an entry.
				foreach (XmlNode app in listElement.ChildNodes)
				{
					list.Add(app.InnerText);
				}
			}
		}

		private static void WriteList(XmlElement listElement, ArrayList list)
		{
			foreach (string appPath in list)
			{
				AddElement(listElement, "App", appPath);
			}
		}

		private static XmlElement AddElement(XmlElement parent, string name, string text)
		{
			// Elements must be created by the document they join, hence OwnerDocument.
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			if (text != null)
			{
				element.InnerText = text;
			}
			parent.AppendChild(element);
			return element;
		}
	}
}
