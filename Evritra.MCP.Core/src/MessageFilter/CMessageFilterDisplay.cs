#region Namespaces

using System;
using System.Collections.Generic;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.Message;
using Evritra.TVT.Core.File;
using Evritra.MCP.Core.InetTools;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Engine;
using System.IO;
using System.Diagnostics;
using System.Security.Permissions;

#endregion

namespace Evritra.MCP.Core.MessageFilter
{
    /// <summary>
    /// <code>CMessageFilterDisplay</code> class is the criteria based filter used for determining whether a specified CMessage
    /// is suitable for display.  It evaluates message for execution based on the internal message filter policy, and returns
    /// a list of messages which meet the search criteria.
    /// </summary>
    internal class CMessageFilterDisplay : CMessageFilterCommon
    {
        // filtering criteria
        private MessageTypes    m_MessageTypes;
        private SearchOptions   m_SearchOptions;
        private bool            m_IsConnected;

        /// <summary>
        /// Creates a new instance of CMessageFilterDisplay class and populates the data with the specified parameters.
        /// </summary>
        public CMessageFilterDisplay(MessageTypes types, SearchOptions searchOptions)
        {
            m_MessageTypes   = types;
            m_SearchOptions  = searchOptions;
            // Connectivity is checked once, when the filter is built, and IsDisconnected reuses
            // that result for every message this filter checks.
            m_IsConnected    = CToolsInet.IsInternetAvailable();
        }

        /// <summary>
        /// Constructs the ProcessStartInfo based on the command line and runs the program.  If the exit code
        /// is non-zero the message is considered relevant and we return true; if the exit code is zero or an
        /// exception occurs (so we don't have an exit code), we return false.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public static bool IsRelevant( CMessage msg )
        {
        	bool ret = false;

            // Check whether the message says directly whether it is used or not.
            String relevancyString = (msg.Relevancy != null) ? msg.Relevancy.Trim() : "";

            if (relevancyString.Length == 0)
            {
                // a missing Relevancy element should just behave as Relevancy = True
                ret = true;
            }
            else if ( EqualsIgnoreCase(relevancyString, "TRUE") )
            {
                ret = true;
            }
            else if ( EqualsIgnoreCase(relevancyString, "FALSE") )
            {
                ret = false;
            }
            else
            {
                // parameter validation succeeded above either relevancyString was TRUE or FALSE  so messagepath is not validated
                // if relevancyString is some thing else and messagepath is empty(not even a blank) one will reach below statement
                if (string.IsNullOrEmpty(msg.MessagePath))
                {
                    LogBadValue(msg, "MessagePath", msg.MessagePath);
                }
                else
                {
                    string cmdline, args;                
                    // The untrimmed Relevancy is passed here; ParseCmdLine strips the leading
                    // blanks itself.
                    ParseCmdLine(msg.Relevancy, out cmdline, out args);

                    // An empty program name comes from input such as a lone quote character; it is
                    // logged and the result stays false.
                    if (cmdline.Length == 0)
                    {
                        LogBadValue(msg, "Relevancy", msg.Relevancy);
                    }
                    else
                    {
                        // The program path is taken relative to the message folder, and that
                        // folder is also the working directory, so the helper runs among the
                        // message's own files.
                        string programPath = Path.Combine(msg.MessagePath, cmdline);
                        CFileSignedBinaryEvritra programfile = new CFileSignedBinaryEvritra(programPath);

                        // The program runs only after its signature check passes; a failed check
                        // is logged and leaves the message not relevant.
                        if (programfile.verify())
                        {
                            ProcessStartInfo pinfo = new ProcessStartInfo();
                            pinfo.FileName = programPath;
                            pinfo.Arguments = args;
                            pinfo.WorkingDirectory = msg.MessagePath;

                            try
                            {
                                Process p = Process.Start(pinfo);
                                // Process.Start can return null when no new process is started;
                                // the result then stays false.
                                if (p != null)
                                {
                                    // The helper gets at most 120 * 1000 ms, which is 2 minutes.
                                    // On timeout the result stays false, and the process is closed
                                    // but not killed.
                                    if (p.WaitForExit(120 * 1000))
                                    {
                                        // This is the reverse of the usual exit-code convention: a
                                        // non-zero exit code means relevant, and 0 means not
                                        // relevant.
                                        ret = (p.ExitCode != 0) ? true : false;
                                    }
                                    else
                                    {
                                        CLog.writeError("Relevancy program timed out for message '" + msg.Name + "': " + cmdline,
                                                    "Determining whether message is relevant");
                                    }
                                    p.Close();
                                    p.Dispose();
                                }
                            }
                            catch (System.ComponentModel.Win32Exception ex)
                            {
                                // Launch failures such as a missing file or denied access are
                                // logged and leave the message not relevant.
                                CLog.writeException("Exception launching relevancy program for message '" + msg.Name + "'", "Determining whether message is relevant", ex);
                            }
                            catch (Exception ex)
                            {
                                CLog.writeException("Unexpected exception occurred launching relevancy program for message '" + msg.Name + "': " + msg.Relevancy, "Determining whether message is relevant", ex);
                                // Any other exception is logged and then rethrown, so the whole
                                // filter run stops instead of dropping one message.
                                throw;
                            }
                        }
                        else
                        {
                            CLog.writeError("Relevancy program failed digital signature verification for message '" + msg.Name + "': " + cmdline,
                                            "Determining whether message is relevant");
                        }
                    }
                }
            }
            return ret;

        }

