using System;
using System.Runtime.InteropServices;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.MessageControl
{
	/// <summary>
	/// Default external implementation.
	/// </summary>
	[ComVisible(true)]
	public class CDefaultExternal
	{
		/// <summary>
		/// Returned unchanged through host; stays null until a caller sets it.
		/// </summary>
		private Object m_host;

		public CDefaultExternal()
		{}

		/// <summary>
		/// Object providing additional functionality to the HTML control
		/// </summary>
		public Object host
		{
			get
			{
				return this.m_host;
			}
			set
			{
				this.m_host = value;
			}
		}
	}
}
