using System;
using System.Security;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.Message
{
	/// <summary>
	/// Bit flags, so one value can carry several message kinds, such as System | Critical.
	/// </summary>
	[Flags]
	public enum MessageTypes
	{
		Marketing = 0x1,
		System = 0x2,
        UpdateThyself = 0x4,
        Critical = 0x8,
        RebootRequired = 0x10,
        DesktopMessage = 0x20,
        ViewAllMessage = 0x40,

        // The names the option pages and the popup use for the kinds above
        CriticalNews = Critical,
        UsefulTips = System,
        ExclusiveOffers = Marketing,

        // Every kind of message a user can receive, and every bit this enum defines
        AllMessages = Marketing | System | UpdateThyself | Critical | RebootRequired,
        AllMessageTypes = AllMessages | DesktopMessage | ViewAllMessage
	};

	/// <summary>
	/// Not a flags enum. DontCare is zero, which is also the default value.
	/// </summary>
	public enum FormFactors
	{
		DontCare = 0x0,
		Laptop = 0x1,
		Desktop = 0x2
	}
}
