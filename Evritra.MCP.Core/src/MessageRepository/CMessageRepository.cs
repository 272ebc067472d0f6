/*
 * Declares an abstract repository contract for checking whether a message exists and loading an
 * untyped list from a file URI.
 */
using System;
using System.Security;
using System.Collections;

using Evritra.TVT.Core.File;
using Evritra.TVT.Core.Logging;

using Evritra.MCP.Core.Message;

namespace Evritra.MCP.Core.MessageRepository
{
    public abstract class CMessageRepository
    {
        /// <summary>
        /// Both bool flags here and in Load are passed by ref, so an implementation can change the
        /// caller's value.
        /// </summary>
        public abstract bool Exists(CMessage message, ref bool modified);
        public abstract ArrayList Load(Uri filePath, ref bool bForceReload);
    }
}
