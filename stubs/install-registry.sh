#!/bin/bash
# Stand-in for the installer's registry values, which the product's installer (not had) writes:
# puts them into Mono's registry (/etc/mono/registry) with Mono's C# shell.
#   install-registry.sh INSTALL_DIR TOC_URL CERT_FILE
# INSTALL_DIR: the install folder (InstallDir, also under Wow6432Node for MCPPrep.exe on 64-bit Mono);
# TOC_URL: the server repository's TOC address (ServerRepositoryAddress), e.g.
#   http://www.vendor.example:8000/toc.cab;
# CERT_FILE: the certificate that CFileSignedBinaryEvritra trusts (TVT\Core TrustedCertificate).
# Optional values from the environment: MCP_ALLOW_MARKETING (default 1), MCP_TEST_MODE (0),
# MCP_MIN_HOURS_BETWEEN_SYNC (24), MCP_MIN_DAYS_BETWEEN_MESSAGES (7).
# The CAB decompression add-in is registered as DecompressionAddIns\Cab. (csharp exits with 0 after
# an exception, hence the catch.)
set -euo pipefail

if [ $# -ne 3 ]; then
    echo "usage: $0 INSTALL_DIR TOC_URL CERT_FILE" >&2
    exit 2
fi

export MCP_REG_INSTALL_DIR=$(realpath -m "$1")
export MCP_REG_TOC_URL=$2
export MCP_REG_CERT_FILE=$(realpath -m "$3")
export MCP_ALLOW_MARKETING=${MCP_ALLOW_MARKETING:-1}
export MCP_TEST_MODE=${MCP_TEST_MODE:-0}
export MCP_MIN_HOURS_BETWEEN_SYNC=${MCP_MIN_HOURS_BETWEEN_SYNC:-24}
export MCP_MIN_DAYS_BETWEEN_MESSAGES=${MCP_MIN_DAYS_BETWEEN_MESSAGES:-7}

csharp -e '
try
{
    Func<string, string> env = System.Environment.GetEnvironmentVariable;
    string mcp = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Message Center Plus";
    Microsoft.Win32.Registry.SetValue(mcp, "InstallDir", env("MCP_REG_INSTALL_DIR"));
    Microsoft.Win32.Registry.SetValue(mcp, "ServerRepositoryAddress", env("MCP_REG_TOC_URL"));
    Microsoft.Win32.Registry.SetValue(mcp, "Version", "1.0.0.0");
    Microsoft.Win32.Registry.SetValue(mcp, "AllowMarketingMessages", int.Parse(env("MCP_ALLOW_MARKETING")));
    Microsoft.Win32.Registry.SetValue(mcp, "TestMode", int.Parse(env("MCP_TEST_MODE")));
    Microsoft.Win32.Registry.SetValue(mcp, "MinimumHoursBetweenSync", int.Parse(env("MCP_MIN_HOURS_BETWEEN_SYNC")));
    Microsoft.Win32.Registry.SetValue(mcp, "MinimumDaysBetweenMessages", int.Parse(env("MCP_MIN_DAYS_BETWEEN_MESSAGES")));
    Microsoft.Win32.Registry.SetValue(mcp + @"\DecompressionAddIns\Cab", "dllPath", "Evritra.MCP.Stubs.CabDecompressionAddIn.dll");
    Microsoft.Win32.Registry.SetValue(mcp + @"\DecompressionAddIns\Cab", "class", "Evritra.MCP.Stubs.CCabDecompressionAddIn");
    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Evritra\Message Center Plus", "InstallDir", env("MCP_REG_INSTALL_DIR"));
    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\TVT\Core", "TrustedCertificate", env("MCP_REG_CERT_FILE"));
}
catch (System.Exception e)
{
    System.Console.Error.WriteLine(e.Message);
    System.Environment.Exit(1);
}
'
