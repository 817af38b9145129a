/*
 * One message: its kind, a string payload and a result flag that defaults to true.
 */
using System;

namespace IntellectModels
{
    public class Message
    {
        public GuiMessageType Type { get; set; }
        public string Data { get; set; }
        public bool Result { get; set; } = true;
    }
}
