/*
 * Keeps the server-side copy of a message catalogue. It fetches a table of contents (TOC) over
 * HTTP or from a local file, checks its signature, decompresses it to XML and parses it into
 * CMessage objects, then downloads, verifies and unpacks whichever messages the caller picks.
 * Exists only finds messages after a Load has parsed a list, and DownloadMessages expects
 * MessagePath values that Load has already resolved to absolute locations. Two working folders
 * under the common application data folder hold raw downloads and unpacked messages; Load,
 * DownloadMessages and Close wipe them. Sync metadata lives in a nested serializable class that is
 * read from disk on construction and written back only by Close(true). Most failures are logged
 * and become null or false rather than exceptions.
 */
namespace Evritra.MCP.Core.MessageRepository
{
    using Evritra.MCP.Core.Configuration;
    using Evritra.MCP.Core.DecompressionAddIn;
    using Evritra.MCP.Core.FileDownload;
    using Evritra.MCP.Core.InetTools;
    using Evritra.MCP.Core.Message;
    using Evritra.TVT.Core.File;
    using Evritra.TVT.Core.Logging;
    using System;
    using System.Collections;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>
    /// Server side repository of messages
    /// </summary>
    public class CMessageRepositoryServer : CMessageRepository
    {
        #region Private Variables

        /// <summary>
        /// Holds the TOC copy, its decompressed XML and downloaded message files; Load deletes it
        /// before each run and Close deletes it afterwards.
        /// </summary>
        private readonly string m_serverDbTempDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\MessageCenterPlus\ServerRepository\temp";
        /// <summary>
        /// Holds one unpacked folder per message, named after the message file; DownloadMessages
        /// empties it first and Close removes it.
        /// </summary>
        private readonly string m_serverDbMsgsDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\MessageCenterPlus\ServerRepository\Messages";
        /// <summary>
        /// The list parsed by the most recent Load that produced a TOC file; it is kept when a
        /// later Load gets no new TOC, so Load returns it again and Exists keeps searching it.
        /// </summary>
        private ArrayList m_MessageList;
        private CDecompressionAddInFactory m_decompressionAddInFactory;
        /// <summary>
        /// Persisted sync metadata; null when ServerRepositoryData.Create failed, which is why the
        /// properties below check it.
        /// </summary>
        private ServerRepositoryData m_serverUpdateData;
        /// <summary>
        /// Outcome of the last HTTP TOC request; stays Unknown until a remote TOC is requested, and
        /// a local TOC or missing internet leaves it as it was.
        /// </summary>
        private TocDownloadStatusValues m_tocDownloadStatus = TocDownloadStatusValues.Unknown;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructs a new server side repository of messages
        /// </summary>
        public CMessageRepositoryServer()
        {
            // The factory built from this list supplies the decompressor for every TOC and message
            // path, so construction fails when the list cannot be read.
            CDecompressionAddinInfo[] addInInfoArr = CMessageCenterConfiguration.Data.GetDecompressionAddInInfo();
            if (addInInfoArr == null)
            {
                throw new InvalidDataException("Could not get DecompressionAddInInfo from CMessageCenterConfiguration.Data");
            }

            m_decompressionAddInFactory = new CDecompressionAddInFactory(addInInfoArr);
            if (m_decompressionAddInFactory == null)
            {
                throw new InvalidDataException("Could not create CDecompressionAddInFactory");
            }

            // Reads the metadata saved by an earlier Close(true), or starts from defaults when no
            // file exists or it cannot be read.
            m_serverUpdateData = ServerRepositoryData.Create();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Load a list of messages from the table of contents file
        /// </summary>
        /// <param name="originalTocFilePath">table of contents file path</param>
        /// <param name="force">force the download of the table of contents</param>
        /// <returns>an ArrayList of messages</returns>
        public override ArrayList Load(Uri originalTocFilePath, ref bool force)
        {
            // Thrown before the try, so unlike the failures inside it this reaches the caller
            // instead of becoming a null result.
            if (originalTocFilePath == null)
            {
                throw new ArgumentNullException("originalTocFilePath", "The parameter originalTocFilePath is null");						
            }
           
            ArrayList retVal = null;
            try
            {
                Uri tocFilePath;

                // Emptying the temp folder first means files left by an earlier run are gone
                // before this run's TOC is placed there.
                if (Directory.Exists(m_serverDbTempDir))
                {
                    Directory.Delete(m_serverDbTempDir, true);
                }

                tocFilePath = null;
                // A non-file URI goes through downloadTocFile, which returns null when the server
                // reports the TOC unchanged, the download fails or no internet is available.
                if (!originalTocFilePath.IsFile)
                {
                    tocFilePath = downloadTocFile(originalTocFilePath, force);

                    // A force download will get the file if it has changed, then the server will always return false so we set the 
                    // force back to false, then the TOC will not be decompressed (if not changed) for further processing.
                    if (force)
                    {
                        force = false;
                    }
                }
                else
                {
                    // A local TOC is copied into the temp folder under its own name, so that
                    // decompressTocFile writes the XML there and not beside the source.
                    string sourceLocation = Path.Combine(m_serverDbTempDir, Path.GetFileName(originalTocFilePath.LocalPath));

                    if (!Directory.Exists(m_serverDbTempDir))
                    {
                        Directory.CreateDirectory(m_serverDbTempDir);
                    }
                    
                    // Only the source's explicit rules are read, not inherited ones, with
                    // identities resolved to account names.
                    FileSecurity AclOld = File.GetAccessControl(originalTocFilePath.LocalPath);
                    AuthorizationRuleCollection Rules = AclOld.GetAccessRules(true, false, typeof(NTAccount));

                    File.Copy(originalTocFilePath.LocalPath, sourceLocation, true);
                    tocFilePath = new Uri(sourceLocation);

                    // The copy gets a fresh descriptor holding the source's explicit rules,
                    // applied by SetAccessControl below once the copy exists.
                    FileSecurity AclNew = new FileSecurity();
                    // The copy is owned by the local Administrators group (by its well-known SID,
                    // whatever the group is called on this system) no matter who owned the source,
                    // when the caller runs with that group's rights; only then may it set that owner.
                    SecurityIdentifier administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(administrators))
                    {
                        AclNew.SetOwner(administrators);
                    }

                    // Replace the ACL, while maintaining the correct ones
                    foreach (FileSystemAccessRule Rule in Rules)
                    {
                        // Each identity keeps its allow or deny type and the rights it had on the
                        // source.
                        FileSystemAccessRule AccessRule = new FileSystemAccessRule(Rule.IdentityReference, Rule.FileSystemRights, Rule.AccessControlType);

                        AclNew.AddAccessRule(AccessRule);
                    }

                    File.SetAccessControl(sourceLocation, AclNew);
                }
				
                // tocFilePath stays null when nothing new was fetched; m_MessageList then keeps
                // the earlier parse, which the copy-out step below returns again.
                if (tocFilePath != null)
                {
                    // Gives the path of the decompressed XML, or null when the signature check,
                    // decompression or the XML lookup fails; a missing input file throws and is
                    // caught below.
                    tocFilePath = decompressTocFile(tocFilePath);
			
                    if (tocFilePath != null)
                    { 						
                        if (System.IO.File.Exists(tocFilePath.LocalPath))
                        {											
                            m_MessageList = createMessageList(tocFilePath);
                            if (m_MessageList != null)
                            {
                                foreach (CMessage msg in m_MessageList)
                                {
                                    msg.MessagePath = DeterminePath(originalTocFilePath, msg.MessagePath);
                                }
                            }
                        }
                        else
                        {
                            throw new System.IO.FileNotFoundException("The file " + tocFilePath + " does not exsist");
                        }
                     }
                }

                // Callers receive new CMessage objects built from the stored ones, so
                // DownloadMessages rewriting MessagePath on them leaves m_MessageList's entries as
                // they were.
                if (m_MessageList != null)
                {
                    retVal = new ArrayList();
                    foreach (CMessage msg in m_MessageList)
                    {
                        retVal.Add(new CMessage(msg));
                    }
                }
            }	
            catch (System.IO.IOException ioe)
            {
                // I/O failures, such as a locked file during the temp folder wipe or a missing TOC
                // or XML file, are logged and end as a null result, as do all other exceptions.
                CLog.writeException(ioe.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer Load(Uri originalTocFilePath, ref bool force)", ioe, 0, null, null);			
                retVal = null;
            }
		    catch (System.Exception e)
		    {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer Load(Uri originalTocFilePath, ref bool force)", e, 0, null, null);
                retVal = null;
		    }           

            return retVal;
        }

        /// <summary>
        /// Check to be sure the message exists in the current message repository
        /// </summary>
        /// <param name="Message">message to check for existance</param>
        /// <param name="Modified">was the message modified</param>
        /// <returns>true if the message exists</returns>
        public override bool Exists(CMessage Message, ref bool Modified)
        {
            // Null throws before the try and reaches the caller.
            if (Message == null)
            {
                throw new ArgumentNullException("Message", "The parameter message is null");
            }           
			
			bool retVal = false;
			try
			{
				// Before any Load has produced a list, every message is reported as missing.
				if (null != m_MessageList)
				{
					for (int i = 0; i < m_MessageList.Count; i++)
					{
						// Matching uses the == operator, so it is reference identity unless
						// CMessage overloads that operator.
						if (Message == (CMessage)m_MessageList[i])
						{
							retVal = true;
							break;
						}
					}
				}
			}			
            catch (System.ArgumentNullException ane)
            {
                CLog.writeException(ane.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer oad(Uri originalTocFilePath, ref bool force)", ane, 0, null, null);
                retVal = false;
            }    
		    catch (System.Exception e)
		    {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer oad(Uri originalTocFilePath, ref bool force)", e, 0, null, null);
                retVal = false;
            }
                
            return retVal;
        }

        /// <summary>
        /// Time of last successful sync
        /// </summary>
        public DateTime? LastSuccessfulSyncTime
        {
            get
            {
                // Null only when the metadata could not be loaded; a fresh default instance holds
                // DateTime.MinValue until set.
                DateTime? retVal = null;
                if (m_serverUpdateData != null)
                {
                    retVal = m_serverUpdateData.LastSuccessfulSync;
                }
                return retVal;
            }

            set
            {
                // Setting changes memory only; the value reaches disk when Close(true) serializes
                // the metadata.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "value is null");
                }

                if (m_serverUpdateData == null)
                {
                    throw new InvalidDataException("The private member variable m_serverUpdateData is null");
                }

                m_serverUpdateData.LastSuccessfulSync = value;
            }
        }

        /// <summary>
        /// Last URL that was downloaded from
        /// </summary>
        public string LastSuccessfulURL
        {
            get
            {
                string retVal = null;
                // A fresh default instance gives an empty string; null appears only when the
                // metadata is missing.
                if (m_serverUpdateData != null)
                {
                    retVal = m_serverUpdateData.LastURL;
                }                
                return retVal;
            }

            set
            {
                // The setter throws both for null and for missing metadata, unlike the getter,
                // which returns null.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "value is null");
                }

                if (m_serverUpdateData == null)
                {
                    throw new InvalidDataException("The private member variable m_serverUpdateData is null");
                }

                m_serverUpdateData.LastURL = value;
            }
        }

