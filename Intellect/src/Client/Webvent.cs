using System;

namespace Intellect.Client
{
    /// <summary>
    /// One event of the server's event stream (core/Events), read from JSON.
    /// </summary>
    public class Webvent
    {
        public string src_objtype { get; set; }
        public string src_objid { get; set; }
        public string src_action { get; set; }
        public DateTime time { get; set; }
    }
}
