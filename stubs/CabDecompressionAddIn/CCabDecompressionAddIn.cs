// Stand-in for the CAB decompression add-in that the installer registers (registry key
// HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Message Center Plus\DecompressionAddIns), which cannot be had.
// It reports the extension "cab" and extracts a cabinet with Debian's cabextract.
using System;
using System.Collections;
using System.Diagnostics;
using Evritra.MCP.Core.DecompressionAddIn;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Stubs
{
    public class CCabDecompressionAddIn : CDecompressionAddIn
    {
        /// <summary>
        /// The factory creates the add-in with Activator.CreateInstance and asks
        /// IsExtentionSupported at once, so the extension list is filled here.
        /// </summary>
        public CCabDecompressionAddIn()
        {
            ArrayList supportedExtList = new ArrayList();
            GetSupportedExtentions(supportedExtList);
            SetSupportedExtentions(supportedExtList);
        }

        public override bool GetSupportedExtentions(ArrayList supportedExtList)
        {
            supportedExtList.Add("cab");
            return true;
        }

        /// <summary>
        /// Extracts the cabinet's files into uncompressLocation; true when cabextract exits with 0.
        /// </summary>
        public override bool Decompress(string pathToCabFile, string uncompressLocation)
        {
            bool retVal = false;

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("cabextract");
                psi.Arguments = "-q -d \"" + uncompressLocation.Replace('\\', '/') + "\" \"" + pathToCabFile.Replace('\\', '/') + "\"";
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;

                using (Process process = Process.Start(psi))
                {
                    process.StandardOutput.ReadToEndAsync();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode == 0)
                    {
                        retVal = true;
                    }
                    else
                    {
                        CLog.writeError("cabextract failed with exit code " + process.ExitCode + " on " + pathToCabFile + ": " + error.Trim(), "Evritra.MCP.Stubs.CCabDecompressionAddIn Decompress(string pathToCabFile, string uncompressLocation)");
                    }
                }
            }
            catch (Exception e)
            {
                CLog.writeException(e.Message, "Evritra.MCP.Stubs.CCabDecompressionAddIn Decompress(string pathToCabFile, string uncompressLocation)", e);
                retVal = false;
            }

            return retVal;
        }
    }
}
