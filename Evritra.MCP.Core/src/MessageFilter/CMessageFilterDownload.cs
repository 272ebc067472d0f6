/*
 * Decides whether a downloaded message is kept for this machine by running it through a chain of
 * checks. The checks compare the message with the machine's type-model string and chassis, the
 * installed product version in the registry and the marketing setting in configuration. Keep runs
 * them in a fixed order and stops at the first rejection. The machine values are read once into
 * static fields when the class is first used. Some checks throw on bad message data rather than
 * returning false.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Evritra.TVT.Core.Logging;
using Evritra.TVT.Core.Sys;

namespace Evritra.MCP.Core.MessageFilter
{
    internal class CMessageFilterDownload : CMessageFilterCommon
    {
        /// <summary>
        /// Machine type followed by model with no separator; empty when machine info is
        /// unavailable, which makes every MTM check pass.
        /// </summary>
        static private string m_MTM = CSystem.MachineInfo != null ? CSystem.MachineInfo.MachineType + CSystem.MachineInfo.Model : "";
        /// <summary>
        /// Unknown when machine info is unavailable, so messages asking for Laptop or Desktop then
        /// fail the form factor check.
        /// </summary>
        static private ChasisTypes m_chassis = CSystem.MachineInfo != null ? CSystem.MachineInfo.ChasisType : ChasisTypes.Unknown;
        /// <summary>
        /// Returns false as soon as one check rejects, so later checks never run for that message;
        /// the expiry check rejects on true while all the others reject on false.
        /// </summary>
        protected override bool Keep(CMessage msg)
        {
            if (!ValidateUTS(msg)) return false;
            if (!ValidateTestMode(msg)) return false;
            if (!ValidateType(msg)) return false;
            if (!ValidateCulture(msg)) return false;
            if (!ValidatePlatform(msg)) return false;
            if (!ValidateFormFactor(msg)) return false;
            if (IsExpired(msg)) return false;
            if (!ValidateMTM(msg)) return false;
            return true;
        }

        // Indicate whether UTS software update is applicable.  Do not filter out any other updates.
        private static bool ValidateUTS(CMessage msg)
        {
            // Only self-update messages are version-checked here; every other type passes.
            if (msg.Type != MessageTypes.UpdateThyself)
                return true;
            try
            {
                // Determine what system version is being installed
                Version messageVersion;
                // A leading "UTS" in any case is stripped before parsing, so "UTS2.5.1" and
                // "2.5.1" both give 2.5.1, which counts as newer than an installed 2.5 because an
                // absent build part compares lower.
                if (String.Compare(msg.Name, 0, "UTS", 0, 3, StringComparison.OrdinalIgnoreCase) == 0)
                    messageVersion = new Version(msg.Name.Remove(0, 3));
                else
                    messageVersion = new Version(msg.Name);

                // Determine what version is intalled
                Version version = new Version((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Message Center Plus", "Version", null));

                // Determine whether the install version is greater than what is currently installed.
                return (messageVersion > version);
            }
            catch (Exception e)
            {
                CLog.writeException("Unexpected error determining whether UTS update '" + msg.Name + "' is applicable",
                    "CMessageFilterDownload.ValidateUTS", e, 0, null, null);
            }
            // Any failure, such as a missing registry value or a name that does not parse as a
            // version, makes the update not applicable.
            return false;
        }

        private static bool ValidateMTM(CMessage msg)
        {
            return ValidateObjects(msg, msg.RetrieveMTM(), IsCurrentMTM);
        }

        private static bool IsCurrentMTM(CMessage msg, object obj)
        {
            if (obj == null)
            {
                CLog.writeError("Null MTM parameter", "Inspecting MTM value for message '" + msg.Name + "'", 0, null, null);
                throw new ArgumentNullException("obj");
            }
            string mtm = obj as string;
            if (mtm == null)
            {
                CLog.writeError("MTM parameter is not of type System.String", "Inspecting MTM value for message '" + msg.Name + "'", 0, null, null);
                throw new InvalidCastException("Unable to cast " + obj.GetType().Name + " to System.String");
            }

            // if the machine's MTM is not known, we can just return true
            if (String.IsNullOrEmpty(m_MTM))
            {
                return true;
            }
            else
            {
                // Dashes are removed from the message's pattern, so "1234-AB*" is matched as
                // "1234AB*", case-insensitively, against the machine string.
                return Regex.IsMatch(m_MTM, WildcardToRegex(mtm.Replace("-", null)), RegexOptions.IgnoreCase);
                //  Replace the '-' char since filter message data doesn't include it.
            }
        }

        /// <summary>
        /// Type is tested as a set of bits, so a message that carries the marketing bit among
        /// others is still dropped when configuration disallows marketing.
        /// </summary>
        private static bool ValidateType(CMessage msg)
        {
            //Validate that we allow marketing messages
            if ((MessageTypes.Marketing & msg.Type) != 0 && CMessageCenterConfiguration.Data.AllowMarketingMessages == false)
            {
                return false;
            }
            return true;
        }

        private static bool ValidateFormFactor(CMessage msg)
        {
            bool satisfied = false;
            switch (msg.FormFactor)
            {
                case FormFactors.DontCare:
                    satisfied = true;
                    break;
                case FormFactors.Laptop:
                    switch (m_chassis)
                    {
                        case ChasisTypes.Portable:
                        case ChasisTypes.Laptop:
                        case ChasisTypes.Notebook:
                        case ChasisTypes.Docking:
                        case ChasisTypes.SubNotebook: satisfied = true; break;
                    }
                    break;
                case FormFactors.Desktop:
                    switch (m_chassis)
                    {
                        case ChasisTypes.Desktop:
                        case ChasisTypes.Low_profile_Desktop:
                        case ChasisTypes.Mini_Tower:
                        case ChasisTypes.Tower:
                        case ChasisTypes.All_in_One: satisfied = true; break;
                    }
                    break;
                // Any form factor outside the three known values is logged and thrown rather than
                // treated as a mismatch.
                default:
                    LogBadValue(msg, "FormFactor", msg.FormFactor);
                    throw new ArgumentOutOfRangeException("msg", msg.FormFactor, "Unrecognized value for form factor");
            }
            return satisfied;
        }
    }
}
