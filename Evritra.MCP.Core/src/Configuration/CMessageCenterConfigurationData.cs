using System;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Evritra.TVT.Core.Logging;
using Evritra.TVT.Core.File;
using Evritra.MCP.Core.InetTools;
using System.Security;
using System.Net.Sockets;
using Evritra.MCP.Core.DecompressionAddIn;
using System.Management;
using System.Windows.Forms;

namespace Evritra.MCP.Core.Configuration
{
    /// <summary>
    /// Class to hold configuration information.
    /// </summary>
    public class CMessageCenterConfigurationData
    {
        /// <summary>
        /// Values to be retrieved from the config file.
        /// Allow marketing messages.
        /// </summary>
        private bool   m_AllowMarketingMessages;
        /// <summary>
        /// Whether message testing is turned on.
        /// </summary>
        private bool   m_IsTestMode;
        /// <summary>
        /// The location of the sync'ed messages.
        /// </summary>
        private string m_LocalRepositoryPath;
        /// <summary>
        /// The address (primarily a URL) for the message repository to synch from.
        /// </summary>
        private string m_ServerRepositoryAddress;
        /// <summary>
        /// The location of the application being used to display messages (the executable).
        /// </summary>
        private string m_MessageCenterApplicationPath;
        /// <summary>
        /// Hours between message syncs.
        /// </summary>
        private int m_HoursBetweenSync;
        /// <summary>
        /// Days between messages with the same ID.
        /// </summary>
        private int m_DaysBetweenMessages;

        /// <summary>
        /// Tracks information about specific decompressors that will be used when processing 
        /// user messages.
        /// </summary>
        private CDecompressionAddinInfo[] DecompressionAddinInfoList;

        #region Properties-ish

        /// <summary>
        /// Minimum number of hours between message syncs.
        /// </summary>
        public int MinHoursBetweenSync
        {
            get { return m_HoursBetweenSync; }
        }

        /// <summary>
        /// Allow marketing/promotional messages.
        /// </summary>
        public bool AllowMarketingMessages
        {
            get { return m_AllowMarketingMessages; }
        }
        
        /// <summary>
        /// Determines if the configuration is running in testing mode.
        /// </summary>
        public bool IsTestMode
        {
            get { return m_IsTestMode; }
        }

        /// <summary>
        /// The default path which will house local copies of all the messages.
        /// </summary>
        public string LocalRepositoryPath
        {
            get { return m_LocalRepositoryPath; }
        }

        /// <summary>
        /// Primarily the URL, holds the remote path message information is stored at.
        /// </summary>
        public string ServerRepositoryAddress
        {
            get { return m_ServerRepositoryAddress; }
        }

        /// <summary>
        /// The absolute path to the message center GUI application.
        /// </summary>
        public string MessageCenterApplicationPath
        {
            get { return m_MessageCenterApplicationPath; }
        }

        /// <summary>
        /// Minimum number of days between messages with the same ID.
        /// </summary>
        public int MinDaysBetweenMessages
        {
            get { return m_DaysBetweenMessages; }
        }

