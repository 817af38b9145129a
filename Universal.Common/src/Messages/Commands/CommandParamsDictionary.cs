using System;

namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// Command parameters by name: the sending side's dictionary, with its XML form.
    /// </summary>
    public class CommandParamsDictionary<TKey, TValue> : IntellectMessages.CommandParamsDictionary<TKey, TValue>
    {
        /// <summary>
        /// The value under key as T; defaultValue when the key is absent or its value is no T.
        /// </summary>
        public T ValueOrDefault<T>(TKey key, T defaultValue = default(T))
        {
            if (!TryGetValue(key, out var value))
                return defaultValue;
            try
            {
                return (T)(object)value;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
