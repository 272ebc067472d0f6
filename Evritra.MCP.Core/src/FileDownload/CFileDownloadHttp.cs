using System;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.InetTools; 
using System.Net;
using System.Net.Cache; 
using System.IO;
using System.Text;

namespace Evritra.MCP.Core.FileDownload
{
    public class CFileDownloadHttp
    {
        string m_strUserAgent = null;
        /// <summary>
        /// 120000 ms is two minutes. It limits each stream read or write, not the wait for the
        /// response.
        /// </summary>
        readonly int m_readWriteTimeOut = 120000;//Millisenconds
        /// <summary>
        /// This is kept on the instance after a call. Once an overload sets it, later
        /// DownloadFiles(uris, downloadDir) calls on the same instance still send
        /// If-Modified-Since.
        /// </summary>
        DateTime? m_lastModified = null;

        public CFileDownloadHttp(string strUserAgent)
        {
            m_strUserAgent = strUserAgent;
        }

        /// <summary>
        /// Downloads the files passed in the uri array overwriting existing files.
        /// The date last modified will be retrieved from the server.
        /// </summary>
        /// <param name="uris">the array of URLS</param>
        /// <param name="downloadDir">The local download directory.</param>
        /// <returns>The array of CFileDownloadInfo objects, one for each URI that was passed in.</returns>
        public CFileDownloadInfoHttp[] DownloadFiles(Uri[] uris, string downloadDir)
        {
            // This stays null when no connection is available or the outer catch runs. Otherwise
            // it has one slot per URI, left null for null URIs and failed downloads.
            CFileDownloadInfoHttp[] downloadInfoArray = null;
            if (uris == null)
            {
                throw new ArgumentNullException("uris", "The parameter uris is null");
            }
            if (downloadDir == null)
            {
                throw new ArgumentNullException("downloadDir","The parameter downloadDir is null"); 
            }

            try
            {
                if (CToolsInet.IsInternetAvailable())
                {
                    downloadInfoArray = new CFileDownloadInfoHttp[uris.Length];
                    for (int i = 0; i < uris.Length; i++)
                    {
                        try
                        {
                            if ((null != uris[i]))
                            {
                                // Existing files are always deleted before writing in the batch
                                // download.
                                downloadInfoArray[i] = DownloadFile(uris[i], downloadDir, true);
                            }
                            else
                            {
                                CLog.writeError(@"the uri at index " + i + " is null", "Evritra.Core.MCP.FileDownload CFileDownloadHttp.DownloadFiles(Uri[] uris, string downloadDir)");
                            }
                        }
                        catch (Exception ex)
                        {
                            downloadInfoArray[i] = null;
                            CLog.writeException(ex.Message, "Evritra.Core.MCP.FileDownload CFileDownloadHttp.DownloadFiles(Uri[] uris, string downloadDir)", ex);
                        }
                    }
                }
                else
                {
                    CLog.writeInformation(@"A connection to the internet is not available", "Evritra.Core.MCP.FileDownload CFileDownloadHttp.DownloadFiles(Uri[] uris, string downloadDir)");
                }
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "Evritra.Core.MCP.FileDownload CFileDownloadHttp.DownloadFiles(Uri[] uris, string downloadDir)", ex);
            }
            return downloadInfoArray;
        }

        /// <summary>
        /// Downloads the files passed in the uri array overwriting existing files if the last heading value matches the 
        /// lastModified argument value
        /// </summary>
        /// <param name="uris">the array of URLS</param>
        /// <param name="lastModified"></param>
        /// <param name="downloadDir">The local download directory.</param>
        /// <returns>The array of CFileDownloadInfo objects, one for each URI that was passed in.</returns>
        public CFileDownloadInfoHttp[] DownloadFiles(Uri[] uris, DateTime? lastModified, string downloadDir)
        {
            // This overload requires a date; use the single-URI overload to pass none.
            if (!lastModified.HasValue)
            {
                throw new ArgumentNullException("lastModified", "The parameter lastModified is null");
            }
            m_lastModified = lastModified;
            return (DownloadFiles(uris, downloadDir));
        }

