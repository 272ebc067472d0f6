// Stand-in for the maker's core library (Evritra.TVT.Core), which cannot be had.
// CFileSignedBinaryEvritra checks a file's Authenticode signature with Debian's osslsigncode,
// trusting the certificate file named by the registry value
// HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\TVT\Core\TrustedCertificate.
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Evritra.TVT.Core.Logging;

namespace Evritra.TVT.Core.File
{
    public class CFileSignedBinaryEvritra
    {
        private const string m_settingKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\TVT\Core";
        private const string m_settingValue = "TrustedCertificate";
        private string m_path;

        public CFileSignedBinaryEvritra(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// True only when the signature verifies against the trusted certificate and a signer's
        /// subject names Evritra.
        /// </summary>
        public bool verify()
        {
            bool bRet = false;

            try
            {
                string certificate = Registry.GetValue(m_settingKey, m_settingValue, null) as string;
                if (string.IsNullOrEmpty(certificate) || m_path == null)
                {
                    CLog.writeError("No trusted certificate or file to verify", "CFileSignedBinaryEvritra.verify");
                    return false;
                }

                ProcessStartInfo psi = new ProcessStartInfo("osslsigncode");
                psi.Arguments = "verify -in \"" + m_path.Replace('\\', '/') + "\" -CAfile \"" + certificate.Replace('\\', '/') + "\"";
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;

                using (Process process = Process.Start(psi))
                {
                    process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    if (process.ExitCode == 0)
                    {
                        foreach (string line in output.Split('\n'))
                        {
                            string trimmed = line.Trim();
                            if (trimmed.StartsWith("Subject:", StringComparison.Ordinal) &&
                                trimmed.IndexOf("Evritra", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                bRet = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CLog.writeException("Exception verifying " + m_path, "CFileSignedBinaryEvritra.verify", e);
                bRet = false;
            }

            return bRet;
        }
    }
}