        #endregion 
        /// <summary>
        /// Equality operator for the class.
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public static bool operator == (CMessageCenterConfigurationData op1, CMessageCenterConfigurationData op2)
        {
            // Equality starts as true, so two null references compare equal and every field check
            // below can only clear it.
            bool r = true;
            // Exactly one side null means unequal; after this branch both are null or both are
            // non-null, so op2 may be dereferenced below.
            if ( ( ((object)op1 == null) != ((object)op2 == null) ) )
            {
                r = false;
            }
            else
            {
                if ( (object)op1 != null )
                {
                    if ( op1.m_LocalRepositoryPath != op2.m_LocalRepositoryPath 
                        || op1.m_ServerRepositoryAddress != op2.m_ServerRepositoryAddress 
                        || op1.m_MessageCenterApplicationPath != op2.m_MessageCenterApplicationPath 
                        || op1.m_IsTestMode != op2.m_IsTestMode 
                        || op1.m_HoursBetweenSync != op2.m_HoursBetweenSync 
                        || op1.m_DaysBetweenMessages != op2.m_DaysBetweenMessages 
                        || op1.m_AllowMarketingMessages != op2.m_AllowMarketingMessages)
                    {
                        r = false;
                    }

                    // The add-in list is compared only when the scalar fields already match, which
                    // skips the element loop for configurations that differ early.
                    if ( r == true )
                    {
                        // The main constructor leaves the array null when it gets null add-in
                        // information; such a list equals only another null list.
                        if ( op1.DecompressionAddinInfoList == null || op2.DecompressionAddinInfoList == null )
                        {
                            r = ( op1.DecompressionAddinInfoList == op2.DecompressionAddinInfoList );
                        }
                        else if ( op1.DecompressionAddinInfoList.Length != op2.DecompressionAddinInfoList.Length )
                        {
                            r = false;
                        }
                        else
                        {
                            for ( int i = 0; i < op1.DecompressionAddinInfoList.Length; ++i )
                            {
                                // This uses the != operator of CDecompressionAddinInfo element by
                                // element, so the lists must be in the same order to compare
                                // equal.
                                if ( op1.DecompressionAddinInfoList[i] != op2.DecompressionAddinInfoList[i] )
                                {
                                    r = false;
                                    // One mismatching pair settles the result, so the rest of the
                                    // array is not examined.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return r;
        }
        /// <summary>
        /// Inequality operator for the class.
        /// </summary>
        /// <param name="op1"></param>
        /// <param name="op2"></param>
        /// <returns></returns>
        public static bool operator !=(CMessageCenterConfigurationData op1, CMessageCenterConfigurationData op2)
        {
            bool r = true;
            // This calls the == operator above, so != is always its exact negation, including the
            // null cases.
            if (op1 == op2)
            {
                r = false;
            }
            return r;
        }

        /// <summary>
        /// Retrieves the Decompressor information for the current configuration.
        /// </summary>
        /// <returns>Decompressor information for the current configuration.</returns>
        public CDecompressionAddinInfo[] GetDecompressionAddInInfo()
        {
            // The result stays null if copying throws, so callers must handle a null return as
            // well as an empty array.
            CDecompressionAddinInfo[] r = null;
            try
            {
                // A fresh array of fresh copies is returned, so callers can change the result
                // without touching this configuration's add-in list.
                r = new CDecompressionAddinInfo[DecompressionAddinInfoList.Length];
                for ( int i = 0; i < DecompressionAddinInfoList.Length; ++i )
                {
                    r[i] = new CDecompressionAddinInfo( DecompressionAddinInfoList[i] );
                }
            }
            catch ( System.IndexOutOfRangeException e )
            {
                CLog.writeException( "Index out of bounds Exception", "GetDecompressionAddinInfo", e );
            }
            catch ( System.NullReferenceException e )
            {
                // This catches the case where the add-in list was never set because the
                // constructor got null; the error is logged and null is returned.
                CLog.writeException( "null reference exception", "GetDecompressionAddinInfo", e );
            }
            return r;
        }

        /// <summary>
        /// Creates a new instance of the CMessageCenterConfigurationData class and populates the data with the specified parameters.
        /// The decompressionAddInInformation argument is deep copied for the instance.
        /// </summary>
        /// <param name="localRepositoryPath"></param>
        /// <param name="serverRepositoryAddress"></param>
        /// <param name="appPath"></param>
        /// <param name="marketingMessages"></param>
        /// <param name="IsTestMode"></param>
        /// <param name="decompressionAddInInformation"></param>
        /// <param name="minHoursBetweenSyncs"></param>
        /// <param name="minDaysBetweenMessages"></param>
        public CMessageCenterConfigurationData(string localRepositoryPath,
                                                string serverRepositoryAddress,
                                                string appPath,
                                                bool marketingMessages,
                                                bool IsTestMode,
                                                CDecompressionAddinInfo[] decompressionAddInInformation,
                                                int minHoursBetweenSyncs,
                                                int minDaysBetweenMessages )
        {
            m_LocalRepositoryPath = localRepositoryPath;
            m_ServerRepositoryAddress = serverRepositoryAddress;
            m_MessageCenterApplicationPath = appPath;
            m_AllowMarketingMessages = marketingMessages;
            m_IsTestMode = IsTestMode;
            m_HoursBetweenSync = minHoursBetweenSyncs;
            m_DaysBetweenMessages = minDaysBetweenMessages;
            
            // With null input the add-in list stays null rather than empty, and
            // GetDecompressionAddInInfo then returns null.
            if ( decompressionAddInInformation != null )
            {
                DecompressionAddinInfoList = new CDecompressionAddinInfo[decompressionAddInInformation.Length];
                for ( int i = 0; i < DecompressionAddinInfoList.Length; ++i )
                {
                    // Each element is rebuilt through its copy constructor, so later changes to
                    // the caller's array or objects do not reach this instance.
                    DecompressionAddinInfoList[i] = new CDecompressionAddinInfo( decompressionAddInInformation[i] );
                }
            }
        }


        /// <summary>
        /// Creates a deep copy of the specified configuration data object.
        /// </summary>
        /// <param name="configData"></param>
        public CMessageCenterConfigurationData( CMessageCenterConfigurationData configData )
        {
            // Null is logged and rejected here, so the field copies below can dereference
            // configData.
            if ( configData == null )
            {
                CLog.writeError("Null parameter: configData", "CMessageCenterConfigurationData copy constructor");
                throw new ArgumentNullException("configData", "in method CMessageCenterConfigurationData copy constructor");
            }
            // copy repositories and paths
            m_LocalRepositoryPath = configData.m_LocalRepositoryPath;
            m_MessageCenterApplicationPath = configData.m_MessageCenterApplicationPath;
            m_ServerRepositoryAddress = configData.m_ServerRepositoryAddress;

            // copy message flags
            m_AllowMarketingMessages = configData.m_AllowMarketingMessages;
            // This reads through the IsTestMode property, which returns the same field
            // m_IsTestMode.
            m_IsTestMode = configData.IsTestMode;

            // copy sync preferences
            m_HoursBetweenSync = configData.m_HoursBetweenSync;
            m_DaysBetweenMessages = configData.m_DaysBetweenMessages;

            // create an array the same size as the source array, copy all the source elements into the new array;
            // a null source list stays null in the copy
            if ( configData.DecompressionAddinInfoList != null )
            {
                DecompressionAddinInfoList = new CDecompressionAddinInfo[configData.DecompressionAddinInfoList.Length];
                for ( int i = 0; i < configData.DecompressionAddinInfoList.Length; ++i )
                {
                    DecompressionAddinInfoList[i] = new CDecompressionAddinInfo( configData.DecompressionAddinInfoList[i] );
                }
            }
        }

        /// <summary>
        /// Compares the provided object to this CMessageCenterConfigurationData object, and returns an indication of
        /// whether they are equal.
        /// </summary>
        /// <param name="obj">The object to compare against this instance.</param>
        /// <returns>'true' if equal to this instance; 'false' otherwise.</returns>
        public override bool Equals( object obj )
        {
            // An object of another type, like a null obj, reaches == as null and compares unequal
            // to this instance.
            return ( this == ( obj as CMessageCenterConfigurationData ) ) ? true : false;
        }

        /// <summary>
        /// Returns a 32bit hash for this instance.
        /// </summary>
        /// <returns>A constant hash code.</returns>
        public override int GetHashCode()
        {
            // A constant hash is consistent with the field-based ==, because equal instances
            // always give equal hashes; every instance lands in the same hash bucket.
            return 0;
        }
    }
}