        /// <summary>
        /// Downloads the file to the downloadDir. If the file already exists it will be deleted 
        /// if the deleteExistingFile parameter is true.
        /// </summary>
        /// <param name="uri">The URI of the file</param>
        /// <param name="downloadDir">The local download directory.</param>
        /// <param name="deleteExistingFile">bool to indicate if an existing file should be deleted.</param>
        /// <returns>The CFileDownloadInfo object.</returns>
        public CFileDownloadInfoHttp DownloadFile(Uri uri, DateTime? lastModified, string downloadDir, bool deleteExistingFile)
        {
            m_lastModified = lastModified;
            return DownloadFile(uri, downloadDir, deleteExistingFile);
        }

        /// <summary>
        /// Gets the date the file was last modified on the server. This methods does not actually 
        /// download the file. 
        /// </summary>
        /// <param name="uri">The URI</param>
        /// <returns>The last modified date</returns>
        public DateTime? DateLastModified(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");
            }

            if (uri.Scheme != Uri.UriSchemeHttp &&
                uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new System.IO.InvalidDataException("the uri object must follow the http protocol");
            }

            DateTime? lastModified = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
      
            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(uri);
                request.AllowAutoRedirect = true;
                request.ReadWriteTimeout = m_readWriteTimeOut;

                if (!string.IsNullOrEmpty(m_strUserAgent))
                {
                    request.UserAgent = m_strUserAgent;
                }

