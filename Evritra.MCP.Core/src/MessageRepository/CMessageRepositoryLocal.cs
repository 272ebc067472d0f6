using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Globalization;
using System.Security.AccessControl;
using System.Management;

using Evritra.TVT.Core.Logging;

using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;


namespace Evritra.MCP.Core.MessageRepository
{
	/// <summary>
	/// Responsible for saving messages to the local file system.  Additionally,
	/// can perform basic authentication to ensure that the local file system has
	/// not been altered external to this class.
	/// </summary>
	public class CMessageRepositoryLocal : CMessageRepository
	{
		#region Methods - Public

		#region private data

		/// <summary>
		/// The leading separator lets the name be appended to a folder directly: "C:\Data" becomes
		/// "C:\Data\LocalRepository.bin".
		/// </summary>
		private static string m_LocalRepositoryFile = "\\LocalRepository.bin";
		private static string m_LocalRepositoryHashFile = "\\LocalRepository.hash";
		private ArrayList m_MessageList = null;
		/// <summary>
		/// This is null until the first DeserializeMessages. SerializeMessages then falls back to
		/// the configured path.
		/// </summary>
		private String m_LocalRepositoryFileLocation = null;
		/// <summary>
		/// This does no work and always returns true.
		/// </summary>
		public static bool InitializeLocalRepository()
		{
			bool bRet = false;

			bRet = true;
			return bRet;
		}

		#endregion

		#region Constructors
		private String m_MessagesSubFolder = "\\Messages\\";

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public CMessageRepositoryLocal()
		{
			// The repository and message paths are built from this configuration.
			if(CMessageCenterConfiguration.Data == null)
			{
				CLog.writeError("Null CMessageCenterConfiguration.Data", "CMessageRepositoryLocal constructor", 0, null, null);
				throw new InvalidDataException("CMessageCenterConfiguration.Data is null");
			}
		}


		/// <summary>
		/// Copy Constructor.
		/// </summary>
		/// <param name="localRepository">The CMessageRepositoryLocal object to copy.</param>
		public CMessageRepositoryLocal(CMessageRepositoryLocal localRepository)
		{
			if(localRepository == null)
			{
				CLog.writeError("Null parameter: localRepository", "CMessageRepositoryLocal copy constructor", 0, null, null);
				throw new ArgumentNullException("localRepository", "in CMessageRepositoryLocal copy constructor");
			}
		}


		#endregion

		#region Table Handling Methods

		/// <summary>
		/// Identifies when a message is stored in this repository.  Matching is multi-level.
		/// First, only the names are compared.  If these match, the checksums are compared.
		/// If the checksums do not match, the modified variable is set to true.
		/// </summary>
		/// <param name="message">The message to compare to this local repository.</param>
		/// <param name="modified">Indicates whether the current entry in this repository has 
		/// a different checksum than the message.</param>
		/// <returns>True if the message exists in this repository.</returns>
		public override bool Exists(CMessage message, ref bool modified)
		{
			bool bRet = false;

			// This is reset first, so a variable reused by the caller never keeps a stale true.
			modified = false;

			try
			{
				// This throw is caught by the handler below, so a null message returns false to
				// the caller.
				if(message == null)
				{
					CLog.writeError("Null parameter: message", "LocalRepository.Exists", 0, null, null);
					throw new ArgumentNullException("message", "in function: LocalRepository.Exists");
				}

				if(m_MessageList != null)
				{
					foreach(CMessage currentEntry in m_MessageList)
					{
						if(message.Equals(currentEntry))
						{
							bRet = true;
							// Equals selects the entry, and this separate test decides whether it
							// counts as modified.
							if(message != currentEntry)
							{
								modified = true;
								break;
							}
							break;
						}
					}	
				}

			}
			catch(Exception e)
			{
				CLog.writeException("Exception", "Exists", e, 0, null, null);
			}
			return bRet;
		}