        /// <summary>
        /// OS Version of system associated with TOC.
        /// </summary>
        public string LastOSVersion
        {
            get
            {
                string retVal = null;
                if (m_serverUpdateData != null)
                {
                    // Empty on fresh defaults; null only when the metadata could not be loaded.
                    retVal = m_serverUpdateData.LastOSVersion;
                }
                return retVal;
            }

            set
            {
                // Like the other setters, the value is persisted only by Close(true).
                if (value == null)
                {
                    throw new ArgumentNullException("value", "value is null");
                }

                if (m_serverUpdateData == null)
                {
                    throw new InvalidDataException("The private member variable m_serverUpdateData is null");
                }

                m_serverUpdateData.LastOSVersion = value;
            }
        }

        /// <summary>
        /// Locale channel that matches the TOC.
        /// </summary>
        public string LastCulture
        {
            get
            {
                string retVal = null;
                if (m_serverUpdateData != null)
                {
                    // Empty on fresh defaults; null only when the metadata could not be loaded.
                    retVal = m_serverUpdateData.LastCulture;
                }
                return retVal;
            }
            set
            {
                // Null is refused here, and the value is persisted only by Close(true).
                if (value == null)
                {
                    throw new ArgumentNullException("value", "value is null");
                }

                if (m_serverUpdateData == null)
                {
                    throw new InvalidDataException("The private member variable m_serverUpdateData is null");
                }

                m_serverUpdateData.LastCulture = value;
            }
        }

