/*
 * Holds one message's settings (name, type, dates, counts, targeting lists, log settings, file
 * list and per-user policies) and gives copy-in and copy-out access to them, value comparison and
 * custom serialization. The list fields are read and written through Retrieve and Set methods that
 * build fresh ArrayLists, so callers do not receive the internal lists; AddPolicy is the exception
 * and stores the policy it is handed. Policies are found by user name compared without case, and
 * GetPolicy creates and stores an empty entry for a user it does not know. GetObjectData writes
 * each field under a string key and the protected constructor reads the same keys back, so a key
 * has to change in both places together. The list and policy methods catch exceptions, log them
 * through CLog and report failure by returning false or null.
 */
using System;
using System.Collections;
using System.Globalization;
using Evritra.TVT.Core.Logging;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Evritra.MCP.Core.Message
{
    /// <summary>
    /// Message class contains all data associated with a Message and provide methods to streamline Message operations
    /// </summary>
	[Serializable]
    public class CMessage : System.Runtime.Serialization.ISerializable {
        /// <summary>
        /// Ordinal, case-insensitive match used for user names and for entries of string lists. Two
        /// nulls compare as 0 and so match; String.Compare orders null before any string, so null
        /// never matches a non-null value.
        /// </summary>
        private static bool EqualsIgnoreCase(string str1, string str2) {
            return (0 == String.Compare(str1, str2, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Set to System and DontCare by the parameterless constructor; both are part of the ==
        /// comparison.
        /// </summary>
        private MessageTypes m_MessageType;
        private FormFactors m_FormFactor;

        //Mandatory fields
        private string m_MessageName;

        //Optional fields
        private string m_MessagePath;
        /// <summary>
        /// Relevancy and log category start as empty strings in the parameterless constructor and
        /// are compared case-sensitively by ==.
        /// </summary>
        private string m_Relevancy;
        private string m_Log;
        private LogLevel m_LogLevel;
        /// <summary>
        /// Holds CultureInfo objects; == compares it with the other message's list as an unordered
        /// set through CompareLists.
        /// </summary>
        private ArrayList m_Cultures;
        /// <summary>
        /// Machine type and platform lists hold strings that == compares as sets, ignoring case.
        /// </summary>
        private ArrayList m_MachineTypeModels;
        private ArrayList m_Platforms;
        /// <summary>
        /// Holds CMessageFileInfo objects. The parameterless constructor leaves it null, so it
        /// stays null until SetMessageFiles or the copy constructor supplies a list. It is not part
        /// of ==.
        /// </summary>
        private ArrayList m_ListofFiles;

        //Dates
        private DateTime? m_MetadataLastModified;
        /// <summary>
        /// A null date means the value was never set; == treats two nulls as equal and a null and a
        /// set date as different.
        /// </summary>
        private DateTime? m_ContentsLastModified;
        private DateTime? m_ActivationDate;
        private DateTime? m_ExpirationDate;

        //Counts
        private short? m_Repeat;
        /// <summary>
        /// Null means no count was given; any short value, including zero or a negative one, is
        /// stored exactly as given.
        /// </summary>
        private short? m_Frequency;

        //internal use only
        private bool m_bTest;
        private bool m_bOffline;
        private bool m_Recycle;
        private bool m_HideDoNotShow;
        private bool m_bTrumpDDNI;
        /// <summary>
        /// Holds CMessagePolicy objects. AddPolicy and GetPolicy search by user name before adding,
        /// so they never add a second entry for a name already present. SetPolicies copies whatever
        /// list it gets, repeated names included.
        /// </summary>
        private ArrayList m_Policy;
        /// <summary>
        /// A byte, so the priority always lies between 0 and 255.
        /// </summary>
        private byte m_bytePriority;

        //special use user field
        public static readonly string McpUser = "$EvritraMcpUser$";

        //comparison operators
        public static bool operator ==(CMessage op1, CMessage op2) {
            // Starts true so that two null operands come out equal; it only becomes false on a
            // mismatch below.
            bool equal = true;

            // True when both operands are null or both are non-null. The casts to object make
            // these reference checks; without them the check would call this operator again and
            // recurse without end.
            if (((object)op1 == null) == ((object)op2 == null)) {
                if ((object)op1 != null) {
                    // Scalar fields are compared with ==: strings by value and with case, and
                    // nullable dates and counts are equal when both are null or both hold the same
                    // value. m_MessagePath, m_ListofFiles and m_Policy take no part, so two
                    // messages differing only there are equal.
                    if (op1.m_MessageName == op2.m_MessageName &&
                        op1.m_MetadataLastModified == op2.m_MetadataLastModified &&
                        op1.m_ContentsLastModified == op2.m_ContentsLastModified &&
                        op1.m_MessageType == op2.m_MessageType &&
                        op1.m_ActivationDate == op2.m_ActivationDate &&
                        op1.m_ExpirationDate == op2.m_ExpirationDate &&
                        op1.m_bOffline == op2.m_bOffline &&
                        op1.m_Frequency == op2.m_Frequency &&
                        op1.m_Repeat == op2.m_Repeat &&
                        op1.m_bytePriority == op2.m_bytePriority &&
                        op1.m_FormFactor == op2.m_FormFactor &&
                        op1.m_Relevancy == op2.m_Relevancy &&
                        op1.m_Log == op2.m_Log &&
                        op1.m_LogLevel == op2.m_LogLevel &&
                        op1.m_Recycle == op2.m_Recycle &&
                        op1.m_HideDoNotShow == op2.m_HideDoNotShow &&
                        op1.m_bTest == op2.m_bTest &&
                        op1.m_bTrumpDDNI == op2.m_bTrumpDDNI) {
                        //compare class ArrayList member variables
                        if (equal) {
                            // The lists compare as sets: order and repeated entries do not matter,
                            // and a null list equals an empty one.
                            equal = CompareLists(op1.m_Cultures, op2.m_Cultures, typeof(CultureInfo));
                        }

                        if (equal) {
                            // Machine type strings ignore case here, so {"ABC"} equals {"abc"}
                            // even though Name itself is compared with case above.
                            equal = CompareLists(op1.m_MachineTypeModels, op2.m_MachineTypeModels, typeof(string));
                        }

                        if (equal) {
                            equal = CompareLists(op1.m_Platforms, op2.m_Platforms, typeof(string));
                        }

                    } else {
                        // Any scalar mismatch skips the list comparisons entirely.
                        equal = false;
                    }
                }
            } else {
                // Exactly one operand is null, so the two cannot be equal.
                equal = false;
            }

            return equal;
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators always give opposite answers for the
        /// same operands.
        /// </summary>
        public static bool operator !=(CMessage op1, CMessage op2) {
            bool unequal = true;
            if (op1 == op2) {
                unequal = false;
            }

            return unequal;
        }

        //Properties

        /// <summary>
        /// Gets or sets message expiration date.
        /// </summary>
        public DateTime? Expires {
            get {
                if (!m_ExpirationDate.HasValue) {
                    return null;
                }
                return m_ExpirationDate.Value;
            }
            // Accepts null to clear the expiration. Nothing here checks the value against the
            // activation date.
            set {
                m_ExpirationDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the last modified date for metadata file.
        /// </summary>
        public DateTime? MetadataLastModified {
            get {
                if (!m_MetadataLastModified.HasValue) {
                    return null;
                }
                return m_MetadataLastModified.Value;
            }
            set {
                m_MetadataLastModified = value;
            }
        }

        /// <summary>
        /// Gets or sets the last modified date for message content files.
        /// </summary>
        public DateTime? ContentsLastModified {
            get {
                if (!m_ContentsLastModified.HasValue) {
                    return null;
                }
                return m_ContentsLastModified.Value;
            }
            set {
                m_ContentsLastModified = value;
            }
        }

        /// <summary>
        /// Gets or sets the date when agent can start to accept message and display it.
        /// </summary>
        public DateTime? Activate {
            get {
                if (!m_ActivationDate.HasValue) {
                    return null;
                }
                return m_ActivationDate.Value;
            }
            // Stored as given; no ordering against Expires is enforced here.
            set {
                m_ActivationDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the name for message. Message name is identifier for message.
        /// Name of message is directory name for the corresponding message.
        /// </summary>
        public string Name {
            get {
                return m_MessageName;
            }
            // Stored as given, null included. Both Equals and == compare this value
            // case-sensitively, so "Msg" and "msg" are different messages.
            set {
                m_MessageName = value;
            }
        }

        /// <summary>
        /// Gets or sets the message type.
        /// </summary>
        public MessageTypes Type {
            get {
                return m_MessageType;
            }
            set {
                m_MessageType = value;
            }
        }

        /// <summary>
        /// Gets or sets whether this is a test message.
        /// </summary>
        public bool Test {
            get {
                return m_bTest;
            }
            set {
                m_bTest = value;
            }
        }

        /// <summary>
        /// Gets or sets the targeting form factor of message.
        /// </summary>
        public FormFactors FormFactor {
            get {
                return m_FormFactor;
            }
            set {
                m_FormFactor = value;
            }
        }

        /// <summary>
        /// Gets or sets the criteria to select recommendations.
        /// </summary>
        public string Relevancy {
            get {
                return m_Relevancy;
            }

            set {
                m_Relevancy = value;
            }
        }

        /// <summary>
        /// Get or set the priority number, this number defines how important a message is: higher the number higher the priority.
        /// </summary>
        public byte Priority {
            get {
                return m_bytePriority;
            }

            // Any byte is accepted; there is no further range check.
            set {
                m_bytePriority = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to repeat showing the message and how many times to repeat.
        /// </summary>
        public short? Repeat {
            get {
                if (!m_Repeat.HasValue) {
                    return null;
                }
                return m_Repeat.Value;
            }
            set {
                // Null means no repeat count was set; zero is stored as a real value, distinct
                // from null.
                m_Repeat = value;
            }
        }

        /// <summary>
        /// Gets or sets frequency for dispatching the message.
        /// </summary>
        public short? Frequency {
            get {
                if (!m_Frequency.HasValue) {
                    return null;
                }
                return m_Frequency.Value;
            }
            set {
                // As with Repeat, null and zero are kept distinct.
                m_Frequency = value;
            }
        }

        /// <summary>
        /// Gets or sets whether message should be deactivated on close event.
        /// </summary>
        public bool Recycle {
            get {
                return m_Recycle;
            }
            set {
                m_Recycle = value;
            }
        }

        /// <summary>
        /// Gets or sets whether hide "do not show this message again" on message.
        /// </summary>
        public bool HideDoNotShow {
            get {
                return m_HideDoNotShow;
            }
            set {
                m_HideDoNotShow = value;
            }
        }

        /// <summary>
        /// Gets or sets the log category
        /// </summary>
        public string Log {
            get {
                return m_Log;
            }
            set {
                m_Log = value;
            }
        }

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        public LogLevel LogLevel {
            get {
                return m_LogLevel;
            }
            set {
                m_LogLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the message path.
        /// </summary>
        public string MessagePath {
            get {
                return m_MessagePath;
            }
            set {
                m_MessagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets whether this message be dispatched when it's created for offline mode.
        /// </summary>
        public bool Offline {
            get {
                return m_bOffline;
            }
            set {
                // The parameterless constructor sets this to true, while the serialization
                // constructor leaves it false when its key is absent.
                m_bOffline = value;
            }
        }

		/// <summary>
		/// Like the other flags, it is carried by the copy constructor, compared by == and written
		/// and read by serialization.
		/// </summary>
		public bool TrumpDDNI {
			get {
				return m_bTrumpDDNI;
			}
			set {
				m_bTrumpDDNI = value;
			}
		}

        /// <summary>
        /// Retrieves the list of file objects associated with the message.
        /// </summary>
        /// <returns>Returns ArrayList of CMessageFileInfo if success or null otherwise.</returns>
        public ArrayList RetrieveMessageFiles() {
            // Stays null when no file list is set, so a caller can tell "no list" (null) from
            // "empty list".
            ArrayList arrFilesCopy = null;

            try {
                if (m_ListofFiles != null) {
                    arrFilesCopy = new ArrayList();
                    foreach (CMessageFileInfo fileInfo in m_ListofFiles) {
                        // Each entry goes through the CMessageFileInfo copy constructor into a new
                        // list, so the caller never holds this message's list.
                        arrFilesCopy.Add(new CMessageFileInfo(fileInfo));
                    }
                }
            } catch (NotSupportedException noSupportExp) {
                // A caught exception is logged, and whatever arrFilesCopy holds at that point is
                // returned.
                CLog.writeException("NotSupportedException", "RetrieveMessageFiles", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "GetMessageFiles", exp);
            }

            return arrFilesCopy;
        }

        /// <summary>
        /// Sets the message files.
        /// </summary>
        /// <param name="files">List of files in form of CMessageFileInfo.</param>
        /// <returns>True if success or false otherwise.</returns>
        public bool SetMessageFiles(ArrayList files) {
            // Becomes true only when the try block finishes, so false means an exception was
            // caught and logged.
            bool status = false;

            try {
                if (files == null) {
                    // Null clears the list, so a later RetrieveMessageFiles returns null and not
                    // an empty list.
                    m_ListofFiles = null;
                } else {
                    if (this.m_ListofFiles == null) {
                        m_ListofFiles = new ArrayList();
                    } else {
                        // The existing list is reused, so it is cleared first and the new entries
                        // replace the old ones instead of adding to them.
                        m_ListofFiles.Clear();
                    }

                    // An element that is not a CMessageFileInfo makes the foreach cast throw
                    // InvalidCastException. It is caught below and false is returned, with the
                    // list already cleared and only the earlier entries copied in.
                    foreach (CMessageFileInfo fileInfo in files) {
                        m_ListofFiles.Add(new CMessageFileInfo(fileInfo));
                    }
                }

                status = true;                
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "SetMessageFiles", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "SetMessageFiles", exp);
            }

          
            return status;
        }

        /// <summary>
        /// Gets the AC message's Machine Types & Models.
        /// </summary>
        /// <returns>ArrayList containing list of machine type & model if success or null otherwise.</returns>
        public ArrayList RetrieveMTM() {
            // Null when no list is set; otherwise a new ArrayList that the caller may change
            // freely.
            ArrayList arlMTMCopy = null;

            try {
                if (m_MachineTypeModels != null) {
                    arlMTMCopy = new ArrayList();
                    foreach (string strMTM in m_MachineTypeModels) {
                        // String.Clone returns the same instance, so the new list holds the same
                        // immutable strings; only the list object is new.
                        arlMTMCopy.Add(strMTM.Clone());
                    }
                }
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "GetMTM", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "GetMTM", exp);
            }

            return arlMTMCopy;
        }

        /// <summary>
        /// Sets the AC message's Machine Types & Models.
        /// </summary>
        /// <param name="MachineTypeModels">List of machine types and models of MTM type.</param>
        /// <returns>True if success or false otherwise.</returns>
        public bool SetMTM(ArrayList MachineTypeModels) {
            bool status = false;

            try {
                // A null argument clears the list to null, while an empty ArrayList leaves an
                // empty list, and == treats the two alike.
                if (MachineTypeModels != null) {
                    if (m_MachineTypeModels == null) {
                        m_MachineTypeModels = new ArrayList();
                    } else {
                        m_MachineTypeModels.Clear();
                    }
                    foreach (string strMTM in MachineTypeModels) {
                        // A null element makes Clone throw NullReferenceException. It is logged
                        // and false is returned, and the entries copied before it stay in place.
                        m_MachineTypeModels.Add(strMTM.Clone());
                    }
                } else {
                    m_MachineTypeModels = null;
                }

                status = true;
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "SetMTM", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "SetMTM", exp);
            }

            return status;
        }

        /// <summary>
        /// Gets the AC message's Platforms. 
        /// </summary>
        /// <returns>List of platform ids if success or null otherwise.</returns>
        public ArrayList RetrievePlatforms() {
            // Same pattern as RetrieveMTM: null when unset, otherwise a new list holding the same
            // string instances.
            ArrayList arlPlatformCopy = null;

            try {
                if (m_Platforms != null) {
                    arlPlatformCopy = new ArrayList();
                    foreach (string strPlatform in m_Platforms) {
                        arlPlatformCopy.Add(strPlatform.Clone());
                    }
                }
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "GetPlatforms", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "GetPlatforms", exp);
            }

            return arlPlatformCopy;

        }

        /// <summary>
        /// Sets the AC message's Platforms. 
        /// </summary>
        /// <param name="Platforms">List of platform ids.</param>
        /// <returns>True if success or false otherwise.</returns>
        public bool SetPlatforms(ArrayList Platforms) {
            // False is returned only after a caught exception; a null argument is a success that
            // clears the list.
            bool status = false;

            try {
                if (Platforms != null) {
                    if (m_Platforms == null) {
                        m_Platforms = new ArrayList();
                    } else {
                        // Clearing before the copy makes the new platforms replace the old set;
                        // the source list is never kept.
                        m_Platforms.Clear();
                    }

                    foreach (string strPlatform in Platforms) {
                        m_Platforms.Add(strPlatform.Clone());
                    }
                } else {
                    m_Platforms = null;
                }

                status = true;
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "SetPlatforms", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "SetPlatforms", exp);
            }

            return status;

        }

        /// <summary>
        /// Gets the AC message's Locales.
        /// </summary>
        /// <returns>ArrayList of culture info's containing locales of message if success or null otherwise.</returns>
        public ArrayList RetrieveCultures() {
            // Null when no culture list is set; otherwise a new list of culture copies.
            ArrayList cultureCopy = null;

            try {
                if (m_Cultures != null) {
                    cultureCopy = new ArrayList();
                    foreach (CultureInfo cultureInfo in m_Cultures) {
                        // CultureInfo.Clone returns a separate, writable CultureInfo, so changing
                        // a returned culture's formats leaves the stored one unchanged.
                        cultureCopy.Add(cultureInfo.Clone());
                    }
                }
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "RetrieveCultures", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "GetCultures", exp);
            }

            return cultureCopy;
        }

        /// <summary>
        /// Sets the Locales of Message.
        /// </summary>
        /// <param name="cultures">ArrayList of culture info's containing the Locale information.</param>
        /// <returns>True for success or false otherwise.</returns>
        public bool SetCultures(ArrayList cultures) {
            // Same replace-or-clear logic as SetPlatforms, applied to CultureInfo elements.
            bool status = false;

            try {
                if (cultures != null) {
                    if (m_Cultures == null) {
                        m_Cultures = new ArrayList();
                    } else {
                        m_Cultures.Clear();
                    }

                    foreach (CultureInfo cultureInfo in cultures) {
                        // Each culture is cloned on the way in, so later changes to the caller's
                        // CultureInfo objects do not reach this message.
                        m_Cultures.Add(cultureInfo.Clone());
                    }
                } else {
                    m_Cultures = null;
                }

                status = true;
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "SetCultures", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "SetCultures", exp);
            }

            return status;
        }

        /// <summary>
        /// Contructor of CMessage
        /// </summary>
        public CMessage() {
            // A new message is a System message with no form factor preference and an empty name.
            // The string fields start empty, not null, so == and Equals compare empty strings on a
            // fresh instance.
            m_MessageType = MessageTypes.System;
            m_FormFactor = FormFactors.DontCare;
            m_MessageName = "";
            m_MessagePath = "";
            // All lists except the file list start empty, not null, so the Retrieve methods return
            // empty lists for a new message, while RetrieveMessageFiles returns null.
            m_MachineTypeModels = new ArrayList();
            m_Platforms = new ArrayList();
            m_Relevancy = "";
            m_Log = "";
            // The log level defaults to Error.
            m_LogLevel = LogLevel.Error;
            m_Cultures = new ArrayList();
            m_Policy = new ArrayList();
            // Offline defaults to true; the other flags keep the bool default of false.
            m_bOffline = true;
        }

        /// <summary>
        /// Copy constructor of CMessage 
        /// </summary>
        /// <param name="message">Source message whose copy is to be made.</param>
        public CMessage(CMessage message) {
            // A null source is logged before ArgumentNullException is thrown, and no field is
            // assigned.
            if (message == null) {
                CLog.writeError("Null parameter: message", "CMessage copy contructor");
                throw new ArgumentNullException("message", "CMessage");
            }

            // Scalars and strings are copied by assignment; strings are immutable and nullable
            // values are copied by value, so no later call can change them through the source.
            m_MessageName = message.m_MessageName;

            //Dates
            m_MetadataLastModified =message.m_MetadataLastModified;
            m_ContentsLastModified = message.m_ContentsLastModified;
            m_ActivationDate = message.m_ActivationDate;
            m_bTest = message.m_bTest;
            m_bOffline = message.m_bOffline;
            m_ExpirationDate = message.m_ExpirationDate;

            //Others
            m_Frequency = message.m_Frequency;
            m_MessagePath = message.m_MessagePath;
            m_MessageType = message.m_MessageType;
            m_Repeat = message.m_Repeat;
            m_bytePriority = message.m_bytePriority;
            m_FormFactor = message.m_FormFactor;
            m_Relevancy = message.m_Relevancy;
            m_Log = message.m_Log;
            m_LogLevel = message.m_LogLevel;
            m_Recycle = message.m_Recycle;
            m_HideDoNotShow = message.m_HideDoNotShow;
            m_bTrumpDDNI = message.m_bTrumpDDNI;

            // Array Lists
            if (message.m_Cultures != null) {
                // A null list in the source stays null here, which keeps the difference between
                // null and empty.
                m_Cultures = new ArrayList();
                foreach (CultureInfo cultureInfo in message.m_Cultures) {
                    m_Cultures.Add(cultureInfo.Clone());
                }
            } else {
                m_Cultures = null;
            }

            if (message.m_MachineTypeModels != null) {
                // Machine type and platform strings are cloned into new lists the same way SetMTM
                // and SetPlatforms do.
                m_MachineTypeModels = new ArrayList();
                foreach (string strMTM in message.m_MachineTypeModels) {
                    m_MachineTypeModels.Add(strMTM.Clone());
                }
            } else {
                m_MachineTypeModels = null;
            }

            if (message.m_Platforms != null) {
                m_Platforms = new ArrayList();
                foreach (string strPlatform in message.m_Platforms) {
                    m_Platforms.Add(strPlatform.Clone());
                }
            } else {
                m_Platforms = null;
            }

            if (message.m_ListofFiles != null) {
                // Files and policies are rebuilt with their copy constructors inside new lists, so
                // adding to or clearing either list on one message does not change the other.
                m_ListofFiles = new ArrayList();
                foreach (CMessageFileInfo fileInfo in message.m_ListofFiles) {
                    m_ListofFiles.Add(new CMessageFileInfo(fileInfo));
                }
            } else {
                m_ListofFiles = null;
            }

            if (message.m_Policy != null) {
                m_Policy = new ArrayList();
                foreach (CMessagePolicy policy in message.m_Policy) {
                    m_Policy.Add(new CMessagePolicy(policy));
                }
            } else {
                m_Policy = null;
            }
        }

        /// <summary>
        /// Method required to support the ISerializable interface. This method is called on serialization.
        /// </summary>
        /// <param name="info">SerializationInfo class.</param>
        /// <param name="context">StreamingContext class.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Reached by the formatter during serialization; the LinkDemand above requires the
            // direct caller to hold the SerializationFormatter permission.
            try {
                if (info != null) {
                    //Mandatory Fields
                    info.AddValue("m_MessageName", m_MessageName);

                    // Dates
                    info.AddValue("m_MetadataLastModified", m_MetadataLastModified);
                    info.AddValue("m_ContentsLastModified", m_ContentsLastModified);
                    info.AddValue("m_ActivationDate", m_ActivationDate);
                    info.AddValue("m_bTest", m_bTest);
                    info.AddValue("m_bOffline", m_bOffline);
                    // Lists are added as the ArrayList objects themselves. The formatter then
                    // serializes their elements, which therefore have to be serializable types.
                    info.AddValue("m_Cultures", m_Cultures);

                    //Counts
                    info.AddValue("m_ExpirationDate", m_ExpirationDate);
                    info.AddValue("m_Frequency", m_Frequency);
                    info.AddValue("m_MessagePath", m_MessagePath);
                    // Each key has to match a case label in the serialization constructor
                    // character for character, so this key and "m_Platfom" below can only be
                    // respelled on both sides together.
                    info.AddValue("m_MachineTypeModel", m_MachineTypeModels);
                    info.AddValue("m_MessageType", m_MessageType);
                    info.AddValue("m_Platfom", m_Platforms);
                    info.AddValue("m_Repeat", m_Repeat);
                    info.AddValue("m_bytePriority", m_bytePriority);
                    // Policies are written as the live list, together with every CMessagePolicy in
                    // it.
                    info.AddValue("m_Policy", m_Policy);


                    // Internal use properties
                    info.AddValue("m_FormFactor", m_FormFactor);
                    info.AddValue("m_Relevancy", m_Relevancy);
                    info.AddValue("m_Log", m_Log);
                    info.AddValue("m_LogLevel", m_LogLevel);
                    info.AddValue("m_Recycle", m_Recycle);
                    info.AddValue("m_HideDoNotShow", m_HideDoNotShow);
                    info.AddValue("m_ListofFiles", m_ListofFiles);
                    info.AddValue("m_bTrumpDDNI", m_bTrumpDDNI);
                } else {
                    CLog.writeError("Null parameter: info", "CMessage.GetObjectData");
                    throw new ArgumentNullException("info", "CMessage.GetObjectData");
                }
            } catch (ArgumentNullException argNullException) {
                CLog.writeException("ArgumentNullException", "GetObjectData", argNullException);
            } catch (InvalidCastException invalidCastExp) {
                CLog.writeException("InvalidCastException", "GetObjectData", invalidCastExp);
            } catch (SerializationException serializeExp) {
                CLog.writeException("SerializationException", "GetObjectData", serializeExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "GetObjectData", exp);
            }
        }

        /// <summary>
        /// Add/Update a Policy object to m_policy list
        /// </summary>
        public bool AddPolicy(CMessagePolicy policy) {
            // Becomes true when a new policy is added or an existing one is updated successfully.
            bool bSuccess = false;

            try {
                if (policy != null) {
                    bool bFound = false;
                    string strErrorInfo;

                    // Searches by user name, ignoring case. A match is updated in place through
                    // UpdatePolicy rather than replaced, so no second entry for that user is
                    // created and the list order is kept.
                    foreach (CMessagePolicy messagePolicy in m_Policy) {
                        if (EqualsIgnoreCase(policy.UserName, messagePolicy.UserName)) {
                            bFound = true;

                            // A reported UpdatePolicy failure is logged and the result stays
                            // false; the loop stops at the first match either way.
                            if (messagePolicy.UpdatePolicy(policy)) {
                                bSuccess = true;
                            } else {
                                strErrorInfo = "UpdatePolicy failed";
                                CLog.writeError(strErrorInfo, "AddPolicy");
                            }
                            break;
                        }
                    }

                    if (!bFound) {
                        // The given object itself is stored, not a copy. Unlike SetPolicies, later
                        // changes the caller makes to it are seen by this message.
                        m_Policy.Add(policy);
                        bSuccess = true;
                    }
                } else {
                    CLog.writeError("Null parameter: policy", "AddPolicy");
                    throw new ArgumentNullException("policy", "CMessage.AddPolicy");
                }
            } catch (Exception exp) {
                CLog.writeException("Exception", "AddPolicy", exp);
            }

            return bSuccess;
        }

        /// <summary>
        /// Resetting a specific user's policy 
        /// </summary>
        public bool ResetPolicy(string userName) {
            bool bSuccess = false;

            try {
                if (userName != null) {
                    // Only read on the failure path, to build the log text.
                    string strErrorInfo;
                    bool bReset = true;

                    // Only the first policy whose name matches is reset. The method returns true
                    // even when no user matches, and false when Reset reports failure.
                    foreach (CMessagePolicy messagePolicy in m_Policy) {
                        if (EqualsIgnoreCase(messagePolicy.UserName, userName)) {
                            if (!messagePolicy.Reset()) {
                                strErrorInfo = "ResetPolicy failed for user " + userName;
                                CLog.writeError(strErrorInfo, "ResetPolicy");
                                bReset = false;
                            }

                            break;
                        }
                    }

                    bSuccess = bReset;
                } else {
                    CLog.writeError("Null parameter: userName", "CMessage.ResetPolicy");
                    throw new ArgumentNullException("userName", "CMessage.ResetPolicy");
                }
            } catch (Exception exp) {
                CLog.writeException("Exception", "ResetPolicy for user", exp);
            }

            return bSuccess;
        }

        /// <summary>
        /// Resetting all users' policies
        /// </summary>
        public bool ResetPolicy() {
            // Starts false so that an exception thrown during the loop makes the method return
            // false.
            bool bSuccess = false;

            try {
                string strErrorInfo;
                // With no policies the loop does nothing and the result is true.
                bool bAllReset = true;

                // A policy whose Reset fails is logged and the rest are still reset; the result
                // is then false.
                foreach (CMessagePolicy messagePolicy in m_Policy) {
                    if (!messagePolicy.Reset()) {
                        strErrorInfo = "policy.Reset failed";
                        CLog.writeError(strErrorInfo, "ResetPolicy");
                        bAllReset = false;
                    }
                }

                bSuccess = bAllReset;
            } catch (Exception exp) {
                CLog.writeException("Exception", "ResetPolicy for all users", exp);
            }

            return bSuccess;
        }

        /// <summary>
        /// Return a copy of CMessagePolicy object for the specific user
        /// </summary>
        public CMessagePolicy GetPolicy(string user) {
            // Holds the stored policy for the user once found or created; the caller receives a
            // copy of it, never this reference.
            CMessagePolicy policyCopy = null;

            try {
                if (user == null) {
                    CLog.writeError("Null parameter: user", "CMessage.GetPolicy");
                    throw new ArgumentNullException("user", "CMessage.GetPolicy");
                }

                // The first case-insensitive name match wins, the same rule AddPolicy and
                // ResetPolicy use.
                foreach (CMessagePolicy messagePolicy in m_Policy) {
                    if (EqualsIgnoreCase(messagePolicy.UserName, user)) {
                        policyCopy = messagePolicy;
                        break;
                    }
                }

                // An unknown user gets a fresh CMessagePolicy under that name, added to this
                // message's list. GetPolicy therefore changes the list, and a later
                // RetrievePolicies or serialization includes the new entry.
                if (null == policyCopy) {
                    policyCopy = new CMessagePolicy();
                    policyCopy.UserName = user;
                    m_Policy.Add(policyCopy);
                }
            } catch (Exception exp) {
                CLog.writeException("Exception", "GetPolicy()", exp);
            }

            // The copy constructor gives the caller its own object, so edits to it take effect
            // only when passed back through AddPolicy, which finds the same user and calls
            // UpdatePolicy.
            return new CMessagePolicy(policyCopy);
        }

        /// <summary>
        /// Return all the CMessagePolicy objects in the policy list
        /// </summary>
        public ArrayList RetrievePolicies() {
            // Created before the try, so the result is never null, even when an exception is
            // caught.
            ArrayList policies = new ArrayList();

            try {
                foreach (CMessagePolicy messagePolicy in m_Policy) {
                    // Each stored policy is copied, so changes to the returned objects leave this
                    // message's policies as they are.
                    policies.Add(new CMessagePolicy(messagePolicy));
                }
            } catch (NotSupportedException noSupportExp) {
                CLog.writeException("NotSupportedException", "RetrievePolicies", noSupportExp);
            } catch (Exception exp) {
                CLog.writeException("Exception", "GetPolicies()", exp);
            }

            return policies;
        }

        /// <summary>
        /// Save policies as the policylist
        /// </summary>
        public bool SetPolicies(ArrayList policies) {
            bool bSuccess = false;

            try {
                // The old entries are removed before the loop. If policies is null or holds an
                // element of another type, the list is left cleared or only partly filled and
                // false is returned.
                m_Policy.Clear();

                foreach (CMessagePolicy policy in policies) {
                    // Each policy is copied on the way in, so the caller keeps sole use of its own
                    // objects.
                    m_Policy.Add(new CMessagePolicy(policy));
                }

                bSuccess = true;
            } catch (Exception exp) {
                CLog.writeException("Exception", "SetPolicies()", exp);
            }

            return bSuccess;
        }

        /// <summary>
        /// Overiden Equal method.
        /// </summary>
        public override bool Equals(object obj) {
            bool Match = false;
            CMessage other = obj as CMessage;
            // Only Name is compared, which is looser than the == operator, which checks most
            // fields. Null or an object of another type never matches.
            if (other != null && this.m_MessageName == other.m_MessageName) {
                Match = true;
            }
            return Match;

        }

        /// <summary>
        /// Overiden GetHashCode method.
        /// </summary>
        public override int GetHashCode() {

            // Every message hashes to 0. That always agrees with Equals, since equal names give
            // equal hashes, but all messages share one hash value.
            return 0;
        }

        /// <summary>
        /// Compares two array lists
        /// </summary>
        /// <param name="op1">Source array list 1.</param>
        /// <param name="op2">Source array list 2.</param>
        /// <param name="elementType">Array list member type.</param>
        /// <returns>True if both are equal, false otherwise.</returns>
        private static bool CompareLists(ArrayList op1, ArrayList op2, Type elementType) {
            // Starts true, so two null lists and two lists that pass both loops below are equal.
            bool equal = true;

            try {
                // True when both lists are null or both are set; the else branch handles exactly
                // one null.
                if ((op1 == null) == (op2 == null)) {
                    //both null or both not null
                    if (op1 != null) {
                        //neither are null

                        if (elementType == typeof(string)) {
                            // Compare a list of StringList cases as ordinal insensitive.
                            bool match;
                            string str1, str2;

                            // First pass: every entry of op1 has to match some entry of op2. Each
                            // pass compares every pair, so its cost grows with the product of the
                            // two sizes.
                            foreach (string o in op1) {
                                str1 = o;
                                match = false;
                                foreach (string o2 in op2) {
                                    str2 = o2;

                                    if (EqualsIgnoreCase(str1, str2)) {
                                        match = true;
                                        break;
                                    }
                                }

                                if (!match) {
                                    equal = false;
                                    break;
                                }
                            }

                            if (equal) {
                                // we've met all other's elements, but are _we_ a filtered subset of _their_ elements?
                                foreach (string o2 in op2) {
                                    str2 = o2;
                                    match = false;
                                    foreach (string o in op1) {
                                        str1 = o;

                                        if (EqualsIgnoreCase(str1, str2)) {
                                            match = true;
                                            break;
                                        }
                                    }

                                    if (!match) {
                                        equal = false;
                                        break;
                                    }
                                }
                            }
                        } else {
                            // Compare a list of ordinal objects.
                            foreach (object o in op1) {
                                // ArrayList.Contains uses each element's Equals, so two
                                // CultureInfo lists match when each culture has an equal
                                // counterpart in the other, whatever their order.
                                if (!op2.Contains(o)) {
                                    equal = false;
                                    break;
                                }
                            }

                            if (equal) {
                                // we've met all other's elements, but are _we_ a filtered subset of _their_ elements?
                                foreach (object o in op2) {
                                    if (!op1.Contains(o)) {
                                        equal = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                } else {
                    //one is null or the other is not

                    int iOpCount1 = 0;
                    // Exactly one list is null here, and it counts as zero items: null against an
                    // empty list gives 0 == 0 and is equal, while null against {"x"} gives 0
                    // against 1 and is not.
                    int iOpCount2 = 0;

                    if (op1 != null) {
                        iOpCount1 = op1.Count;
                    }

                    if (op2 != null) {
                        iOpCount2 = op2.Count;
                    }

                    equal = (iOpCount1 == iOpCount2);
                }
            } catch (Exception exp) {
                CLog.writeException("Exception", "CompareLists()", exp);
            }

            return equal;
        }

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        /// <param name="info">Holds the info about serialization information.</param>
        /// <param name="context">The source and the destination of the serialization.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when info parameter is null.</exception>
        protected CMessage(SerializationInfo info,
                       StreamingContext context) 
        {

            // This check sits outside the try, so a null info reaches the caller as an exception
            // instead of being only logged.
            if (info == null) 
            {
                throw new System.ArgumentNullException("info");
            }

            try 
            {
                // Walks every stored entry instead of asking for keys by name. A missing key
                // leaves its field at the language default (null, false, 0), and an unknown key is
                // ignored. The parameterless constructor is not run, so its defaults, such as
                // empty lists and Offline true, do not apply here.
                SerializationInfoEnumerator e = info.GetEnumerator();

                // deserialize each item of Dictionary
                while (e.MoveNext()) 
                {
                    switch (e.Name) 
                    {
                        //Mandatory fields
                        case "m_MessageName":
                            // The cast accepts a stored null, so the name can come back null.
                            m_MessageName = (string)e.Value;
                            break;


                        // Dates
                        case "m_MetadataLastModified":
                            // The stored value is either null or a boxed DateTime, and unboxing to
                            // DateTime? accepts both.
                            m_MetadataLastModified = (DateTime?)e.Value;
                            break;

                        case "m_ContentsLastModified":
                            m_ContentsLastModified = (DateTime?)e.Value;
                            break;

                        case "m_ActivationDate":
                            m_ActivationDate = (DateTime?)e.Value;
                            break;

                        case "m_bTest":
                            m_bTest = (bool)e.Value;
                            break;

                        case "m_bOffline":
                            m_bOffline = (bool)e.Value;
                            break;

                        case "m_Cultures":
                            // The deserialized list is used as is, not copied as SetCultures would
                            // copy it.
                            m_Cultures = (ArrayList)e.Value;
                            break;

                        case "m_ExpirationDate":
                            m_ExpirationDate = (DateTime?)e.Value;
                            break;

                        //Counts
                        case "m_Frequency":
                            // Count values were boxed as short or null by GetObjectData, which
                            // this unbox matches.
                            m_Frequency = (Int16?)e.Value;
                            break;

                        //Optional fields
                        case "m_MessagePath":
                            m_MessagePath = (string)e.Value;
                            break;

                        case "m_MachineTypeModel":
                            m_MachineTypeModels = (ArrayList)e.Value;
                            break;

                        case "m_MessageType":
                            // The enum was stored boxed as MessageTypes, so the cast unboxes it
                            // directly.
                            m_MessageType = (MessageTypes)e.Value;
                            break;

                        case "m_Platfom":
                            m_Platforms = (ArrayList)e.Value;
                            break;

                        case "m_Repeat":
                            m_Repeat = (Int16?)e.Value;
                            break;

                        case "m_bytePriority":
                            // The priority was added as a byte, so unboxing to byte matches; a
                            // value stored as any other type would throw InvalidCastException
                            // here.
                            m_bytePriority = (byte)e.Value;
                            break;

                        case "m_Policy":
                            // The policy list and its CMessagePolicy objects are taken as the
                            // formatter rebuilt them. If this key is absent, m_Policy stays null.
                            m_Policy = (ArrayList)e.Value;
                            break;


                        // Internal use properties
                        case "m_FormFactor":
                            m_FormFactor = (FormFactors)e.Value;
                            break;

                        case "m_Relevancy":
                            m_Relevancy = (string)e.Value;
                            break;

                        case "m_Log":
                            m_Log = (string)e.Value;
                            break;

                        case "m_LogLevel":
                            // Like the other enums, LogLevel is unboxed from the value
                            // GetObjectData stored.
                            m_LogLevel = (LogLevel)e.Value;
                            break;

                        case "m_Recycle":
                            m_Recycle = (bool)e.Value;
                            break;

                        case "m_HideDoNotShow":
                            m_HideDoNotShow = (bool)e.Value;
                            break;

                        case "m_ListofFiles":
                            // Stays null when the key is absent, matching a message whose file
                            // list was never set.
                            m_ListofFiles = (ArrayList)e.Value;
                            break;

						case "m_bTrumpDDNI":
							// A stream written without this key leaves the flag false.
							m_bTrumpDDNI = (bool)e.Value;
							break;
                    }
                }
            } 
            catch (Exception e) 
            {
                // A failing cast is logged and the loop stops there, so fields whose entries come
                // later keep their defaults and the object is still constructed.
                CLog.writeException("Exception deserializing CMessage object", "CMessage constructor", e);
            }
        }
    }
}
