namespace Evritra.MCP.Core.MessageFilter
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using Evritra.MCP.Core;
    using Evritra.MCP.Core.Configuration;
    using Evritra.MCP.Core.Message;
    using Evritra.TVT.Core.Logging;
    using Evritra.TVT.Core.Sys;

    ///<summary>
    ///Implements common message inspection to validate against trump/hide messages from DDNI
    ///</summary>
    internal class CMessageFilterCommon : IMessageFilter
    {
        #region Public Methods

        ///<summary>
        /// Remove messages that don't pass the message filter
        ///</summary>
        ///<param name="messages">Messages to inspect</param>
        public bool Filter(ArrayList messages)
        {
            if (null == messages)
            {
                CLog.writeError("Null messages parameter",
                                "Filtering messages for download");
                throw new ArgumentNullException("messages");
            }

            // Walks backwards so RemoveAt(i) only shifts elements already inspected; a forward
            // loop would skip the element after each removal.
            for (int i = messages.Count - 1; i >= 0; --i)
            {
                // A null or non-CMessage element aborts the whole call with an exception; removals
                // already made to the list stay in place.
                if (null == messages[i])
                {
                    CLog.writeError("Null object in messages array",
                                    "Filtering messages for download");
                    throw new ArgumentNullException("messages",
                                                    "Array element is null");
                }

                CMessage msg = messages[i] as CMessage;
                if (null == msg)
                {
                    CLog.writeError("An object in messages array is not of type CMessage",
                                    "Filtering messages for download");
                    throw new InvalidCastException("Unable to cast " + messages[i].GetType().Name + " to CMessage");
                }

                // Keep is the hook subclasses override; the base version returns false, so
                // filtering through this class alone empties the list.
                if (false == Keep(msg))
                {
                    messages.RemoveAt(i);
                }
            }

            // Always true when it returns; failures are reported by exceptions rather than by the
            // return value.
            return true;
        }
        #endregion // Public Methods

        #region Protected Internal

        /// <summary>
        /// Protected so only subclasses, which supply Keep, can be created.
        /// </summary>
        protected CMessageFilterCommon()
        {
        }
        #endregion // Protected Internal

        #region Protected Methods

        ///<summary>
        ///Determine if the message should be kept or discarded
        ///</summary>
        protected virtual bool Keep(CMessage msg)
        {
            // Base rule discards everything; subclasses combine the static Validate/Is checks
            // below.
            return false;
        }
        #endregion // Protected Methods

        #region Protected Constants

        /// <summary>
        /// Signature shared by IsCurrentCulture and IsCurrentPlatform so ValidateObjects can apply
        /// either to a message's list.
        /// </summary>
        protected delegate bool ObjectValidator(CMessage msg, object obj);
        #endregion // Protected Constants

        #region Protected Static Methods

        ///<summary>
        ///Validate the message's TestMode flag against the current TestMode configuration
        ///</summary>
        protected static bool ValidateTestMode(CMessage msg)
        {
            // When TestMode is false, test messages are not acceptable.
            if (true == msg.Test && false == CMessageCenterConfiguration.Data.IsTestMode)
            {
                // A test message is kept only when the configuration has TestMode set; non-test
                // messages always pass here.
                return false;
            }

            return true;
        }

        ///<summary>
        ///Validate that any cultures specified in the message apply to this system
        ///</summary>
        protected static bool ValidateCulture(CMessage msg)
        {
            // A message with no cultures passes; with several, one match to the current culture is
            // enough.
            return ValidateObjects(msg,
                                   msg.RetrieveCultures(),
                                   new ObjectValidator(IsCurrentCulture));
        }

        ///<summary>
        ///Validate that any platform strings specified in the message apply to this system
        ///</summary>
        protected static bool ValidatePlatform(CMessage msg)
        {
            // Same any-match rule as cultures: an empty or null platform list means all platforms.
            return ValidateObjects(msg,
                                   msg.RetrievePlatforms(),
                                   new ObjectValidator(IsCurrentPlatform));
        }

        ///<summary>
        ///Validate the message's expiration date against the current date and time
        ///</summary>
        protected static bool IsExpired(CMessage msg)
        {
            if (false == msg.Expires.HasValue)
            {
                return false; // No expiration date, no expiration
            }

            // Compared against local time, so Expires is assumed to be in local time; a message
            // expiring exactly now is still kept.
            return msg.Expires.Value < DateTime.Now;
        }


        ///<summary>
        /// Check to see if DDNI Caravan messaging is enabled, and processing should
        /// be blocked if the message doesn't explicitly allow it.
        ///</summary>
        protected static bool IsBlockedByDDNI(CMessage msg)
        {
            // The enabled flag is read once per process in the static initializer, so a change to
            // the note app's setting needs a restart to take effect.
            if (m_IsDDNIMessagingEnabled && !msg.TrumpDDNI)
                return true;
            else
                return false;
        }
        ///<summary>
        ///Execute a validation function on the objects
        ///</summary>
        protected static bool ValidateObjects(CMessage msg,
                                              ArrayList objects,
                                              ObjectValidator validateFunction)
        {
            // Starts true so that a null or empty list counts as valid.
            bool valid = true;

            if (null != objects && objects.Count > 0)
            {
                foreach (object obj in objects)
                {
                    // Result of the last object tried is returned, so the outcome is true if any
                    // object matched and false only if all failed.
                    valid = validateFunction(msg, obj);
                    if (true == valid)
                    {
                        break;
                    }
                }
            }

            return valid;
        }

        ///<summary>
        ///Log an error about an invalid value
        ///</summary>
        protected static void LogBadValue(CMessage msg,
                                          String element,
                                          object value)
        {
            CLog.writeError("Invalid " + element + " value: " + value,
                            "Inspecting message '" + msg.Name + "'");
        }

        ///<summary>
        ///Perform a case-insensitive comparison of the passed strings
        ///</summary>
        protected static bool EqualsIgnoreCase(String str1,
                                               String str2)
        {
            // Ordinal comparison ignores the current culture's casing rules, so culture names
            // compare the same on every system.
            return (0 == String.Compare(str1,
                                        str2,
                                        StringComparison.OrdinalIgnoreCase));
        }

        ///<summary>
        ///Convert a wildcard pattern to a regex pattern that performs the the equivalent function
        ///</summary>
        protected static string WildcardToRegex(string pattern)
        {
            if (null == pattern)
            {
                CLog.writeError("Null pattern parameter", "WildcardToRegex");
                throw new ArgumentNullException("pattern");
            }

            // Escape first so regex characters in the pattern are literal, then turn the escaped *
            // and ? back into .* and . ; e.g. "x86*" becomes "^x86.*$". Anchors force a
            // whole-string match.
            return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }
        #endregion // Protected Static Methods

        #region Private Static Methods

        ///<summary>
        ///Determine if the culture represents the current culture
        ///</summary>
        private static bool IsCurrentCulture(CMessage msg,
                                             object obj)
        {
            if (null == obj)
            {
                CLog.writeError("Null culture parameter",
                                "Inspecting culture value for message '" + msg.Name + "'");
                throw new ArgumentNullException("obj");
            }

            CultureInfo culture = obj as CultureInfo;
            if (null == culture)
            {
                CLog.writeError("Culture parameter is not of type CultureInfo",
                                "Inspecting culture value for message '" + msg.Name + "'");
                throw new InvalidCastException("Unable to cast " + obj.GetType().Name + " to CultureInfo");
            }

            // Exact match first, e.g. "en-US" against a current culture of "en-US".
            if (EqualsIgnoreCase(culture.Name,
                                 CultureInfo.CurrentCulture.Name))
            {
                return true;
            }

            // A neutral culture such as "en" also matches any specific culture of the same
            // language, e.g. "en-GB"; a specific culture never matches a different region.
            if ((true == culture.IsNeutralCulture) &&
                (EqualsIgnoreCase(culture.TwoLetterISOLanguageName,
                                  CultureInfo.CurrentCulture.TwoLetterISOLanguageName)))
            {
                return true;
            }

            return false;
        }

        ///<summary>
        ///Determine if the platform string represents the current platform
        ///</summary>
        private static bool IsCurrentPlatform(CMessage msg,
                                              object obj)
        {
            if (null == obj)
            {
                CLog.writeError("Platform parameter is null",
                                "Inspecting platform value for message '" + msg.Name + "'");
                throw new ArgumentNullException("obj");
            }

            String platformStr = obj as String;
            if (null == platformStr)
            {
                CLog.writeError("Platform parameter is not of type System.String",
                                "Inspecting platform value for message '" + msg.Name + "'");
                throw new InvalidCastException("Unable to cast " + obj.GetType().Name + " to System.String");
            }

            bool valid = false;

            // Empty pieces are dropped, so "a..b.c.d" yields four qualifiers, not five.
            String[] qualifiers = platformStr.Split(new Char[] { '.' },
                                                    StringSplitOptions.RemoveEmptyEntries);
            // Anything other than exactly four qualifiers is logged and treated as no match for
            // this entry, not as an error.
            if (4 == qualifiers.Length)
            {
                // First qualifier is architecture enum value
                // Second qualifier is OS enum value
                // Third qualifier is the service pack value
                // Fourth qualifier is the build value
                if (ValidateArchitectureQualifier(qualifiers[0]) &&
                    ValidateOSQualifier(qualifiers[1]) &&
                    ValidateServicePackQualifier(qualifiers[2]) &&
                    ValidateBuildQualifier(qualifiers[3]))
                {
                    valid = true;
                }
            }
            else
            {
                LogBadValue(msg,
                            "Platform",
                            platformStr);
            }

            return valid;
        }

        ///<summary>
        ///Match the architecture wildcard pattern against the current architecture
        ///</summary>
        private static bool ValidateArchitectureQualifier(string architecturePattern)
        {
            // None is taken as unknown hardware, and then any architecture pattern passes.
            if (ProcessorArchitectures.None == m_architecture)
            {
                return true;    // If the architecture is unknown, be permissive-just in case
            }
            else
            {
                // The pattern is matched against the enum member's name, so patterns must use
                // those names, e.g. "*64".
                return Regex.IsMatch(m_architecture.ToString(),
                                     WildcardToRegex(architecturePattern),
                                     RegexOptions.IgnoreCase);
            }
        }

        ///<summary>
        ///Match the OS wildcard pattern against the current OS
        ///</summary>
        private static bool ValidateOSQualifier(string osPattern)
        {
            // As with architecture, an unknown OS lets every OS pattern through.
            if (OSFamilies.None == m_os)
            {
                return true;    // If the OS is unknown, be permissive-just in case
            }
            else
            {
                return Regex.IsMatch(m_os.ToString(),
                                     WildcardToRegex(osPattern),
                                     RegexOptions.IgnoreCase);
            }
        }

        ///<summary>
        ///Match the service pack wildcard pattern against the current service pack
        ///</summary>
        private static bool ValidateServicePackQualifier(string spPattern)
        {
            // Service pack and build have no unknown case; their strings are matched directly, so
            // a "*" pattern is needed to accept any value.
            return Regex.IsMatch(m_servicePack,
                                 WildcardToRegex(spPattern),
                                 RegexOptions.IgnoreCase);
        }

        ///<summary>
        ///Match the build wildcard pattern against the current build number
        ///</summary>
        private static bool ValidateBuildQualifier(string buildPattern)
        {
            return Regex.IsMatch(m_build,
                                 WildcardToRegex(buildPattern),
                                 RegexOptions.IgnoreCase);
        }

        ///<summary>
        ///Determine if DDNI Caravan messaging is allowed
        ///</summary>
        private static bool IsDDNIMessagingEnabled()
        {
            try
            {
                // The folder's existence is taken as the sign that the note app is installed;
                // without it messaging counts as off.
                String ddniFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"DDNI\Evritra Idea Notes");

                // If the DDNI folder doesn't exist, it probably isn't installed.
                if (System.IO.Directory.Exists(ddniFolderPath))
                {
                    // UPDATES_DISABLED is read from db\config.ini; a value of 0 means messaging is on.
                    // If the config file doesn't exist, we can't say that messaging is disabled so we allow Caravan to be displayed.
                    String ddniConfigFile = System.IO.Path.Combine(ddniFolderPath, @"db\config.ini");
                    if (System.IO.File.Exists(ddniConfigFile))
                    {
                        // Capacity 8 limits the value read; longer values are truncated, and only
                        // an exact "0" turns messaging on.
                        StringBuilder sb = new StringBuilder(8);
                        // Empty default means a missing key returns 0 characters, which leaves
                        // messaging off.
                        UInt32 retVal = NativeMethods.GetPrivateProfileString("PROPERTIES", "UPDATES_DISABLED", "", sb, (UInt32)sb.Capacity, ddniConfigFile);

                        if ((retVal > 0) && (sb.ToString() == "0"))
                        {
                            return true;    // DDNI Caravan messaging is turned ON
                        }
                    }
                    else
                    {
                        return true;    // If DDNI is installed, but its config doesn't exist, allow messaging
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while probing is logged and falls through to false, so messages are
                // not blocked by the note app.
                CLog.writeException("Exception determining if DDNI Caravan messaging is enabled", "CMessageFilterCommon.IsDDNIMessagingEnabled", ex);
            }

            return false;   // DDNI Caravan messaging is OFF
        }
        #endregion // Private Static Methods

        #region Private Static Members

        
        
        private static ProcessorArchitectures m_architecture = CSystem.PlatformInfo.ProcessorArchitecture;
        private static OSFamilies m_os = CSystem.PlatformInfo.OSFamily;
        private static String m_servicePack = CSystem.PlatformInfo.ServicePack;
        private static String m_build = CSystem.PlatformInfo.Build;
        /// <summary>
        /// Declared after the platform fields; static initializers run in textual order, and this
        /// one reads the file system once at type load.
        /// </summary>
        private static bool m_IsDDNIMessagingEnabled = IsDDNIMessagingEnabled();

        #endregion // Private Static Members

        /// <summary>
        /// Nested holder for P/Invoke declarations; Unicode so the wide-char version of the
        /// kernel32 API is called.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern UInt32 GetPrivateProfileString(
               String lpAppName,
               String lpKeyName,
               String lpDefault,
               StringBuilder lpReturnedString,
               UInt32 nSize,
               String lpFileName);
        }
    }
}