                response = (HttpWebResponse)request.GetResponse();
                if (response != null)
                {
                    // The result is in UTC to match the value stored by DownloadFile.
                    lastModified = response.LastModified.ToUniversalTime();
                }
             }
             catch (WebException we)
             {
                CLog.writeException(we.Message, "Evritra.Core.MCP.FileDownload CFileDownloadHttp.DateLastModified(Uri? uri)", we);
                // Any failure returns null instead of throwing, so callers must handle a missing
                // date.
                lastModified = null;
             }
             catch (Exception ex)
             {
                CLog.writeException(ex.Message, "Evritra.Core.MCP.FileDownload CFileDownloadHttp.DateLastModified(Uri? uri)", ex);
                lastModified = null;
             }
             finally
             {
                // Closing the response hands its connection back for the next request.
                if (response != null)
                {
                    response.Close();
                }
             }

            return lastModified;
        }

        /// <summary>
        /// Downloads the file to the downloadDir. If the file already exists it will be deleted 
        /// if the deleteExistingFile parameter is true.
        /// </summary>
        /// <param name="uri">The URI of the file</param>
        /// <param name="downloadDir">The local download directory.</param>
        /// <param name="deleteExistingFile">bool to indicate if an existing file should be deleted.</param>
        /// <returns>The CFileDownloadInfo object.</returns>
        public CFileDownloadInfoHttp DownloadFile(Uri uri, string downloadDir, bool deleteExistingFile)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");
            }

            if (downloadDir == null)
            {
                throw new ArgumentNullException("downloadDir", "The parameter downloadDir is null");
            }


            CFileDownloadInfoHttp fileDownloadInfo = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            
            int bufferSize = 1024;
            byte[] buffer = new byte[bufferSize + 1];
            int count = 0;
            int totalBytesDownloaded = 0;
            long totalBytes = 0;

           try
            {
                // This is created before anything that can throw, so every catch below can set a
                // status on it.
                fileDownloadInfo = new CFileDownloadInfoHttp();
                request = (HttpWebRequest)HttpWebRequest.Create(uri);
                request.AllowAutoRedirect = true;
                request.ReadWriteTimeout = m_readWriteTimeOut;
                // Refresh makes any cached copy be revalidated with the server, so a stale local
                // cache is not returned.
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Refresh);
                
                if (m_lastModified.HasValue)
                {
                    // If the file is unchanged, the server answers 304 and GetResponse throws a
                    // WebException. The catch below records NotModified, writes no file and logs
                    // nothing.
                    request.IfModifiedSince = m_lastModified.Value;
                }

                if (!string.IsNullOrEmpty(m_strUserAgent))
                {
                    request.UserAgent = m_strUserAgent;
                }

                response = (HttpWebResponse)request.GetResponse();
                if (response != null)
                {
                    fileDownloadInfo.DateLastModified = response.LastModified.ToUniversalTime();
                    fileDownloadInfo.DownloadDir = downloadDir;
                    fileDownloadInfo.HttpStatus = response.StatusCode;
                    string[] tokens = null;
                    // The file name is the last path segment of the final URI after redirects, so
                    // /a/b/notice.xml gives notice.xml. A root path yields no tokens, and the
                    // index of -1 throws; the general catch then reports ExpectationFailed.
                    tokens = response.ResponseUri.AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (null == tokens)
                    {
                        throw new System.IO.InvalidDataException("The FileName tokens from the ResponseUri.AbsolutePath are Null");
                    }
                    fileDownloadInfo.FileName = tokens[tokens.Length - 1];

                    if (!System.IO.Directory.Exists(downloadDir))
                    {
                        System.IO.Directory.CreateDirectory(fileDownloadInfo.DownloadDir);
                    }

                    if (fileDownloadInfo.FileName == null || fileDownloadInfo.FileName.Length == 0)
                    {
                        throw new InvalidDataException(("No File Name Could be obtained from the URL " + uri.AbsoluteUri));
                    }

                    if (deleteExistingFile && System.IO.File.Exists(fileDownloadInfo.AbsoluteFileName))
                    {
                        System.IO.File.Delete(fileDownloadInfo.AbsoluteFileName);
                    }

                    // ContentLength is -1 when the server sends no length. The size check then
                    // fails and an error is logged, although the written file is kept with the
                    // server's status; a size other than an announced length is a failed download.
                    totalBytes = response.ContentLength;
                    reader = new BinaryReader(response.GetResponseStream(), Encoding.Default);
                    // CreateNew throws an IOException if the file still exists, which happens when
                    // deleteExistingFile is false. That is reported as ExpectationFailed.
                    writer = new BinaryWriter(new FileStream(fileDownloadInfo.AbsoluteFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None));

                    count = reader.Read(buffer, 0, bufferSize);
                    while (count > 0)
                    {
                        totalBytesDownloaded += count;
                        writer.Write(buffer, 0, count);
                        count = reader.Read(buffer, 0, bufferSize);
                    }

                    if (totalBytes == totalBytesDownloaded)
                    {
                        fileDownloadInfo.HttpStatus = response.StatusCode;
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            CLog.writeInformation("File downloaded from server: '" + uri.OriginalString, "CFileDownloadHttp.DownloadFile");
                        }
                    }
                    else
                    {
                        CLog.writeError("The file size of the downloaded file " + uri.AbsolutePath + " is not the same as the file size of the file on the server", "Evritra.Core.MCP.FileDownload DownloadFile(Uri uri, string downloadDir, bool deleteExistingFile)");
                        fileDownloadInfo.HttpStatus = (totalBytes < 0) ? response.StatusCode : HttpStatusCode.ExpectationFailed;
                    }
                }
            }
            catch (WebException we)
            {
                HttpWebResponse httpWebResponse = we.Response as HttpWebResponse;
                if (httpWebResponse == null)
                {
                    CLog.writeException(we.Message, "Evritra.Core.MCP.FileDownload DownloadFile(Uri uri, string downloadDir, bool deleteExistingFile)", we);
                    // ExpectationFailed marks failures with no HTTP response, such as name
                    // resolution errors, timeouts or local IO faults.
                    fileDownloadInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
                }
                else
                {
                    if (httpWebResponse.StatusCode != HttpStatusCode.NotModified)
                    {
                        CLog.writeException(we.Message, "Evritra.Core.MCP.FileDownload DownloadFile(Uri uri, string downloadDir, bool deleteExistingFile)", we);
                    }

                    fileDownloadInfo.HttpStatus = httpWebResponse.StatusCode;
                }
            }
            catch (IOException ioex)
            {
                CLog.writeException(ioex.Message, "Evritra.Core.MCP.FileDownload DownloadFile(Uri uri, string downloadDir, bool deleteExistingFile)", ioex);
                fileDownloadInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
            }
            catch (Exception ex)
            {
                CLog.writeException(ex.Message, "Evritra.Core.MCP.FileDownload DownloadFile(Uri uri, string downloadDir, bool deleteExistingFile)", ex);
                fileDownloadInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
            }
            finally
            {
                // Closing the writer flushes and closes the file stream, so a partial file is
                // released even after an error; closing the response releases its connection.
                if (reader != null)
                {
                    reader.Close();
                }
                if (writer != null)
                {
                    writer.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            return fileDownloadInfo;
        }

    }
}
