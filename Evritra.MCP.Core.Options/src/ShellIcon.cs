using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.Options
{
    public static class ShellIcon
    {
        private static Icon m_icon;

        /// <summary>
        /// Returns Icons with various sizes.
        /// </summary>
        public static Icon GetSmallIcon(string fileName)
        {
            return GetIcon(fileName, Win32.SHGFI_SMALLICON);
        }

        /// <summary>
        /// Returns Icons with various sizes.
        /// </summary>
        public static Icon GetLargeIcon(string fileName)
        {
            return GetIcon(fileName, Win32.SHGFI_LARGEICON);
        }

        /// <summary>
        /// Lanching the icon associated to exe
        /// </summary>
        /// <param name="fileName">exe fileName</param>
        /// <param name="flags">uint flags</param>
        /// <returns>Image</returns>
        private static Icon GetIcon(string fileName, uint flags)
        {
            SHFILEINFO shfi = new SHFILEINFO();
            m_icon = null;

            try
            {
                // The structure size is passed so the shell knows the buffer length. SHGFI_ICON
                // asks it to fill hIcon.
                Win32.SHGetFileInfo(fileName, 0, ref shfi, (uint)Marshal.SizeOf(shfi),
                                    Win32.SHGFI_ICON | flags);

                Icon icon = Icon.FromHandle(shfi.hIcon);
                // The icon is cloned before DestroyIcon because Icon.FromHandle does not own the
                // handle, and the handle is invalid once destroyed.
                m_icon = (Icon)icon.Clone();
                Win32.DestroyIcon(shfi.hIcon);
                icon.Dispose();
            }
            catch (Exception ex)
            {
                CLog.writeError("Message = " + ex.Message + "\nStackTrace = " + ex.StackTrace,
                    "Loading Associated Icon from EXE. ShellIcon:private static Icon GetIcon(string fileName, uint flags)", 0L, null, null);
            }

            // On failure this returns null. The returned icon is shared through the static field.
            return m_icon;
        }
    }

    /// <summary>
    /// field of struct used by SHGetFileInfo function
    /// </summary>
    public struct SHFILEINFO
    {
        /// <summary>
        /// Field order and types must match the native SHFILEINFO layout exactly for marshalling.
        /// </summary>
        public IntPtr hIcon;
        public IntPtr iIcon;
        public uint dwAttributes;

        /// <summary>
        /// The lengths 260 and 80 are fixed by the native structure and must not change.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    };

    /// <summary>
    /// Internal class containing fields and struct to  
    /// Create Methods
    /// </summary>
    internal class Win32
    {
        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath,
                                                  uint dwFileAttributes,
                                                  ref SHFILEINFO psfi,
                                                  uint cbSizeFileInfo,
                                                  uint uFlags);

        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);

        public const uint SHGFI_ICON = 0x000000100;     // get icon
        /// <summary>
        /// SHGFI_LARGEICON is zero, so a large icon is returned whenever the small icon bit is not
        /// set.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;    // get small icon
    };
}
