using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.MessageRepository
{
    /// <summary>
    /// The explicit numbers are part of the contract, so values that are stored or compared stay
    /// stable.
    /// </summary>
    public enum TocDownloadStatusValues
    {
        DownloadSuccess = 0,	// the last time we checked, we could connect and the TOC file was good
        DownloadFail = 1,	// the last time we checked, things were b0rk3n
        NotDownloaded = 2,	// the last time we checked, we didn't attempt
        /// <summary>
        /// Means no download has ever happened, which is different from NotDownloaded, where no
        /// attempt was made on the last check.
        /// </summary>
        Unknown = 3			// we don't know: never downloaded before
	}
}
