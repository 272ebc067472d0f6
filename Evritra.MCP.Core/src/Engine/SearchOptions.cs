using System;

namespace Evritra.MCP.Core.Engine
{
    /// <summary>
    /// A flags enum, so values can be combined bitwise.
    /// </summary>
    [Flags]
    public enum SearchOptions
    {
        /// <summary>
        /// Single bit. Any new members need distinct powers of two.
        /// </summary>
        IgnoreDisplayRules = 0x1,
        /// <summary>
        /// Every active, unexpired message, including those already shown.
        /// </summary>
        Alive = 0x2,
    }
}
