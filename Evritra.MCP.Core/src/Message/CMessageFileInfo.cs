using System;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.Message
{
	/// <summary>
	/// One file of a message: its path relative to the message folder and the Base64 SHA-256 hash
	/// the local repository checks it against.
	/// </summary>
	[Serializable]
	public class CMessageFileInfo
	{
		private string m_PathToFile;
		private string m_Hash;

		public CMessageFileInfo(string pathToFile, string hash)
		{
			m_PathToFile = pathToFile;
			m_Hash = hash;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public CMessageFileInfo(CMessageFileInfo fileInfo)
		{
			if (fileInfo == null)
			{
				CLog.writeError("Null parameter: fileInfo", "CMessageFileInfo copy constructor");
				throw new ArgumentNullException("fileInfo", "CMessageFileInfo");
			}

			m_PathToFile = fileInfo.m_PathToFile;
			m_Hash = fileInfo.m_Hash;
		}

		public string PathToFile
		{
			get
			{
				return m_PathToFile;
			}
		}

		public string Hash
		{
			get
			{
				return m_Hash;
			}
		}
	}
}
