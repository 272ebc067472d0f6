/*
 * Entry point that enables visual styles and runs COptionsEngine. Exceptions are logged in Start,
 * and Main swallows anything that still escapes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Evritra.MCP.Core.Engine;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core;

namespace Evritra.MCP.Core.Options
{
	internal static class CProgram
	{
		public static IndexedResourceStrings LocalStrings = new IndexedResourceStrings();
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				Start(args);
			}
			catch
			{
			}
			
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Start(string[] args)
		{
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
                new COptionsEngine().Run(args);
			}
			catch (Exception e)
			{
				CLog.writeError(e.Message, "Creating COptionsEngine object:CProgram:Main(string[] args)");

			}
		}
		
	}
}
