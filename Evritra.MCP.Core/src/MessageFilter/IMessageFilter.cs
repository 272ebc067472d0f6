using System.Collections;


namespace Evritra.MCP.Core.MessageFilter
{
	/// <summary>
	/// Filters the messages in the given list.
	/// </summary>
	public interface IMessageFilter
	{
		// returns true if success, false otherwise
		bool Filter(ArrayList messages);
	}
}
