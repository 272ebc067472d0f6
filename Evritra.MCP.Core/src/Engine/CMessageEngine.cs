using System;
using System.Collections;
using System.Globalization;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.MessageFilter;
using Evritra.MCP.Core.MessageRepository;

namespace Evritra.MCP.Core.Engine
{
	/// <summary>
	/// Syncs the local repository with the server repository and hands out the messages to show.
	/// </summary>
	public class CMessageEngine
	{
		/// <summary>
		/// Brings the local repository up to date with the server's TOC. Failures are logged and
		/// returned as false.
		/// </summary>
		public bool Sync()
		{
			bool bRet = false;
			CMessageRepositoryServer server = null;

			try
			{
				server = new CMessageRepositoryServer();

				string url = CMessageCenterConfiguration.Data.ServerRepositoryAddress;
				string osVersion = Environment.OSVersion.Version.ToString();
				string culture = CultureInfo.CurrentCulture.Name;

				// A local repository that failed its check on load lost messages: they come back
				// from the whole TOC, as does a different server, system or language.
				CMessageRepositoryLocal local = new CMessageRepositoryLocal();
				bool bLoaded = true;
				ArrayList localMessages = local.Load(null, ref bLoaded);

				bool force = !bLoaded || (url != server.LastSuccessfulURL) || (osVersion != server.LastOSVersion) || (culture != server.LastCulture);
				DateTime? lastSync = server.LastSuccessfulSyncTime;

				if (!force && lastSync.HasValue &&
					(DateTime.Now - lastSync.Value).TotalHours < CMessageCenterConfiguration.Data.MinHoursBetweenSync)
				{
					CLog.writeInformation("Last sync at " + lastSync.Value + ", too recent to sync again", "CMessageEngine.Sync");
					server.Close(false);
					return true;
				}

				ArrayList tocMessages = server.Load(new Uri(url), ref force);

				if (server.TocDownloadStatus == TocDownloadStatusValues.NotDownloaded)
				{
					// The TOC has not changed since the last sync.
					bRet = true;
				}
				else if (tocMessages != null)
				{
					ArrayList serverMessages = new ArrayList(tocMessages);
					new CMessageFilterDownload().Filter(serverMessages);

					// Download what is new or changed
					ArrayList messagesToDownload = new ArrayList();
					foreach (CMessage message in serverMessages)
					{
						bool modified = false;
						if (!local.Exists(message, ref modified) || modified)
						{
							messagesToDownload.Add(message);
						}
					}

					if (messagesToDownload.Count > 0)
					{
						ArrayList downloadedMessages = server.DownloadMessages(messagesToDownload);
						if (downloadedMessages != null)
						{
							local.Add(downloadedMessages, true);
						}
					}

					// Drop what the server no longer lists or what the download filter now rejects
					ArrayList deletedMessages = new ArrayList();
					if (localMessages != null)
					{
						foreach (CMessage message in localMessages)
						{
							if (!serverMessages.Contains(message))
							{
								deletedMessages.Add(message);
							}
						}
					}
					local.Remove(deletedMessages);

					bRet = local.Save();
				}

				if (bRet)
				{
					server.LastSuccessfulSyncTime = DateTime.Now;
					server.LastSuccessfulURL = url;
					server.LastOSVersion = osVersion;
					server.LastCulture = culture;
				}
				else
				{
					CLog.writeError("Sync with " + url + " failed", "CMessageEngine.Sync");
				}

				server.Close(bRet);
			}
			catch (Exception e)
			{
				CLog.writeException("Exception syncing messages", "CMessageEngine.Sync", e);
				bRet = false;

				if (server != null)
				{
					server.Close(false);
				}
			}

			return bRet;
		}

		public ArrayList GetMessages(MessageTypes types)
		{
			return GetMessages(types, (SearchOptions)0);
		}

		/// <summary>
		/// The local repository's messages of the given types that may be shown, the one to show
		/// first at index 0.
		/// </summary>
		public ArrayList GetMessages(MessageTypes types, SearchOptions options)
		{
			ArrayList messages = null;

			try
			{
				CMessageRepositoryLocal local = new CMessageRepositoryLocal();
				bool bLoaded = true;
				messages = local.Load(null, ref bLoaded);

				if (messages != null)
				{
					// Alive lists every active, unexpired message, shown before or not.
					if ((options & SearchOptions.Alive) != 0)
					{
						options |= SearchOptions.IgnoreDisplayRules;
					}

					new CMessageFilterDisplay(types, options).Filter(messages);
					messages.Sort(new CShowOrder());
				}
			}
			catch (Exception e)
			{
				CLog.writeException("Exception getting messages", "CMessageEngine.GetMessages", e);
				messages = null;
			}

			return messages;
		}

		/// <summary>
		/// Records that the given messages were shown to the user.
		/// </summary>
		public bool SaveMessages(ArrayList messages)
		{
			bool bRet = false;

			try
			{
				CMessageRepositoryLocal local = new CMessageRepositoryLocal();
				bool bLoaded = true;
				local.Load(null, ref bLoaded);

				foreach (CMessage message in messages)
				{
					CMessagePolicy policy = message.GetPolicy(CMessage.McpUser);
					policy.ShowCount = policy.ShowCount + 1;
					policy.LastShown = DateTime.Now;
					if (message.Recycle)
					{
						policy.DoNotShowAgain = true;
					}
					message.AddPolicy(policy);
				}

				local.Add(messages, false);
				bRet = local.Save();
			}
			catch (Exception e)
			{
				CLog.writeException("Exception saving messages", "CMessageEngine.SaveMessages", e);
			}

			return bRet;
		}

		/// <summary>
		/// Highest priority first; within one priority the message least recently shown first, so
		/// that the popup cycles through the messages over time.
		/// </summary>
		private class CShowOrder : IComparer
		{
			public int Compare(object x, object y)
			{
				CMessage message1 = (CMessage)x;
				CMessage message2 = (CMessage)y;

				int result = message2.Priority.CompareTo(message1.Priority);
				if (result == 0)
				{
					DateTime lastShown1 = message1.GetPolicy(CMessage.McpUser).LastShown ?? DateTime.MinValue;
					DateTime lastShown2 = message2.GetPolicy(CMessage.McpUser).LastShown ?? DateTime.MinValue;
					result = lastShown1.CompareTo(lastShown2);
				}
				return result;
			}
		}
	}
}
