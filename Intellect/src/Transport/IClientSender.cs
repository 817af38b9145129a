/*
 * Contract for a client transport that sends commands either without waiting or while waiting for
 * a typed reply, and raises OnMsgEvent for incoming messages.
 */
using IntellectMessages.Messages;
using IntellectMessages.Messages.Commands;
using System.Threading;

namespace Intellect.Transport
{
    public delegate void InputMessageDelegate(OutputMessage inputMessage);
    public interface IClientSender
    {
        bool Connected { get; }
        bool WaitForClientRun(int timeMs, CancellationToken token);

        bool SendCommandAsync(InputCommandBase command);
        /// <summary>
        /// The generic overload limits the reply type to OutputCommandBase subclasses. Both
        /// overloads default the timeout to 20000 and the token to one that never cancels.
        /// </summary>
        T SendCommandSync<T>(InputCommandBase sendCmd, CancellationToken token = default(CancellationToken), int timeout = 20000) where T : OutputCommandBase;
        OutputCommandBase SendCommandSync(InputCommandBase sendCmd, CancellationToken token = default(CancellationToken), int timeout = 20000);
        event InputMessageDelegate OnMsgEvent;
    }
}
