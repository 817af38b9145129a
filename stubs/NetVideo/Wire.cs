// Stand-in for the NetVideo SDK's network protocol, shared by the SDK stand-in (stubs/NetVideo) and
// the Domination server stand-in (stubs/NetVideo.Server). It is not the vendor's protocol: a message
// is a count of fields, each a type byte and its value, written with BinaryWriter over TCP.
using System;
using System.IO;
using System.Net.Sockets;

namespace NetVideo
{
    internal sealed class Wire : IDisposable
    {
        private readonly TcpClient _tcp;
        private readonly BinaryReader _reader;
        private readonly BinaryWriter _writer;

        public Wire(TcpClient tcp)
        {
            _tcp = tcp;
            _reader = new BinaryReader(tcp.GetStream());
            _writer = new BinaryWriter(tcp.GetStream());
        }

        public void Send(params object[] fields)
        {
            lock (_writer)
            {
                _writer.Write(fields.Length);
                foreach (var field in fields)
                {
                    switch (field)
                    {
                        case string s: _writer.Write((byte)'s'); _writer.Write(s); break;
                        case int i: _writer.Write((byte)'i'); _writer.Write(i); break;
                        case bool b: _writer.Write((byte)'b'); _writer.Write(b); break;
                        case DateTime d: _writer.Write((byte)'d'); _writer.Write(d.Ticks); break;
                        case TimeSpan t: _writer.Write((byte)'t'); _writer.Write(t.Ticks); break;
                        case byte[] a: _writer.Write((byte)'a'); _writer.Write(a.Length); _writer.Write(a); break;
                        default: throw new ArgumentException("Not a wire type: " + field);
                    }
                }
                _writer.Flush();
            }
        }

        public object[] Receive()
        {
            var fields = new object[_reader.ReadInt32()];
            for (var i = 0; i < fields.Length; i++)
            {
                switch ((char)_reader.ReadByte())
                {
                    case 's': fields[i] = _reader.ReadString(); break;
                    case 'i': fields[i] = _reader.ReadInt32(); break;
                    case 'b': fields[i] = _reader.ReadBoolean(); break;
                    case 'd': fields[i] = new DateTime(_reader.ReadInt64()); break;
                    case 't': fields[i] = new TimeSpan(_reader.ReadInt64()); break;
                    case 'a': fields[i] = _reader.ReadBytes(_reader.ReadInt32()); break;
                    default: throw new InvalidDataException("Not a wire type");
                }
            }
            return fields;
        }

        public void Dispose()
        {
            _tcp.Close();
        }
    }
}