        #region CMessageFilterCommon

        /// <summary>
        /// Arranges calls to all the test methods in the right order
        /// </summary>
        protected override bool Keep( CMessage msg )
        {
            // Each check returns as soon as it fails, so a message rejected early never reaches
            // the later checks.
            if (ValidateTestMode(msg)     == false) return false;
            if (ValidateType(msg)         == false) return false;
            if (ValidateCulture(msg)      == false) return false;
            if (ValidatePlatform(msg)     == false) return false;
            if (          IsActive(msg)   == false) return false;
            if (   CanShowAgain(msg)      == false) return false;
            if (    CanShowNow(msg)       == false) return false;
            if (     IsExpired(msg)       == true)  return false;
            if ( IsDisconnected(msg)      == true)  return false;
            if (  IsBlockedByDDNI(msg)    == true)  return false;

            // do this last, as we don't want to run the relevancy program unless the criteria has passed all other checks
            if (    IsRelevant(msg)       == false) return false;

            return true;

        }


        #endregion

        #region Private methods

        /// <summary>
        /// Validates Message Type against Message Received
        /// </summary>
        private bool ValidateType(CMessage msg)
        {
            // if it's a marketing message and marketing messages are not allowed, return false
            if ((msg.Type & MessageTypes.Marketing) != 0 && CMessageCenterConfiguration.Data.AllowMarketingMessages == false)
            {
                return false;
            }

            // if it's not one of the requested types, return false
            else if ((m_MessageTypes & msg.Type) == 0)
            {
                return false;
            }

            // if you've reached here, return true
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This method checks whether a message has reached "activation" date.
        /// Messages that do not have specified "activation" date, are considered active
        /// </summary>
        private static bool IsActive(CMessage msg)
        {
            // if not specified, they are active
            if (msg.Activate == null)
                return true;

            // otherwise check the date to see if they are active
            else
                return (msg.Activate.Value <= DateTime.Now);
        }

        /// <summary>
        /// This method checks whether a messages has crossed "Repeat" threshold
        /// The messages needs to have "Repeat" element set and greater than 0
        /// </summary>
        private bool CanShowAgain(CMessage msg)
        {
            bool canShowAgain = true;

            // IgnoreDisplayRules turns off the do-not-show-again, repeat and frequency limits,
            // along with the offline check.
            if ((m_SearchOptions & SearchOptions.IgnoreDisplayRules) == 0)
            {
                CMessagePolicy policy = msg.GetPolicy(CMessage.McpUser);

                if (policy != null)
                {
                    // if the user doesn't want to see the message, it fails
                    if (policy.DoNotShowAgain == true)
                    {
                        canShowAgain = false;
                    }
                    // if repeat is non-zero and shown >= repeat, then it fails
                    else if ((msg.Repeat != null) && (msg.Repeat > 0))
                    {
                        canShowAgain = (policy.ShowCount < msg.Repeat);
                    }                    
                }
            }

            return canShowAgain;
        }

        /// <summary>
        /// Checks whether a message can be displayed this session
        /// </summary>
        private bool CanShowNow(CMessage msg)
        {
            bool canShowNow = true;

            if ((m_SearchOptions & SearchOptions.IgnoreDisplayRules) == 0)
            {
                // if frequency is non-zero and the number of days since last shown >= frequency, then it can show
                if ((msg.Frequency != null) && (msg.Frequency > 0))
                {
                    CMessagePolicy policy = msg.GetPolicy(CMessage.McpUser);

                    // A message that has never been shown has no LastShown value and may always
                    // show now.
                    if (policy != null && policy.LastShown != null)
                    {
                        TimeSpan timeSinceLastShown = DateTime.Now - policy.LastShown.Value;
                        // Days are counted as fractional elapsed time, not calendar days. For
                        // example, with Frequency 1 a message shown at 18:00 may show again only
                        // at 18:00 the next day or later.
                        canShowNow = (timeSinceLastShown.TotalDays >= msg.Frequency.Value);
                    }                    
                }
            }

            return canShowNow;
        }

        /// <summary>
        /// Checks whether the message is blocked due to lack of internet connection
        /// </summary>
        private bool IsDisconnected(CMessage msg)
        {
            // Only messages not marked Offline are held back when no connection was found.
            return ((m_SearchOptions & SearchOptions.IgnoreDisplayRules) == 0) 
                  &&(msg.Offline == false)
                  &&(m_IsConnected == false);
        }
        
        /// <summary>
        /// Parses a command line of the form "appname args", where args may be
        /// empty or contain spaces, and appname may be delimited with double-quotes,
        /// which may be absent.
        /// </summary>
        /// <param name="cmdline">Command line to be parsed</param>
        /// <param name="appname">Returns the application name</param>
        /// <param name="args">Returns the arguments</param>
        private static void ParseCmdLine(string cmdline, out string appname, out string args)
        {
            if (cmdline == null)
            {
                CLog.writeError("Null cmdline parameter", "ParseCmdLine");
                throw new ArgumentNullException("cmdline");
            }

        	// Default return values
            appname = args = "";

            // Remove leading blanks so we can detect quoted and unquoted commands
            cmdline = cmdline.TrimStart();
            if (cmdline.Length != 0)
            {
                char delimiter;

                // Quotes means delimited
                if (cmdline.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    cmdline = cmdline.Remove(0, 1);
                    delimiter = '"';
                }
                else
                {
                    // Otherwise blank delimited
                    delimiter = ' ';
                }

                // Find the delimiter
                int pos = cmdline.IndexOf(delimiter);
                // An opening quote with no closing quote makes the rest of the line the program
                // name, leaving the arguments empty.
                if (pos == -1)
                {
                    // No delimiter, so the rest of cmdline is the appname
                    appname = cmdline;
                }
                else
                {
                    // Return everything before delimiter as appname,
                    // and trim leading blanks from everything after
                    // delimiter to form the arguments
                    appname = cmdline.Substring(0, pos);
                    // This skips the delimiter character itself. For example, "\"a b.exe\" -x"
                    // gives the name "a b.exe" and the arguments "-x".
                    args = cmdline.Remove(0, pos + 1).Trim();
                }
            }
        }
        #endregion
    }
}