		/// <summary>
		/// Reads the local repository file using deserialization.  All of the messages
		/// are copied into an ArrayList which is returned to the caller.  If the collection
		/// of messages or the repository do not exist, an empty ArrayList is
		/// returned.
		/// </summary>
		/// <returns>The ArrayList of messages read from the local repository.</returns>
		public override ArrayList Load(Uri filePath, ref bool bSuccess)
		{
			ArrayList aMessages = null;

			bSuccess = true;
			try
			{
				// Only the first call reads the file. Later calls use the list in memory and
				// ignore filePath.
				if(m_MessageList == null)
				{
					// On failure an empty list is serialized, which rewrites both the repository
					// and hash files. m_MessageList is then reset to null, so the caller receives
					// that empty list. The next Load reads the fresh empty file.
					bSuccess = DeserializeMessages(filePath);
					if(!bSuccess)
					{
						aMessages = new ArrayList ();
						m_MessageList = aMessages;
						SerializeMessages();
						m_MessageList = null;
					}
				}

				if(m_MessageList != null)
				{
					aMessages = new ArrayList();

					// The loop runs backwards so RemoveAt(i) does not shift entries not yet
					// visited. The result is therefore in reverse order: stored entries A, B, C
					// come back as C, B, A.
					for(int i = m_MessageList.Count - 1; i>= 0; i--)
					{
						CMessage message = (CMessage) m_MessageList[i];
						
						if (MessageContentsVerify(message) == true)
						{
							aMessages.Add(new CMessage(message));
						}//end if
						else
						{
							// Neither the removal nor the folder deletion is written to disk until
							// Save.
							m_MessageList.RemoveAt(i);
							bSuccess = false;

							if (Directory.Exists(message.MessagePath))
							{
								Directory.Delete(message.MessagePath, true);
							}
						}//end else
					}
				}
			}
			catch(PathTooLongException e)
			{
				CLog.writeException("PathTooLongException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(DirectoryNotFoundException e)
			{
				CLog.writeException("DirectoryNotFoundException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(IOException e)
			{
				CLog.writeException("IOException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(UnauthorizedAccessException e)
			{
				CLog.writeException("UnauthorizedAccessException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(ArgumentNullException e)
			{
				CLog.writeException("ArgumentNullException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(ArgumentException e)
			{
				CLog.writeException("ArgumentException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(Exception e)
			{
				CLog.writeException("Exception", "LocalRepository.Load", e, 0, null, null);
			}

			// If an exception escapes the loop, the caller gets null or a partly filled list.
			return aMessages;
		}

		/// <summary>
		/// Adds or updates an ArrayList of CMessage objects.  If the message already exists in
		/// the repository and it does not have the same date of last modification, the
		/// existing message is updated.  If the message does not already exist, it is added.
		/// This method does not save the repository, you must call Save for changes to become
		/// persistent.
		/// </summary>
		/// <param name="currentMessages">An ArrayList of the messages to verify against
		/// the medata in the local repository.</param>
		public bool Add(ArrayList currentMessages, bool TrustedSource)
		{
			bool bRet = false;
			bool bExists = false;
			bool bSuccess = true;

			if(currentMessages == null)
			{
				CLog.writeError("Null argument: currentMessages", "LocalRepository.Add", 0, null, null);
				throw new ArgumentNullException("currentMessages", "in method: LocalRepository.Add");
			}

			try
			{
				foreach(CMessage message in currentMessages)
				{
					// bExists receives Exists' modified flag, not its result.
					if(Exists(message, ref bExists) == true)
					{
						if (TrustedSource)
						{
							if(bExists)
							{
								// IndexOf matches with Equals, the same test Exists used, so it
								// finds that entry.
								int index = m_MessageList.IndexOf(message);

								// Files are copied again only when the content timestamp differs.
								// Otherwise only the metadata is replaced.
								if(message.ContentsLastModified != ((CMessage) m_MessageList[index]).ContentsLastModified)
								{
									bSuccess = CopyMessageFiles(message, ((CMessage) m_MessageList[index]).MessagePath);
								}

								if(bSuccess)
								{
									// The stored policies and path win over the incoming ones.
									message.SetPolicies(((CMessage) m_MessageList[index]).RetrievePolicies());
									message.MessagePath = ((CMessage) m_MessageList[index]).MessagePath;
									m_MessageList.RemoveAt(index);
									m_MessageList.Insert(index, new CMessage(message));
								}//end if
								else
								{
									String sMessage = "Error copying files for message: " + message.Name;
									CLog.writeError(sMessage, "LocalRepository.Save", 0, null, null);
								}
							}
						}
						else
						{
							// From an untrusted source only the policies reach the stored entry.
							// Contents and path stay unchanged.
							int index = m_MessageList.IndexOf(message);
							((CMessage) m_MessageList[index]).SetPolicies(message.RetrievePolicies());
						}
					}//end if
					else
					{
						if(m_MessageList == null)
						{
							m_MessageList = new ArrayList ();
						}
						// A copy failure is logged where it happens; the message is then left out.
						if(CopyMessageFiles(message, null))
						{
							// The caller's own object is stored here, whereas updates store a new
							// CMessage built from it. CopyMessageFiles has already pointed its
							// MessagePath at the repository.
							m_MessageList.Add(message);
						}
					}
				}
				bRet = true;
			}
			catch(Exception e)
			{
				CLog.writeException("Exception caught", "LocalRepository.Add", e, 0, null, null);
			}

			return bRet;
		}

		/// <summary>
		/// Removes the messages in the given collection from the local repository.  This
		/// operation is not committed until you call Save.
		/// </summary>
		/// <param name="deletedMessages">TThe collection of messages that have been deleted
		/// from the server.</param>
		public bool Remove(ArrayList deletedMessages)
		{
			bool bRet = false;

			if(deletedMessages == null)
			{
				CLog.writeError("Null argument: deletedMessages", "LocalRepository.Remove", 0, null, null);
				throw new ArgumentNullException("deletedMessages", "in method: LocalRepository.Remove");
			}

			try
			{
				foreach(CMessage deletedMessage in deletedMessages)
				{
					// ArrayList.Remove drops the first equal entry, and absent entries are
					// ignored. With no list loaded the call throws, so false is returned. Folders
					// are removed later by Save.
					m_MessageList.Remove(deletedMessage);
				}
				bRet = true;
			}
			catch(Exception e)
			{
				CLog.writeException("Exception caught", "LocalRepository.Remove", e, 0, null, null);
			}

			return bRet;
		}

		/// <summary>
		/// Replace the metadata associated with a given CMessage.  This operation is not
		/// committed until you call Save.
		/// </summary>
		/// <param name="message">The CMessage containing the metadata that should be
		/// placed in the local repository.</param>
		public bool ReplaceMetaData(CMessage message)
		{
			bool bRet = false;

			try
			{
				for(int i = 0; i < m_MessageList.Count; i ++)
				{
					// There is no break, so every matching entry is replaced.
					if (message.Equals(m_MessageList[i]))
					{
						m_MessageList.RemoveAt(i);
						m_MessageList.Insert(i, new CMessage(message));
					}
				}
				bRet = true;
			}
			catch(Exception e)
			{
				CLog.writeException("Exception caught", "LocalRepository.ReplaceMetaData", e, 0, null, null);
			}

			return bRet;
		}

		/// <summary>
		/// Writes all data in the local repository to the file system.
		/// </summary>
		public bool Save()
		{
			bool bRet = false;

			try
			{
				SerializeMessages();

				// This must follow serialization. Every folder under Messages that no entry of
				// m_MessageList points to is deleted, and when m_MessageList is null that means
				// every folder.
				DeleteUnusedMessageFiles();
				bRet = true;
			}
			catch(UnauthorizedAccessException e)
			{
				CLog.writeException("UnauthorizedAccessException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(ArgumentNullException e)
			{
				CLog.writeException("ArgumentNullException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(ArgumentException e)
			{
				CLog.writeException("ArgumentException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(PathTooLongException e)
			{
				CLog.writeException("PathTooLongException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(DirectoryNotFoundException e)
			{
				CLog.writeException("DirectoryNotFoundException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(FileNotFoundException e)
			{
				CLog.writeException("FileNotFoundException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(NotSupportedException e)
			{
				CLog.writeException("NotSupportedException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(SerializationException e)
			{
				CLog.writeException("SerializationException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(System.Security.SecurityException e)
			{
				CLog.writeException("System.Security.SecurityException", "LocalRepository.Save", e, 0, null, null);
			}
			catch(Exception e)
			{
				CLog.writeException("Exception", "LocalRepository.Save", e, 0, null, null);
			}

			return bRet;
		}

		#endregion

		#region Helper Methods - Save
		/// <summary>
		/// Copy the files from the temporary location into the permenant location in the local repository.
		/// </summary>
		/// <param name="message">The message containing the path to the temporary location.</param>
		/// <param name="existingPath">An existing local repository path.  If null, a new path will be generated.</param>
		/// <returns>True if successful.</returns>
		private bool CopyMessageFiles(CMessage message, string existingPath)
		{
			bool bRet = false;

			try
			{
				if(existingPath != null)
				{
					// The old files are removed before copying. If the copy then fails they are
					// gone, yet MessagePath and the file list still move to existingPath.
					Directory.Delete(existingPath, true);
					// The copy reads message.MessagePath as its source, so it must run before the
					// next line overwrites that property.
					bRet = copyDirectory(message.MessagePath, existingPath);
					message.MessagePath = existingPath;
					AddFileList(message, existingPath);
				}
				else
				{
					string path = GetMessagePathFromName(message.Name, true);
					bRet = copyDirectory(message.MessagePath, path);
					message.MessagePath = path;
					AddFileList(message, path);
				}
			}
			catch(Exception e)
			{
				CLog.writeException("Exception caught", "LocalRepository.CopyMessageFiles", e, 0, null, null);
			}

			return bRet;
		}

		/// <summary>
		/// Deletes the message files that are not assosiated with a message.
		/// </summary>
		/// <returns>True if successful.</returns>
		private bool DeleteUnusedMessageFiles()
		{
			bool bRet = false;

			try
			{
				// This always uses the configured LocalRepositoryPath, as GetMessagePathFromName
				// does, even when Load was given another filePath. Only direct subfolders are
				// examined, and loose files stay.
				string dir = CMessageCenterConfiguration.Data.LocalRepositoryPath + m_MessagesSubFolder;
				string[] directories = Directory.GetDirectories(dir);
				bool found = false;

				foreach(string directory in directories)
				{
					found = false;
		
					if(m_MessageList != null)
					{
						foreach(CMessage currentMessage in m_MessageList)
						{
							// Both paths are normalised first: a listing may spell the path with the platform's own separators.
							if(Path.GetFullPath(currentMessage.MessagePath.Replace('\\', Path.DirectorySeparatorChar)) == Path.GetFullPath(directory.Replace('\\', Path.DirectorySeparatorChar)))
							{
								found = true;
								break;
							}
						}
					}

					if(!found)
					{
						// Folders deleted before a later exception stay deleted.
						Directory.Delete(directory, true);
					}
				}
				bRet = true;
			}
			catch(PathTooLongException e)
			{
				CLog.writeException("PathTooLongException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(DirectoryNotFoundException e)
			{
				CLog.writeException("DirectoryNotFoundException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(IOException e)
			{
				CLog.writeException("IOException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(UnauthorizedAccessException e)
			{
				CLog.writeException("UnauthorizedAccessException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(ArgumentNullException e)
			{
				CLog.writeException("ArgumentNullException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(ArgumentException e)
			{
				CLog.writeException("ArgumentException", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			catch(Exception e)
			{
				CLog.writeException("Exception", "LocalRepository.DeleteMessageFiles", e, 0, null, null);
			}
			return bRet;
		}

		/// <summary>
		/// Generates the possible local repository path from the message name.  If the NewMessage
		/// flag is TRUE, then a unique path is generated.  If the NewMessage flag is FALSE,
		/// the generated path will override any existing path.
		/// </summary>
		/// <param name="Name">The Name of the message.  This enables the generation of the path.</param>
		/// <param name="NewMessage">A flag provided by the caller identifying the generated path as
		/// a new message. This is used to ensure uniqueness.</param>
		/// <returns>The generated path.</returns>
		private string GetMessagePathFromName(string Name, bool NewMessage)
		{
			string MessagePath = null;

			if(Name == null)
			{
				CLog.writeError("Null argument: Name", "LocalRepository.GetMessagePathFromName", 0, null, null);
				throw new ArgumentNullException("Name", "in method: LocalRepository.GetMessagePathFromName");
			}

			try
			{
				char[] invalidChars = Path.GetInvalidFileNameChars();

				//replace invalid chars with underscores
				foreach(char c in invalidChars)
				{
					// Separators are among the replaced characters, so a name cannot create nested
					// folders. For example, "a/b" becomes "a_b".
					Name = Name.Replace(c, '_');
				}

				// For example, LocalRepositoryPath "C:\Data" and name "Report" give
				// "C:\Data\Messages\Report".
				MessagePath = CMessageCenterConfiguration.Data.LocalRepositoryPath + m_MessagesSubFolder + Name;

				if(NewMessage)
				{
					// Only new messages get a suffix. If "Report" exists, "Report_1", "Report_2"
					// and so on are tried until one is unused. Without NewMessage an existing
					// folder is returned as is.
					if(Directory.Exists(MessagePath))
					{
						string withoutIndex = MessagePath;
						int index = 1;
						do
						{
							MessagePath = withoutIndex + "_" + index.ToString(CultureInfo.InvariantCulture);
							index ++;
						}while(Directory.Exists(MessagePath));
					}
				}
			}
			catch(Exception e)
			{
				// After an exception the path built so far, or null, is returned.
				CLog.writeException("Exception Caught", "LocalRepository.GetMessagePathFromName", e, 0, null, null);
			}
			return MessagePath;
		}

                /// <summary>
                /// This method copies the contents of a directory to another directory.
                /// </summary>
                /// <param name="Src">Source directory.</param>
                /// <param name="Dst">Destination directory.</param>
                /// <returns>True if every file was copied.</returns>
                private static bool copyDirectory(string Src,string Dst)
		{
			bool bRet = false;
			try
			{
				// These throws land in the handlers below, so a null argument yields false rather
				// than an exception.
				if(Src == null)
				{
					CLog.writeError("Null argument: Src", "LocalRepository.copyDirectory", 0, null, null);
					throw new ArgumentNullException("Src", "in method: LocalRepository.copyDirectory"); 
				}
				if(Dst == null)
				{
					CLog.writeError("Null argument: Dst", "LocalRepository.copyDirectory", 0, null, null);
					throw new ArgumentNullException("Dst", "in method: LocalRepository.copyDirectory"); 
				}

				// The separator lets a file name be appended directly: "…\Report" becomes
				// "…\Report\" and then "…\Report\x.txt". An empty Dst throws here and yields
				// false.
				if(Dst[Dst.Length-1]!=Path.DirectorySeparatorChar) 
					Dst+=Path.DirectorySeparatorChar;
				if(!Directory.Exists(Dst))
					Directory.CreateDirectory(Dst);

				String[] fileEntries = Directory.GetFileSystemEntries(Src);
				foreach(string Entry in fileEntries)
				{
					if(Directory.Exists(Entry))
					{
						// A failed subfolder copy is turned into an exception so that the outer
						// copy also returns false.
						if(!copyDirectory(Entry, Dst + Path.GetFileName(Entry)))
						{
							throw new IOException("Error copying folder " + Entry);
						}
					}
					else
					{
						File.Copy(Entry,Dst+ Path.GetFileName(Entry),true);
					}
				}
				bRet = true;
			}
			catch(UnauthorizedAccessException e)
			{
				CLog.writeException("UnauthorizedAccessException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(ArgumentNullException e)
			{
				CLog.writeException("ArgumentNullException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(ArgumentException e)
			{
				CLog.writeException("ArgumentException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(PathTooLongException e)
			{
				CLog.writeException("PathTooLongException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(DirectoryNotFoundException e)
			{
				CLog.writeException("DirectoryNotFoundException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(FileNotFoundException e)
			{
				CLog.writeException("FileNotFoundException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(IOException e)
			{
				CLog.writeException("IOException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(NotSupportedException e)
			{
				CLog.writeException("NotSupportedException", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			catch(Exception e)
			{
				CLog.writeException("Exception", "LocalRepository.copyDirectory", e, 0, null, null);
			}
			return bRet;
        }

        private bool SerializeMessages()
        {
            bool bRet = false;
            Stream stream = null;

            try
            {
                // With no list loaded, nothing is written and false is returned.
                if(m_MessageList != null)
                {
                    string localRepositoryFileName = null;
                    //if path does not exist add it
                    if (m_LocalRepositoryFileLocation == null)
                    {
                        localRepositoryFileName = CMessageCenterConfiguration.Data.LocalRepositoryPath + m_LocalRepositoryFile;
                    }
                    else
                    {
                        localRepositoryFileName = m_LocalRepositoryFileLocation + m_LocalRepositoryFile;
                    }
                    // This recreates the folder that DeserializeMessages may have just deleted. It
                    // does nothing when the folder exists.
                    Directory.CreateDirectory(m_LocalRepositoryFileLocation ?? CMessageCenterConfiguration.Data.LocalRepositoryPath);

                    stream = File.Open(localRepositoryFileName, FileMode.Create, FileAccess.Write, FileShare.None);

                    if(stream != null)
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();  
                        binaryFormatter.Serialize(stream, this.m_MessageList);
                        stream.Flush();
                        // The stream is closed before hashing because it holds FileShare.None and
                        // CalcHash opens the file separately to read it. Flushing first puts every
                        // byte on disk.
                        stream.Close();

                        string hash = CalcHash(localRepositoryFileName);

                        string localRepositoryHashFileName = null;
                        //if path does not exist add it
                        if (m_LocalRepositoryFileLocation == null)
                        {
                            localRepositoryHashFileName = CMessageCenterConfiguration.Data.LocalRepositoryPath + m_LocalRepositoryHashFile;
                        }
                        else
                        {
                            localRepositoryHashFileName = m_LocalRepositoryFileLocation + m_LocalRepositoryHashFile;
                        }
                        // If this write fails after the repository file was replaced, the next
                        // load sees a mismatch and deletes the repository folder. The two files
                        // must always be written together.
                        bRet = WriteHashFile(localRepositoryHashFileName, hash);
                    }
                }
            }
            catch(UnauthorizedAccessException e)
            {
                CLog.writeException("UnauthorizedAccessException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(ArgumentNullException e)
            {
                CLog.writeException("ArgumentNullException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(ArgumentException e)
            {
                CLog.writeException("ArgumentException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(PathTooLongException e)
            {
                CLog.writeException("PathTooLongException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(DirectoryNotFoundException e)
            {
                CLog.writeException("DirectoryNotFoundException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(FileNotFoundException e)
            {
                CLog.writeException("FileNotFoundException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(NotSupportedException e)
            {
                CLog.writeException("NotSupportedException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(SerializationException e)
            {
                CLog.writeException("SerializationException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(System.Security.SecurityException e)
            {
                CLog.writeException("System.Security.SecurityException", "LocalRepository.Serialize", e, 0, null, null);
            }
            catch(Exception e)
            {
                CLog.writeException("Exception", "LocalRepository.Serialize", e, 0, null, null);
            }
            finally
            {
                if(stream != null)
                {
                    stream.Close();
                }
            }
            return bRet;
        }

        private bool DeserializeMessages(Uri databasePath)
        {
            bool bRet = false;
            Stream stream = null;

            try
            {
                // This sets m_LocalRepositoryFileLocation as a side effect, and SerializeMessages
                // writes back to that folder from then on.
                string localRepositoryFileName = null;
                //if path does not exist add it
                if (databasePath == null)
                {
                    this.m_LocalRepositoryFileLocation = CMessageCenterConfiguration.Data.LocalRepositoryPath;
                    localRepositoryFileName = m_LocalRepositoryFileLocation + m_LocalRepositoryFile;
                }
                else
                {
                    this.m_LocalRepositoryFileLocation = databasePath.LocalPath;
                    localRepositoryFileName = databasePath.LocalPath + m_LocalRepositoryFile;
                }

                if(File.Exists(localRepositoryFileName))
                {
                    string hash = CalcHash(localRepositoryFileName);
                    string localRepositoryHashFileName = null;
                    //if path does not exist add it
                    if (m_LocalRepositoryFileLocation == null)
                    {
                        localRepositoryHashFileName = CMessageCenterConfiguration.Data.LocalRepositoryPath + m_LocalRepositoryHashFile;
                    }
                    else
                    {
                        localRepositoryHashFileName = m_LocalRepositoryFileLocation + m_LocalRepositoryHashFile;
                    }
                    string hashFile = ReadHashFile(localRepositoryHashFileName);

                    if(hash != hashFile)
                    {
                        // A stored hash that differs from the current file's hash deletes the
                        // whole repository folder and everything under it. With no databasePath
                        // that folder is LocalRepositoryPath, which also holds the Messages
                        // subfolder, so every message's files go too.
                        Directory.Delete(m_LocalRepositoryFileLocation, true);
                    }
                    else
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        // Any type outside LocalRepositoryBinder's list makes Deserialize throw.
                        // The failure returns false, and Load then overwrites the file with an
                        // empty list. A type newly stored inside a message must therefore be added
                        // to that list first.
                        binaryFormatter.Binder = new LocalRepositoryBinder();
                        stream = File.Open(localRepositoryFileName, FileMode.Open, FileAccess.Read, FileShare.None);

                        if(stream != null)
                        {
                            m_MessageList = (ArrayList) binaryFormatter.Deserialize(stream);
                            stream.Close();
                            bRet = true;
                        }
                    }
                }
                else
                {
                    // With no repository file the folder is removed as well, including any message
                    // folders beneath it.
                    if (Directory.Exists(m_LocalRepositoryFileLocation) ==  true)
                        Directory.Delete(m_LocalRepositoryFileLocation, true);
                }
            }
            catch(ArgumentNullException e)
            {
                CLog.writeException("ArgumentNullException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(ArgumentOutOfRangeException e)
            {
                CLog.writeException("ArgumentOutOfRangeException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(ArgumentException e)
            {
                CLog.writeException("ArgumentException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(PathTooLongException e)
            {
                CLog.writeException("PathTooLongException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(DirectoryNotFoundException e)
            {
                CLog.writeException("DirectoryNotFoundException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(FileNotFoundException e)
            {
                CLog.writeException("FileNotFoundException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(IOException e)
            {
                CLog.writeException("IOException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(UnauthorizedAccessException e)
            {
                CLog.writeException("UnauthorizedAccessException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(NotSupportedException e)
            {
                CLog.writeException("NotSupportedException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(SerializationException e)
            {
                CLog.writeException("SerializationException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(SecurityException e)
            {
                CLog.writeException("SecurityException", "LocalRepository.Deserialize", e, 0, null, null);
            }
            catch(Exception e)
            {
                CLog.writeException("Exception", "LocalRepository.Deserialize", e, 0, null, null);
            }
            finally
            {
                if(stream != null)
                {
                    stream.Close();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Only lets the types the repository stores be read back from the repository file.
        /// </summary>
        private sealed class LocalRepositoryBinder : SerializationBinder
        {
            /// <summary>
            /// Types are matched on full name only and the assembly name is ignored. Every type
            /// reachable from a stored message must appear here.
            /// </summary>
            private static readonly Type[] m_AllowedTypes = { typeof(ArrayList), typeof(CMessage), typeof(CMessagePolicy), typeof(CMessageFileInfo), typeof(MessageTypes), typeof(FormFactors), typeof(LogLevel) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach(Type type in m_AllowedTypes)
                {
                    if(typeName == type.FullName)
                    {
                        return type;
                    }
                }

                throw new SerializationException("Unexpected type " + typeName + " in the local repository");
            }
        }

		/// <summary>
		/// Calculate a hash for the given file path.  Uses SHA-256.
		/// </summary>
		/// <param name="strPath">A valid path to a file on disk.</param>
		/// <returns>Base64 String representing the file's hash value.</returns>
		private static string CalcHash(string strPath)
		{
			string strRet = null;
			FileStream fsFile = null;
			try
			{
				SHA256Managed crypt= new SHA256Managed();
				fsFile = new FileStream(strPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				// The whole file is held in memory.
				Byte[] baBytes = new Byte[fsFile.Length];
				fsFile.Read(baBytes, 0, (int)fsFile.Length);
				Byte[] hash = crypt.ComputeHash(baBytes);
				// A SHA-256 digest is 32 bytes, so the Base64 text is 44 characters. Null is
				// returned on any failure, including a missing file.
				strRet = System.Convert.ToBase64String(hash);
			}
			catch(Exception e)
			{
                                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryLocal CalcHash(string strPath)", e, 0, null, null);
			}
			finally
			{
				if(fsFile != null)
				{
					fsFile.Close();
				}
			}
			
			return strRet;
		}

		/// <summary>
		/// Write a hash string to disk.
		/// </summary>
		/// <param name="sHashFile">The path to the hash file.</param>
		/// <param name="sHash">The hash string.</param>
		/// <returns>True if successful.</returns>
		private static bool WriteHashFile(string sHashFile, string sHash)
		{
			bool bRet = false;
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter (sHashFile, false);
				if(sw != null)
				{
					// WriteLine adds a line break that ReadLine strips again, so the comparison in
					// DeserializeMessages sees only the hash.
					sw.WriteLine(sHash);
					bRet = true;
				}
			}
			catch(Exception e)
			{
                                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryLocal WriteHashFile(string sHashFile, string sHash)", e, 0, null, null);
			}
			finally
			{
				if(sw != null)
				{
					sw.Close();
				}
			}
			return bRet;
		}

		/// <summary>
		/// Reads an existing hash file from disk.
		/// </summary>
		/// <param name="sHashFile">The local path to the hash file.</param>
		/// <returns>The hash from the hash file as a string.</returns>
		private static string ReadHashFile(string sHashFile)
		{
			// An empty result never equals a Base64 hash. A missing or unreadable hash file
			// therefore counts as a mismatch, and the repository folder is deleted.
			string sRet = "";
			StreamReader sr = null;
			try
			{
				sr = new StreamReader(sHashFile);
				if(sr != null)
				{
					sRet = sr.ReadLine();
				}
			}
			catch(Exception e)
			{
				CLog.writeException("Exception Caught", "LocalRepository.ReadHashFile", e, 0, null, null);
			}
			finally
			{
				if(sr != null)
				{
					sr.Close();
				}
			}
			return sRet;
		}

		/// <summary>
		/// Fills a message with information about the supporting files.
		/// </summary>
		/// <param name="message">The message to fill with the file list information.</param>
		/// <param name="LocalMessagePath">The path to the message's files.</param>
		/// <returns>True if successful.</returns>
		private bool AddFileList(CMessage message, string LocalMessagePath)
		{
			bool bRet = false;
			try
			{
				ArrayList fileList = new ArrayList();
				ArrayList messageFileList = new ArrayList();
				String hash = null;
				// Names are relative to the message folder. For example, a folder holding x.txt
				// and sub\y.txt yields "x.txt" and "sub\y.txt".
				AddFiles(fileList, "", LocalMessagePath);
				foreach(string file in fileList)
				{
					// Hashes are taken from the copies in the repository, which
					// MessageContentsVerify later checks again.
					hash = CalcHash(LocalMessagePath + Path.DirectorySeparatorChar +  file);
					messageFileList.Add(new CMessageFileInfo(file, hash));
				}

				message.SetMessageFiles(messageFileList);
			}
			catch(Exception e)
			{
				CLog.writeException("Exception Caught", "LocalRepository.AddFileList", e, 0, null, null);
			}
			return bRet;
		}

		private void AddFiles(ArrayList fileList, string rootpath, string path)
		{
			try
			{
				if(path[path.Length-1]!=Path.DirectorySeparatorChar) 
					path+=Path.DirectorySeparatorChar;

				String[] fileEntries = Directory.GetFileSystemEntries(path);

				string fileName = null;

				foreach(string Entry in fileEntries)
				{
					fileName = Path.GetFileName(Entry);
					if(Directory.Exists(Entry))
					{
						// At the top level rootpath is empty, so names never start with a
						// separator.
						if(rootpath.Length > 0)
							AddFiles(fileList, rootpath + Path.DirectorySeparatorChar + fileName , path + fileName);
						else
							AddFiles(fileList, fileName , path + fileName);
					}
					else
					{
						if(rootpath.Length > 0)
							fileList.Add(rootpath + Path.DirectorySeparatorChar + fileName);
						else
							fileList.Add(fileName);
					}
				}
			}
			catch(Exception e)
			{
                                // A failure ends only this level. Entries gathered before it stay
                                // in the list.
                                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryLocal AddFiles(ArrayList fileList, string rootpath, string path)", e, 0, null, null);
			}
		}

		private static bool MessageContentsVerify(CMessage message)
		{
			string filePath;
			bool isExists = true;
			bool bRet = false;
			
			try
			{
				ArrayList fileList = message.RetrieveMessageFiles();
			
				// A message with no file list counts as verified.
				if(fileList != null)
				{
					foreach(CMessageFileInfo file in fileList)
					{
						filePath = Path.Combine(message.MessagePath, file.PathToFile);
						// A missing or unreadable file gives a null hash, which fails the
						// comparison.
						string crypto = CalcHash(filePath);
						if(crypto != file.Hash)
						{
							isExists = false;
							CLog.writeError("Corrupted file for message '" + message.Name + "': " + filePath, "CMessageRepositoryLocal.MessageContentsVerify", 0, null, null);
							break;
						}
					}
				}
				bRet = isExists;
			}
			catch(Exception e)
			{
				// An exception, such as a null MessagePath, reports the message as not verified.
				CLog.writeException("Exception", "LocalRepository.MessageContentsVerify", e, 0, null, null);
			}
			return bRet;
		}
		#endregion

		#endregion
	}
}