        /// <summary>
        /// Metadata container saved with BinaryFormatter through ISerializable, so each field is
        /// stored under a fixed entry name that the reading constructor matches.
        /// </summary>
        [Serializable]
        private class ServerRepositoryData : ISerializable
        {
            /// <summary>
            /// Static, so every repository instance reads and writes this one file through
            /// Serialize and Deserialize.
            /// </summary>
            private static string m_serializedBinFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\MessageCenterPlus\ServerRepository\ServerRepositoryData.db";

            /// <summary>
            /// Last-Modified time from the last successful TOC download; downloadTocFile sends it
            /// as the condition of the next unforced request.
            /// </summary>
            private DateTime? m_tocDateLastModified = null;
            public DateTime? TocLastModified
            {
                get
                {
                    return m_tocDateLastModified;
                }
                set
                {
                    m_tocDateLastModified = value;
                }
            }

            private DateTime? m_lastSuccessfulSync = null;
            public DateTime? LastSuccessfulSync
            {
                get
                {
                    return m_lastSuccessfulSync;
                }
                set
                {
                    m_lastSuccessfulSync = value;
                }
            }

            private string m_lastURL;
            public string LastURL
            {
                get
                {
                    return m_lastURL;
                }
                set
                {
                    m_lastURL = value;
                }
            }            

