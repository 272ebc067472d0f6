using System;
using System.Globalization;
using System.Management;
using System.Net;
using System.Net.Sockets;

using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.InetTools
{
	#region Class Definition

	/// <summary>
	/// Static helpers for checking internet and adapter availability.
	/// </summary>
	public sealed class CToolsInet
	{
		#region Declarations

		private static string ibmHostName = "www.ibm.com";
		private static string evritraHostName = "www.vendor.example";
		private static string googleHostName = "www.google.com";

		// null means we haven't determined availability yet
		// True/False can be cached, but not distinguish between "still need to test" and "tested it, but false"
		private static bool? m_IsInternetAvailable = null;

		#endregion // Declarations


        #region Constructors

        /// <summary>
        /// This is considered a utility class and should only have static methods and the default
        /// constructor blocked. This results in a FxCop warning to implement a private constructor.
        /// Private constructor was so created to block the default constructor.
        /// </summary>
        private CToolsInet()
        { }
        #endregion        


        #region Public Methods
        /// <summary>
		/// Test if a web resource is available using a .NET Webrequest
		/// <remarks>
		/// This does not guarantee that the resource itself is a media file that can be played.
		/// </remarks>
		/// </summary>
		/// <param name="netAddress">Network address for a resource for which availability should be determined</param>
		/// <returns>True if the web resource is available, false if it isn't. False will also be returned if n argument is null</returns>
		/// <exception cref="ArgumentNullException">Network address resource that is requested cannot be null</exception>
		/// <exception cref="ArgumentException">Network address must be a valid http URL</exception>
		public static bool IsWebResourceAvailable( Uri netAddress )
		{
			// Validate input argument
			if(netAddress == null)
				throw new ArgumentNullException("netAddress", "URI argumnet cannot be null");
			// Only the text prefix is checked, so any address whose original string starts with
			// "http", including https, passes.
			if(!netAddress.OriginalString.StartsWith("http", StringComparison.Ordinal) ||
				!netAddress.OriginalString.StartsWith("http", StringComparison.Ordinal))
				throw new ArgumentException("URL argument must use the HTTP protocol");

			bool canConnect = false;
			HttpWebRequest httpWebReq = null;
			HttpWebResponse httpWebResp = null;
			try
			{
				// Create a reserouce request of the resource and cast the response as http
				httpWebReq = (HttpWebRequest)WebRequest.Create(netAddress);
				// Ask the resource for its status
				httpWebResp = (HttpWebResponse)httpWebReq.GetResponse();				

				// The response is read before the request is aborted. A ContentLength of -1 means
				// the length is unknown and is treated as unavailable.
				httpWebReq.Abort();
				// if status is OK and Content-Length has a length then set return as true
				if(httpWebResp.StatusCode == HttpStatusCode.OK && httpWebResp.ContentLength > -1)
					canConnect = true;
			}
			catch (WebException webEx)
			{
				CLog.writeException(webEx.Message, "Evritra.MCP.Core.InetTools.CToolsInet IsWebResourceAvailable(Uri netAddress)", webEx);
				canConnect = false;
			}
			catch (Exception e)
			{
				CLog.writeException(e.Message, "Evritra.MCP.Core.InetTools.CToolsInet IsWebResourceAvailable(Uri netAddress)", e);
				canConnect = false;
			}
			return canConnect;
		}

		/// <summary>
		/// This function checks to see if internet is currently available.
		/// </summary>
		/// <returns>True if a internet connection is available; false otherwise</returns>
		public static bool IsInternetAvailable()
		{
			// Only the first call does lookups. Every later call returns the cached value, true or
			// false.
			if (null == m_IsInternetAvailable)
			{
				// The result is kept in a local and stored once the lookups are done, so a second
				// caller meanwhile does its own lookups instead of reading a provisional false.
				bool isAvailable = false; // the default is false

				// Hosts are tried in order and the first one resolving to at least one address
				// ends the search. A failed lookup is logged and the next host is tried.
				string[] hostNames = new string[3] 
					{ 
						evritraHostName, ibmHostName, googleHostName 
					};

				try
				{
					foreach (string hostName in hostNames)
					{
						try
						{
							IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
							if ((hostEntry.AddressList != null) && (hostEntry.AddressList.Length > 0))
							{
								isAvailable = true;
								break; 
							}
						}
						catch (SocketException socketEx)
						{
							CLog.writeException("Message = " + socketEx.Message, "Evritra.MCP.Core.InetTools.CToolsInet IsWebResourceAvailable(Uri netAddress)", socketEx);
						}
					}

					if (isAvailable == false)
					{
						CLog.writeWarning("An internet connection is unavailable.", "Evritra.MCP.Core.InetTools.CToolsInet.IsInternetAvailable()");

					}
				}
				catch (ArgumentException argEx)
				{
					CLog.writeException(argEx.Message, "Evritra.MCP.Core.InetTools.CToolsInet IsInternetAvailable()", argEx);
				}
				catch (Exception exp)
				{
					CLog.writeException(exp.Message,"Evritra.MCP.Core.InetTools.CToolsInet IsInternetAvailable()", exp);
				}
				m_IsInternetAvailable = isAvailable;
			}
			return (bool)m_IsInternetAvailable;
		}		

		/// <summary>
		/// Checks for the status of current network adapter.
		/// <remarks>
		/// This function is also useful, for example, for checking whether to use an app that requires a network adapater.
		/// </remarks>
		/// </summary>
		/// <returns>True if the network adapter is connected; false otherwise, including if the determination can't be made for some reason.</returns>
		public static bool IsNetworkAdapterAvailable()
		{
			bool result = false;
			try
			{
				ManagementObjectSearcher searcher;
				searcher = new ManagementObjectSearcher("SELECT NetConnectionStatus FROM Win32_NetworkAdapter");
				foreach (ManagementObject mo in searcher.Get())
				{
					if (mo["NetConnectionStatus"] != null)
					{
						// NetConnectionStatus 2 means Connected
						if (Convert.ToInt32(mo["NetConnectionStatus"], CultureInfo.InvariantCulture).Equals(0x2))
						{
							result = true;
							break;
						}
					}
				}
				// Dispose is skipped when an exception escapes the loop.
				searcher.Dispose();
			}
			// The user did not have the permissions necessary to obtain the instances,
			// or no security privilege is associated with the specified object.
			catch (System.Security.SecurityException secEx)
			{
				CLog.writeException(secEx.Message, "Evritra.MCP.Core.InetTools.CToolsInet IsNetworkAdapterAvailable()", secEx);
				result = false;
			}
			catch (System.InvalidCastException invCastEx)
			{
				CLog.writeException(invCastEx.Message, "Evritra.MCP.Core.InetTools.CToolsInet IsNetworkAdapterAvailable()", invCastEx);
				result = false;
			}
			catch (Exception e)
			{
				CLog.writeException(e.Message, "Evritra.MCP.Core.InetTools.CToolsInet IsNetworkAdapterAvailable()", e);
				result = false;
			}
			return result;
		}
		#endregion // Public Methods
	}
	#endregion // Class Definition
}
