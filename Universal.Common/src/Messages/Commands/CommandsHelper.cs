namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// Typed reads of command parameters, as the sending side does them.
    /// </summary>
    public static class CommandsHelper
    {
        /// <summary>
        /// A plain cast; default(T) when the value is no T.
        /// </summary>
        public static T GetParamValue<T>(this object value)
        {
            return IntellectMessages.CommandsHelper.GetParamValue<T>(value);
        }
    }
}