            private string m_lastOSVersion;
            public string LastOSVersion
            {
                get
                {
                    return m_lastOSVersion;
                }
                set
                {
                    m_lastOSVersion = value;
                }
            }

            private string m_lastCulture;
            public string LastCulture
            {
                get
                {
                    return m_lastCulture;
                }
                set
                {
                    m_lastCulture = value;
                }
            }
            
            /// <summary>
            /// Defaults used when no saved file is read: MinValue times and empty strings, so the
            /// getters of a fresh instance never return null.
            /// </summary>
            public ServerRepositoryData()
            {
                m_tocDateLastModified = DateTime.MinValue;
                m_lastSuccessfulSync = DateTime.MinValue;
                m_lastURL = "";
                m_lastOSVersion = "";
                m_lastCulture = "";
            }

            /// <summary>
            /// Walks the stored entries instead of asking for each name, so an entry that is absent
            /// leaves its field at null and unknown names are skipped; an exception is logged and
            /// stops reading the remaining entries.
            /// </summary>
            protected ServerRepositoryData(SerializationInfo info, StreamingContext context)
            {
                if(info == null)
                {
                    throw new ArgumentNullException("info");
                }

                try
                {
                    SerializationInfoEnumerator RepEnum = info.GetEnumerator();
                    while (RepEnum.MoveNext())
                    {
                        switch (RepEnum.Name)
                        {
                            case "TocDateLastModified":
                                // The value was written as a plain DateTime; unboxing a boxed
                                // DateTime to DateTime? is allowed, so this cast succeeds.
                                m_tocDateLastModified = (DateTime?)RepEnum.Value;
                                break;
                            case "LastSuccessfulSync":
                                m_lastSuccessfulSync = (DateTime?)RepEnum.Value;
                                break;
                            case "LastURL":
                                m_lastURL = (string)RepEnum.Value;
                                break;
                            case "LastOSVersion":
                                m_lastOSVersion = (string)RepEnum.Value;
                                break;
                            case "LastCulture":
                                m_lastCulture = (string)RepEnum.Value;
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLog.writeException(ex.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData ServerRepositoryData(SerializationInfo info, StreamingContext context)", ex);
                }
            }

            /// <summary>
            /// Writes the five entries the reading constructor looks for; these names must stay in
            /// step with its switch cases.
            /// </summary>
            public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                try
                {
                    info.AddValue("TocDateLastModified", m_tocDateLastModified.Value);
                    info.AddValue("LastSuccessfulSync", m_lastSuccessfulSync.Value);
                    info.AddValue("LastURL", m_lastURL);
                    info.AddValue("LastOSVersion", m_lastOSVersion);
                    info.AddValue("LastCulture", m_lastCulture);
                }
                catch (ArgumentNullException ane)
                {
                    CLog.writeException(ane.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData GetObjectData(SerializationInfo info, StreamingContext context)", ane);
                }
                catch(Exception e)
                {
                    CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData GetObjectData(SerializationInfo info, StreamingContext context)", e);
                }
            }

            /// <summary>
            /// Returns saved data, or a default instance when there is no file or it could not be
            /// read (Deserialize returns null then); null only if something here throws.
            /// </summary>
            public static ServerRepositoryData Create()
            {
                ServerRepositoryData newInstance = null;

                try
                {
                    newInstance = Deserialize();

                    if (newInstance == null)
                    {
                        newInstance = new ServerRepositoryData();
                    }
                }
                catch (Exception ex)
                {
                    CLog.writeException(ex.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData Create()", ex);
                    newInstance = null;
                }

                return newInstance;
            }

            /// <summary>
            /// Null data throws before the try; otherwise it returns true when the whole object was
            /// written, and false after logging any failure.
            /// </summary>
            public static bool Serialize(ServerRepositoryData data)
            {
                if (data == null)
                {
                    throw new ArgumentNullException("data", "The parameter data is null");                
                }

                bool retVal = false;
                FileStream fs = null;

                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(m_serializedBinFilePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(m_serializedBinFilePath));
                    }

                    // A new file is created, and an existing one is cut to zero length, so a
                    // shorter payload leaves no old bytes behind.
                    if (!File.Exists(m_serializedBinFilePath))
                    {
                        fs = new FileStream(m_serializedBinFilePath, FileMode.CreateNew);
                    }
                    else
                    {
                        fs = new FileStream(m_serializedBinFilePath, FileMode.Truncate);
                    }

                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(fs, data);

                    retVal = true;
                }
                catch (System.Runtime.Serialization.SerializationException se)
                {
                    CLog.writeException(se.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData Serialize(ServerRepositoryData data)", se, 0, null, null);
                    retVal = false;
                }
                catch (System.Exception e)
                {
                    CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData Serialize(ServerRepositoryData data)", e, 0, null, null);				
                    retVal = false;
                }
                finally
                {
                    // Closes the stream on every path, including after a failed write.
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

                return retVal;
            }

            /// <summary>
            /// Returns null when the file is absent, unreadable or holds another type, which Create
            /// turns into defaults.
            /// </summary>
            public static ServerRepositoryData Deserialize()
            {
                ServerRepositoryData retVal = null;
                FileStream fs = null;

                try
                {
                    if (File.Exists(m_serializedBinFilePath))
                    {
                        fs = new FileStream(m_serializedBinFilePath, FileMode.Open);
                        BinaryFormatter bf = new BinaryFormatter();
                        // With this binder any type other than ServerRepositoryData ends in a
                        // SerializationException, caught below as a null result.
                        bf.Binder = new ServerRepositoryDataBinder();
                        retVal = (ServerRepositoryData)bf.Deserialize(fs);
                    }
                }
                catch (System.Runtime.Serialization.SerializationException se)
                {
                    CLog.writeException(se.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData Deserialize()", se, 0, null, null);
                    retVal = null;
                }
                catch (System.Exception e)
                {
                    CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer.ServerRepositoryData Deserialize()", e);
                    retVal = null;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

                return retVal;
            }

            /// <summary>
            /// Only lets the repository data type be read back from the persisted file
            /// </summary>
            private sealed class ServerRepositoryDataBinder : SerializationBinder
            {
                /// <summary>
                /// Matches on the full type name and ignores assemblyName, so the assembly identity
                /// recorded in the file need not match the running one.
                /// </summary>
                public override Type BindToType(string assemblyName, string typeName)
                {
                    if (typeName == typeof(ServerRepositoryData).FullName)
                    {
                        return typeof(ServerRepositoryData);
                    }

                    throw new SerializationException("Unexpected type " + typeName + " in the server repository data");
                }
            }
        }

        /// <summary>
        /// Builds the HTTP user agent from the entry assembly's product name and the registry
        /// Version value; product P with value V gives "P V", a missing key or value gives "P ",
        /// and no product attribute or any error, such as having no entry assembly, gives null.
        /// </summary>
        private static string CreateUserAgentString()
        {
            string retVal = null;

            try
            {
                Assembly exeAssembly = Assembly.GetEntryAssembly();
                AssemblyProductAttribute productInfo;

                productInfo = (AssemblyProductAttribute)Attribute.GetCustomAttribute(exeAssembly, typeof(AssemblyProductAttribute));

                if (productInfo != null)
                {
                    retVal = productInfo.Product + " " + (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Message Center Plus", "Version", "");
                }
            }
            catch (Exception e)
            {
                CLog.writeException("Unexpected error generating user agent string", "CMessageRepositoryServer.CreateUserAgentString", e);
            }

            return retVal;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Downloads a collection of messages
        /// </summary>
        /// <param name="messagesToDownload">The list of messages to download</param>
        /// <returns>A list</returns>
        public ArrayList DownloadMessages(ArrayList messagesToDownload)
        {
            // Null throws before the try; inside it, failures are logged and the list built so far
            // is returned, so a caller may get a partial list, or null if the folder wipe fails
            // before the list exists.
            if (messagesToDownload == null)
            {
                throw new ArgumentNullException("messagesToDownload", "The parameter messagesToDownload is null");
            }

            ArrayList retList = null;
            CFileDownloadInfoHttp info = null;
            CFileDownloadHttp httpDownload = null;
            try
            {
                // Emptied first so the folders created by decompressLocalMessage start clean for
                // this batch.
                if (Directory.Exists(m_serverDbMsgsDir))
                {
                    Directory.Delete(m_serverDbMsgsDir, true);
                }

                retList = new ArrayList();
                // One downloader, with the user agent built once, serves every message in the
                // batch.
                httpDownload = new CFileDownloadHttp(CreateUserAgentString());

                // Returned messages are the same objects passed in, with MessagePath rewritten to
                // their unpacked folder; messages that fail are left out but keep whatever path
                // they had reached.
                foreach (CMessage msg in messagesToDownload)
                {
                    if (msg.MessagePath != null)
                    {
                        // MessagePath must be an absolute URI or a rooted file path here;
                        // otherwise the Uri constructor throws and the outer catch ends the whole
                        // batch.
                        Uri uriCheck = new Uri(msg.MessagePath);
                        if (!uriCheck.IsFile)
                        {
                            try
                            {
                                // With no internet the download is skipped and the message goes on
                                // to decompression with its remote path unchanged.
                                if (CToolsInet.IsInternetAvailable())
                                {
                                    // Downloads into the temp folder; on HTTP 200 the message path
                                    // becomes the local file.
                                    info = httpDownload.DownloadFile(new Uri(msg.MessagePath), null, m_serverDbTempDir, true);
                                
                                    if (info != null)
                                    {
                                        if (info.HttpStatus == HttpStatusCode.OK)
                                        {
                                            // set new path to local relative path
                                            msg.MessagePath = info.AbsoluteFileName;
                                        }
                                        else
                                        {
                                            // Any other status drops this message without a
                                            // decompression attempt or a log entry.
                                            continue;
                                        }
                                    }
                                }
                            }
                            catch (System.IO.IOException ioe)
                            {
                                // A download exception is logged, and the message still goes on to
                                // decompression.
                                CLog.writeException(ioe.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer DownloadMessages(ArrayList messagesToDownload)", ioe, 0, null, null);
                            }
                            catch (System.Exception e)
                            {
                                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer DownloadMessages(ArrayList messagesToDownload)", e);
                            }
                        }

                        // Only messages that pass the signature check and unpack are returned.
                        if (decompressLocalMessage(msg))
                        {
                            retList.Add(msg);
                        }
                        else
                        {
                            CLog.writeError("The Msg " + msg.Name + " could not be decompressed", "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer DownloadMessages(ArrayList messagesToDownload)");
                        }
                    }
                    else
                    {
                        CLog.writeError("The Msg path is null", "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer DownloadMessages(ArrayList messagesToDownload)");
                    }                
                }
            }
            catch (System.IO.IOException ioe)
            {
                CLog.writeException(ioe.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer DownloadMessages(ArrayList messagesToDownload)", ioe, 0, null, null);
            }
            catch (System.InvalidOperationException ioe)
            {
                CLog.writeException(ioe.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer DownloadMessages(ArrayList messagesToDownload)", ioe, 0, null, null);
            }
            catch (System.Exception e)
            {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer DownloadMessages(ArrayList messagesToDownload)", e);
            }

            return retList;
        }

        /// <summary>
        /// Persist server state and temp data to disk
        /// </summary>
        /// <param name="syncSuccessful">indicates if a synchronization occurred</param>
        /// <returns>bool indicating close was ok</returns>
        public bool Close(bool syncSuccessful)
        {
            // dataSaved starts true, so without a successful sync the result depends only on
            // folder cleanup; metadata, including the TocLastModified set by downloads, is written
            // only when syncSuccessful is true.
            bool retVal = false;
            bool dataSaved = true;
            try
            {
                if (syncSuccessful)
                {
                    dataSaved = ServerRepositoryData.Serialize(m_serverUpdateData);
                }           
				
				// clean up temp directories						
				if (Directory.Exists(m_serverDbMsgsDir))
                {
                    // Both working folders are deleted, so paths returned by DownloadMessages
                    // point to folders that no longer exist after Close.
                    Directory.Delete(m_serverDbMsgsDir, true);
                }
				
				if(Directory.Exists(m_serverDbTempDir))
				{
					Directory.Delete(m_serverDbTempDir, true);
				}
				
                retVal = dataSaved;
            }
            catch (System.IO.IOException ioe)
            {
                // A folder that cannot be deleted, such as one holding an open file, makes Close
                // return false even if the data was saved.
                CLog.writeException(ioe.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer Close(bool syncSuccessful)", ioe, 0, null, null);
                retVal = false;
            }
		    catch (System.Exception e)
		    {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer Close(bool syncSuccessful)", e);
                retVal = false;
            }

            return retVal;
        }
        
        #endregion

        #region Private Methods

        private static ArrayList createMessageList(Uri tocFilePath)
        {
            // A null path or missing file throws before the try, so these reach Load's catch;
            // parser failures are logged and give null.
            if (tocFilePath == null)
            {
                throw new ArgumentNullException("tocFilePath", "The parameter tocFilePath is null");
            }

            if (!System.IO.File.Exists(tocFilePath.LocalPath))
            {
                throw new System.IO.FileNotFoundException("The file " + tocFilePath.AbsolutePath + " does not exsist");
            }
            
            CTocFileParser cp = null;
            ArrayList retList = null;
            try
            {
                cp = new CTocFileParser(tocFilePath.LocalPath);
                // Null from the parser is logged and passed on, so Load sets m_MessageList to null
                // and returns null rather than the earlier list.
                retList = cp.ParseMessages();   

                if (retList == null)
                {
                    // means that some problem reading file
                    CLog.writeError("No messages were parsed from the TOC file " + tocFilePath.AbsolutePath); 
                }
            }
            catch (System.Exception e)
            {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer createMessageList(Uri tocFilePath)", e);
                retList = null;
            }

            return retList;
        }

        private Uri downloadTocFile(Uri tocFilePath, bool force)
        {
            // Returns the local path of a freshly downloaded TOC, or null otherwise;
            // m_tocDownloadStatus records why, except when no internet is available, which leaves
            // the status unchanged.
            if (tocFilePath == null)
            {
                throw new ArgumentNullException("tocFilePath", "The parameter tocFilePath is null");
            }

            Uri retVal = null;
            CFileDownloadHttp httpDownload = null;
            CFileDownloadInfoHttp info = null;
            try
            {
                httpDownload = new CFileDownloadHttp(CreateUserAgentString());
			    if(CToolsInet.IsInternetAvailable())
			    {
				    DateTime? lastModifiedTime = null;
				    // Unforced requests pass the saved Last-Modified time, matching the Not
				    // Modified branch below; forced ones pass null to fetch unconditionally.
				    if (!force)
				    {
					    lastModifiedTime = m_serverUpdateData.TocLastModified;
				    }

				    info = httpDownload.DownloadFile(tocFilePath, lastModifiedTime, m_serverDbTempDir, true);
				    // A null info or one without an HTTP status counts as a failed download.
				    if (info != null && info.HttpStatus == HttpStatusCode.OK)
				    {
					    m_tocDownloadStatus = TocDownloadStatusValues.DownloadSuccess;
					    // The new Last-Modified time stays in memory until Close(true) runs, so
					    // after a sync that is not closed as successful the next run compares
					    // against the older time.
					    m_serverUpdateData.TocLastModified = info.DateLastModified;                                             
					    retVal = new Uri(info.AbsoluteFileName);
				    }
				    else if(info != null && info.HttpStatus == HttpStatusCode.NotModified)
				    {
					    // Not Modified returns null, and Load then hands back the list it parsed
					    // before.
					    m_tocDownloadStatus = TocDownloadStatusValues.NotDownloaded;
				    }
				    else
				    {
					    // Other statuses and a null info also return null, so Load again reuses
					    // its earlier list; this status is what separates the two cases.
					    m_tocDownloadStatus = TocDownloadStatusValues.DownloadFail;
				    }
			    }
            }
            catch (System.ArgumentNullException ane)
            {
                CLog.writeException(ane.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer downloadTocFile(Uri tocFilePath, ref bool force)", ane, 0, null, null);
                retVal = null;
            }
		    catch (System.Exception e)
		    {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer downloadTocFile(Uri tocFilePath, ref bool force)", e);
                retVal = null;
            }

            return retVal;
        }

        private bool decompressLocalMessage(CMessage msg)
        {
            // Null throws before the try; every later failure is logged and gives false.
            if (msg == null)
            {
                throw new ArgumentNullException("msg", "The parameter msg is null");                
            }

            bool retVal = false;
            CDecompressionAddIn decompress = null;
            try
            {				
                CFileSignedBinaryEvritra file = null;			
			
                // The signature is checked before unpacking; a file that fails it is deleted, and
                // the message counts as failed.
                file = new CFileSignedBinaryEvritra(msg.MessagePath);					
                if (file.verify())
                {
				    // The factory picks the add-in from the file path; null means none fits, and
				    // the result stays false.
				    decompress = this.m_decompressionAddInFactory.GetDecompressionAddIn(msg.MessagePath);
                    if (decompress != null)
                    {                    
                        FileInfo dirPath = new FileInfo(msg.MessagePath);            
                        // Each message unpacks into a folder named after its file, so temp\m1.bin
                        // unpacks into Messages\m1.bin, and that folder becomes the new
                        // MessagePath.
                        System.IO.Directory.CreateDirectory(m_serverDbMsgsDir + "\\" + dirPath.Name);
                        if (decompress.Decompress(msg.MessagePath, m_serverDbMsgsDir + "\\" + dirPath.Name))
                        {
                            msg.MessagePath = m_serverDbMsgsDir + "\\" + dirPath.Name;
                            retVal = true;
                        }
                    }
                }
                else
                {					
				    CLog.writeError("The file " + msg.MessagePath + " does not have a Evritra Digital Signature. The file will be deleted", "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer decompressLocalMessage(CMessage msg)");
                    if ((msg.MessagePath != null) && (System.IO.File.Exists(msg.MessagePath)))
                    {
                        System.IO.File.Delete(msg.MessagePath);
                    }
                }					
            }	
            catch (System.ArgumentNullException ane)
            {
                CLog.writeException(ane.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer decompressLocalMessage(CMessage msg)", ane, 0, null, null);
                retVal = false;
            }   
		    catch (System.Exception e)
		    {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer decompressLocalMessage(CMessage msg)", e);
                retVal = false;
            }

            return retVal;            
        }

        private Uri decompressTocFile(Uri pathToFile)
        {
            // A null or missing input throws before the try and reaches Load's catch; later
            // failures give null.
            if (pathToFile == null)
            {
                throw new ArgumentNullException("pathToFile", "The parameter pathToFile is null");
            }

            if (!System.IO.File.Exists(pathToFile.LocalPath))
            {
                throw new System.IO.FileNotFoundException("The file " + pathToFile.LocalPath + " does not exsist");
            }

            Uri retVal = null;
            try
            {				
                CFileSignedBinaryEvritra file = null;			
			    file = new CFileSignedBinaryEvritra(pathToFile.LocalPath);

                // An unsigned TOC is deleted, and the result is null.
                if (file.verify())
                {
				    CDecompressionAddIn decompress = null;
				    decompress = this.m_decompressionAddInFactory.GetDecompressionAddIn(pathToFile.LocalPath);
				    if (decompress != null)
                    {
                        if(!System.IO.Directory.Exists(m_serverDbTempDir))
			            {
                            System.IO.Directory.CreateDirectory(m_serverDbTempDir);
			            }
                        
                        // Unpacks next to the TOC itself and expects an XML with the same base
                        // name, so temp\toc.bin must yield temp\toc.xml; without it the result is
                        // null even if decompression reported success.
                        if (decompress.Decompress(pathToFile.LocalPath, System.IO.Path.GetDirectoryName(pathToFile.LocalPath)))
                        {
                            if (System.IO.File.Exists(System.IO.Path.ChangeExtension(pathToFile.LocalPath, ".xml")))
                            {
                                retVal = new Uri(System.IO.Path.ChangeExtension(pathToFile.LocalPath, ".xml"));
                            }
                        }
                    }				
                }
                else
                {					
				    CLog.writeError("The file " + pathToFile.LocalPath + " does not have a Evritra Digital Signature. The file will be deleted", "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer decompressTocFile(Uri pathToFile)");
                    System.IO.File.Delete(pathToFile.LocalPath);
                }					
            }		
		    catch (System.Exception e)
		    {
                CLog.writeException(e.Message, "Evritra.MCP.Core.MessageRepository.CMessageRepositoryServer decompressTocFile(Uri pathToFile)", e);
                retVal = null;
            }

            return retVal;
        }

        private static string DeterminePath(Uri uri, string relativePath)
        {
            // Trimming slashes and backslashes from both ends stops a leading separator from
            // pointing the URI at the server root, or from making Path.Combine drop the TOC
            // directory.
            char[] charsToTrim = { '\\', '/' };
            Uri test;
            // Entries that already form an absolute URI are used unchanged.
            if (Uri.TryCreate(relativePath, UriKind.Absolute, out test))
            {
                return relativePath;
            }
            if (!uri.IsFile)
            {
                if (Uri.TryCreate(uri, relativePath.Trim(charsToTrim), out test))
                {
                    return test.AbsoluteUri;
                }
            }
            else
            {
                // A local TOC uses its own directory: C:\data\toc.bin with entry m1.bin gives
                // C:\data\m1.bin.
                return Path.Combine(Path.GetDirectoryName(uri.LocalPath), relativePath.Trim(charsToTrim));
            }
			// Reached only when a remote base and the entry cannot be combined; the entry is
			// returned as given.
			return relativePath;
        }

		/// <summary>
        /// Gets the status of the TOC download.
		/// </summary>
        public TocDownloadStatusValues TocDownloadStatus
		{
			// Load returns the earlier list both when the TOC is unchanged and when its download
			// fails; this value tells the two apart.
			get
            {
                return m_tocDownloadStatus;
            }			
		}
        #endregion
    }
}
