namespace Universal.Common.Messages.Commands
{
    /// <summary>
    /// Lists that cross the wire as XML text parameters, written and read as the sending side does.
    /// </summary>
    public static class XmlHelper
    {
        public static string SerializeObject<T>(T toSerialize)
        {
            return IntellectMessages.Messages.XmlHelper.SerializeObject(toSerialize);
        }

        public static T DeserializeObject<T>(string toDeserialize)
        {
            return IntellectMessages.Messages.XmlHelper.DeserializeObject<T>(toDeserialize);
        }
    }
}
