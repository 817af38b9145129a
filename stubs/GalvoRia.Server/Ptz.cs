// Stand-in for the GalvoRia video server (see GalvoRiaServer.cs): port 4700, 020's PTZ commands.
// A command reaches the camera whose settings name the chosen protocol and the header's address;
// the stand-in keeps its presets and answers 1 done or 0 not done.
using System;
using System.Linq;
using GalvoRia.BaseClient;
using GalvoRia.PTZ.PTZBase.Enums;

namespace GalvoRia.Server
{
    public partial class GalvoRiaServer
    {
        private byte[] Ptz(Connection c, byte[] head, byte[] body, ref byte tag)
        {
            switch ((PTZTag)tag)
            {
                case PTZTag.TAG_PROTOCOL:
                    // With a protocol name the answer is its number, which later headers carry.
                    if (body == null)
                        return new byte[] { 1 };
                    int protocol = Array.IndexOf(PtzProtocols, ClientService.ByteArrayToString(body));
                    if (protocol < 0)
                        tag = Error;
                    return protocol < 0 ? null : new[] { (byte)protocol };
                case PTZTag.TAG_CLOSE:
                    tag = CloseTag;
                    return null;
                case PTZTag.TAG_PTZ_GET_NAME_PROTOCOL: return Strings(PtzProtocols);
                case PTZTag.TAG_PTZ_GET_PORT_NAMES: return Strings(PtzPorts);
            }
            if (tag > (byte)PTZTag.TAG_PTZ_WIPER)
            {
                tag = Error;
                return null;
            }
            Channel ch = head[1] < PtzProtocols.Length ? Channels.FirstOrDefault(x => x.Params.PTZProtocol == PtzProtocols[head[1]] && x.Params.PTZAddress == head[2]) : null;
            int arguments = (PTZTag)tag == PTZTag.TAG_PTZ_PAN_TILT ? 2 :
                new[] { PTZTag.TAG_PTZ_STOP, PTZTag.TAG_PTZ_AUTO_FOCUS, PTZTag.TAG_PTZ_AUTO_IRIS, PTZTag.TAG_PTZ_SCAN, PTZTag.TAG_PTZ_WIPER }.Contains((PTZTag)tag) ? 0 : 1;
            bool done = ch != null && (body == null ? 0 : body.Length) == arguments;
            if (done)
                switch ((PTZTag)tag)
                {
                    case PTZTag.TAG_PTZ_SET_PRESET: ch.Presets.Add(body[0]); break;
                    case PTZTag.TAG_PTZ_GOTO_PRESET: done = ch.Presets.Contains(body[0]); break;
                    case PTZTag.TAG_PTZ_CLEAR_PRESET: done = ch.Presets.Remove(body[0]); break;
                }
            return new[] { (byte)(done ? 1 : 0) };
        }
    }
}
