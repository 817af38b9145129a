/*
 * Factory that creates RTSP client proxies.
 */
namespace Universal.Common
{
    public interface IRtspClientModule
    {
        IRtspClientProxy CreateClient();
    }
}
