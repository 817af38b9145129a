/*
 * Runs a user action chosen by index and returns whether it ran.
 */
using System.Runtime.CompilerServices;

namespace Universal.Common
{
    public interface IExecuteUserAction
    {
        bool ExecuteAction(int index);
    }
}
