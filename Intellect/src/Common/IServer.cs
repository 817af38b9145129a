/*
 * Defines a live-or-archive window choice and a contract exposing a settable registrator state.
 */
namespace Intellect.Common
{
    public enum StoredWindowType
    {
        Live,
        Archive
    }

    public interface IServer
    {
        IntellectModels.RegistratorState State { get; set; }
    }
}
