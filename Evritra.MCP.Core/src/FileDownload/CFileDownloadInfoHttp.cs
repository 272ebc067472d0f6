using System;
using System.Net;
using Evritra.MCP.Core.Configuration;

namespace Evritra.MCP.Core.FileDownload
{
    /// <summary>
    /// This class has information about how to save a htt responce to the filesystem
    /// When consturcting an object of this class. All the members need to be initialized. 
    /// Thus none of properties are NULL
    /// </summary>
    public class CFileDownloadInfoHttp
    {
        private String                  m_downloadDir;
        private String                  m_fileName;
        private HttpStatusCode?         m_httpStatusCode;
        private DateTime?               m_dateLastModified;

        /// <summary>
        /// All four arguments must be non-null; any null one throws ArgumentNullException before a
        /// field is assigned, so no object is left half built.
        /// </summary>
        public CFileDownloadInfoHttp(
            String                  downloadDir,
            String                  fileName,
            HttpStatusCode?         httpStatusCode,
            DateTime?               dateLastModified
            )
        {
            if (downloadDir == null) 
            {
                throw new ArgumentNullException("downloadDir", "The parameter downloadDir is null" );
            }
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName", "the parameter fileName is null");
            }
            if (httpStatusCode == null) 
            {
                throw new ArgumentNullException("httpStatusCode", "the parameter httpStatusCode is null");
            }
            if (dateLastModified == null)
            {
                throw new ArgumentNullException("dateLastModified", "the parameter dateLastModified is null");
            }
            m_downloadDir       = downloadDir;
            m_fileName          = fileName;
            m_httpStatusCode    = httpStatusCode;
            m_dateLastModified  = dateLastModified;
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        public CFileDownloadInfoHttp()
        {
        }

        /// <summary>
        /// The Directory to download the file
        /// </summary>
        public String DownloadDir
        {
            get 
            { 
                return m_downloadDir; 
            }
            // Unlike HttpStatus and DateLastModified, this setter accepts null.
            set 
            {
                m_downloadDir = value; 
            }
        }
        
        /// <summary>
        /// The File name to be saved
        /// </summary>
        public String FileName
        {
            get 
            { 
                return m_fileName; 
            }
            set 
            {
                m_fileName = value; 
            }
        }
        
        /// <summary>
        /// The Full path name of the file
        /// </summary>
        public String AbsoluteFileName
        {
            get
            {
                // A single backslash is placed between directory and name with no check for one
                // already present. For example "C:\dl" and "a.xml" give "C:\dl\a.xml", while
                // "C:\dl\" and "a.xml" give "C:\dl\\a.xml".
                return m_downloadDir + @"\" + m_fileName;
            }
        }

        /// <summary>
        /// HTTP Status will be also returned between BITS plugin and a client
        /// To prevent the inconsistency of information between bits plugin and a client
        /// client need also to have this member.
        /// </summary>
        public HttpStatusCode? HttpStatus
        {
            get 
            { 
                return m_httpStatusCode; 
            }
            set
            {
                // The type is nullable, but null is refused here, so the property can be null only
                // on an object made with the default constructor.
                if (value == null) 
                {
                    throw new ArgumentNullException("value", "The setter value is null");
                }
                m_httpStatusCode = value;
            }
        }

        /// <summary>
        /// The Last Modified Time (GMT) the MC needs to check
        /// </summary>
        public DateTime? DateLastModified
        {
            get 
            { 
                return m_dateLastModified; 
            }
            set 
            {
                // As with HttpStatus, null is refused, so only the default constructor leaves this
                // unset.
                if (value == null) 
                {
                    throw new ArgumentNullException("value", "the setter value is null");
                }
                m_dateLastModified = value;
            }
        }
    }
}
