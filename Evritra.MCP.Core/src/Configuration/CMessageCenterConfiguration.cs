/*
 * Reads the message-center settings once from the local-machine registry and exposes them through
 * a static property. The last static field initializer calls Load when the type is initialized, so
 * the registry is read once and every later access returns that same instance. Load reads the
 * scalar values, with defaults for absent ones, and builds one add-in entry per subkey of the
 * decompression key. It resolves relative DLL paths against the install directory. If the main key
 * is missing or one of the caught exceptions is thrown, it logs the error and falls back to a
 * default configuration.
 */
namespace Evritra.MCP.Core.Configuration
{
    using System;
    using Evritra.TVT.Core.Logging;
    using System.IO;
    using Evritra.MCP.Core.DecompressionAddIn;
    using Microsoft.Win32;
    using System.Security;

    /*! \brief Provides static access to the MCP configuration.

        This class provides static access to the single MCP configuration.
     */
    public static class CMessageCenterConfiguration
    {
        #region Public Static Properties
        /*! \brief Get the MCP configuration singleton.
         */
        public static CMessageCenterConfigurationData Data
        {
            get
            {
                // Returns the instance built by Load during static initialization; it is not null,
                // because Load substitutes defaults whenever the registry read does not produce a
                // configuration.
                return m_Data;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Exception types not listed in the catch clauses are not handled here and escape from
        /// static initialization.
        /// </summary>
        private static CMessageCenterConfigurationData Load()
        {
            CMessageCenterConfigurationData cfgData = null;
            try
            {
                RegistryKey hklm = Registry.LocalMachine;
                RegistryKey mcp;
                // OpenSubKey returns null when the key does not exist, which sends control
                // straight to the default configuration below.
                mcp = hklm.OpenSubKey(McpRegistryKey);
                if (mcp != null)
                {
                    RegistryKey decompression = mcp.OpenSubKey(McpDecompressionRegistryKey);

                    // McpLocalPath begins with a backslash, so plain concatenation onto this
                    // folder gives a well-formed path without Path.Combine.
                    string localPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                    // Count and names are read separately; the array is sized from SubKeyCount
                    // and indexed by position in the names list.
                    // Without a DecompressionAddIns subkey the configuration has no add-ins.
                    int subKeyCount = (decompression != null) ? decompression.SubKeyCount : 0;
                    RegistryKey addInKey = null;
                    String[] subKeyNames = (decompression != null) ? decompression.GetSubKeyNames() : new String[0];
                    // Slots whose subkey cannot be opened in the loop are left null in this array.
                    CDecompressionAddinInfo[] addInConfig = new CDecompressionAddinInfo[subKeyCount];
                    int hoursBetweenSync = 0;
                    int daysBetweenMessages = 0;

                    string localRepoPath = (localPath + McpLocalPath);
                    string repoAddress = (string)mcp.GetValue(McpServerAddressValue, "");
                    // The stored value may contain environment variables such as %ProgramFiles%,
                    // which are expanded here; an absent value becomes an empty string.
                    string install_dir = Environment.ExpandEnvironmentVariables((mcp.GetValue(McpAppPathValue, "")).ToString());


                    // Index i is used for both subKeyNames and addInConfig, so each add-in lands
                    // at the position of its name.
                    for (int i = 0; i < subKeyCount; ++i)
                    {
                        addInKey = decompression.OpenSubKey(subKeyNames[i]);
                        if (addInKey != null)
                        {
                            CDecompressionAddinInfo config = new CDecompressionAddinInfo();
                            string dllPath = Environment.ExpandEnvironmentVariables((addInKey.GetValue(McpDecompressionDllValue, "")).ToString());
                            Uri absoluteDllUri;
                            // A relative path such as addins\x.dll fails the absolute Uri parse,
                            // so with install directory D:\App it becomes D:\App\addins\x.dll. An
                            // absolute path parses as a file URI and is kept as is. The length
                            // check skips combining when the install directory is empty.
                            if (install_dir.Length > 1 && (!Uri.TryCreate(dllPath, UriKind.Absolute, out absoluteDllUri)))
                            {
                                // construct the absolute path relative to the install directory
                                dllPath = Path.Combine(install_dir, dllPath);
                            }
                            config.pathToDll = dllPath;
                            config.className = (string)addInKey.GetValue(McpDecompressionClassValue, "");
                            addInConfig[i] = config;
                            // Each add-in key is closed once its two values have been copied out.
                            addInKey.Close();
                        }
                    }
                    // A value stored as a non-DWORD type makes this cast throw
                    // InvalidCastException, and the whole configuration then falls back to
                    // defaults. Only exactly 1 allows marketing messages, so a stored 2 disables
                    // them; when the value is absent, the default 1 allows them.
                    int value = (int)mcp.GetValue(McpAllowMarketingMessagesValue, 1);
                    bool allowMarketingMessages = value == 1;
                    // Test mode is on only when the stored value is exactly 1; when the value is
                    // absent it stays off.
                    value = (int)mcp.GetValue(McpTestModeValue, 0);
                    bool testMode = value == 1;
                    // These defaults of 24 hours and 7 days match the fallback values used when
                    // the registry cannot be read.
                    hoursBetweenSync = (int)mcp.GetValue(McpHoursBetweenSyncValue, 24);
                    daysBetweenMessages = (int)mcp.GetValue(McpDaysBetweenMessageDisplayValue, 7);

                    cfgData = new CMessageCenterConfigurationData(localRepoPath,
                                                                  repoAddress,
                                                                  install_dir,
                                                                  allowMarketingMessages,
                                                                  testMode,
                                                                  addInConfig,
                                                                  hoursBetweenSync,
                                                                  daysBetweenMessages);
                    if (decompression != null)
                    {
                        decompression.Close();
                    }
                    mcp.Close();
                }
            }
            catch (ArgumentNullException ane)
            {
                // Each handler only logs the exception; cfgData stays null, so the default block
                // below supplies the configuration.
                CLog.writeException("ArgumentNullException", "CMessageCenterConfiguration.load", ane);
            }
            catch (ArgumentException ae)
            {
                CLog.writeException("ArgumentException", "CMessageCenterConfiguration.load", ae);
            }
            catch (ObjectDisposedException ode)
            {
                CLog.writeException("ObjectDisposedException", "CMessageCenterConfiguration.load", ode);
            }
            catch (SecurityException se)
            {
                CLog.writeException("System.Security.SecurityException", "CMessageCenterConfiguration.load", se);
            }
            catch (UnauthorizedAccessException uae)
            {
                CLog.writeException("UnauthorizedAccessException", "CMessageCenterConfiguration.load", uae);
            }
            catch (System.IO.IOException ioe)
            {
                CLog.writeException("System.IO.IOException", "CMessageCenterConfiguration.load", ioe);
            }
            catch (InvalidCastException ice)
            {
                CLog.writeException("InvalidCastException", "CMessageCenterConfiguration.load", ice);
            }

            //if cfgData is null, we were unable to read in the values from the registry, so
            //  we need to populate the values with defaults.
            if (cfgData == null)
            {
                // The defaults mirror the registry path: empty server address and install
                // directory, marketing allowed, test mode off, and 24 hours and 7 days.
                string localPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string localRepoPath = localPath + McpLocalPath;

                // Here the add-in array is null, while a missing decompression key on the registry
                // path yields an empty array, so consumers can receive either.
                CDecompressionAddinInfo[] addIn = null;
                cfgData = new CMessageCenterConfigurationData(localRepoPath
                                                          , ""
                                                          , ""
                                                          , true
                                                          , false
                                                          , addIn
                                                          , 24
                                                          , 7);
            }
            return cfgData;
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// The key paths are relative to HKEY_LOCAL_MACHINE, and the value names are read from that
        /// key or its add-in subkeys.
        /// </summary>
        static private String McpRegistryKey = @"SOFTWARE\Evritra\Message Center Plus";
        static private String McpDecompressionRegistryKey = @"DecompressionAddIns";
        static private String McpDecompressionDllValue = "dllPath";
        static private String McpDecompressionClassValue = "class";
        static private String McpServerAddressValue = "ServerRepositoryAddress";
        static private String McpLocalPath = @"\Evritra\MessageCenterPlus\LocalRepository";
        static private String McpAppPathValue = "InstallDir";
        static private String McpAllowMarketingMessagesValue = "AllowMarketingMessages";
        static private String McpTestModeValue = "TestMode";
        static private String McpDaysBetweenMessageDisplayValue = "MinimumDaysBetweenMessages";
        static private String McpHoursBetweenSyncValue = "MinimumHoursBetweenSync";
        /// <summary>
        /// This field must stay after the name constants, because static field initializers run in
        /// textual order; placed earlier, Load would run while those names are still null.
        /// </summary>
        static private CMessageCenterConfigurationData m_Data = Load();

        #endregion
    }
}
