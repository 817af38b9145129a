/*
 * Handlers of this delegate take one InputMessage and return nothing.
 */
using Universal.Common.Messages;

namespace Universal.Common.Messages
{
    public delegate void InputMessageDelegate(InputMessage inputMessage);    
}
