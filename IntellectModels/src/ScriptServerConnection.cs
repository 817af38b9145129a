/*
 * Three status values, 0 to 2; the other five names are aliases of these.
 */
namespace IntellectModels
{
	public enum ScriptServerConnection
	{
		Connected = 0,
		Disconnected,
		Unknown,
		Configured = Connected,
		AccessGranted = Connected,
		Memory = Disconnected,
		AccessDenied = Disconnected,
		NotMemory = Unknown
	}
}
