// Stand-in for the maker's core library (Evritra.TVT.Core), which cannot be had.
// CSystem describes this machine: the platform from the runtime, the machine type, model and
// chassis from the firmware's DMI tables (/sys/class/dmi/id); MachineInfo is null where they
// cannot be read.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Evritra.TVT.Core.Sys
{
    public enum ProcessorArchitectures
    {
        None,
        x86,
        x64,
        Arm,
        Arm64
    }

    public enum OSFamilies
    {
        None,
        Windows,
        Linux,
        MacOS
    }

    /// <summary>
    /// SMBIOS chassis types, by their SMBIOS numbers.
    /// </summary>
    public enum ChasisTypes
    {
        Unknown = 2,
        Desktop = 3,
        Low_profile_Desktop = 4,
        Mini_Tower = 6,
        Tower = 7,
        Portable = 8,
        Laptop = 9,
        Notebook = 10,
        Docking = 12,
        All_in_One = 13,
        SubNotebook = 14
    }

    public class CPlatformInfo
    {
        public ProcessorArchitectures ProcessorArchitecture { get; internal set; }
        public OSFamilies OSFamily { get; internal set; }
        public string ServicePack { get; internal set; }
        public string Build { get; internal set; }
    }

    public class CMachineInfo
    {
        public string MachineType { get; internal set; }
        public string Model { get; internal set; }
        public ChasisTypes ChasisType { get; internal set; }
    }

    public static class CSystem
    {
        private const string m_dmiFolder = "/sys/class/dmi/id";

        public static readonly CPlatformInfo PlatformInfo = ReadPlatformInfo();
        public static readonly CMachineInfo MachineInfo = ReadMachineInfo();

        private static CPlatformInfo ReadPlatformInfo()
        {
            CPlatformInfo info = new CPlatformInfo();

            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X86: info.ProcessorArchitecture = ProcessorArchitectures.x86; break;
                case Architecture.X64: info.ProcessorArchitecture = ProcessorArchitectures.x64; break;
                case Architecture.Arm: info.ProcessorArchitecture = ProcessorArchitectures.Arm; break;
                case Architecture.Arm64: info.ProcessorArchitecture = ProcessorArchitectures.Arm64; break;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) info.OSFamily = OSFamilies.Windows;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) info.OSFamily = OSFamilies.Linux;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) info.OSFamily = OSFamilies.MacOS;

            info.ServicePack = Environment.OSVersion.ServicePack ?? "";
            info.Build = Environment.OSVersion.Version.Build.ToString();
            return info;
        }

        /// <summary>
        /// The machine type is the first four characters of the product name, the model the rest
        /// (e.g. "20HRCTO1WW" gives "20HR" and "CTO1WW").
        /// </summary>
        private static CMachineInfo ReadMachineInfo()
        {
            try
            {
                string product = System.IO.File.ReadAllText(Path.Combine(m_dmiFolder, "product_name")).Trim();
                int chassis = int.Parse(System.IO.File.ReadAllText(Path.Combine(m_dmiFolder, "chassis_type")).Trim());

                CMachineInfo info = new CMachineInfo();
                info.MachineType = product.Length > 4 ? product.Substring(0, 4) : product;
                info.Model = product.Length > 4 ? product.Substring(4) : "";
                info.ChasisType = Enum.IsDefined(typeof(ChasisTypes), chassis) ? (ChasisTypes)chassis : ChasisTypes.Unknown;
                return info;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
