/*
 * Connection status codes; Configured and NotConfigured alias Connected (0) and Disconnected (1).
 */
namespace IntellectModels
{
	public enum HttpServerConnection
	{
		Connected = 0,
		Disconnected,
		Unknown,
		Configured = Connected,
		NotConfigured = Disconnected
	}
}
