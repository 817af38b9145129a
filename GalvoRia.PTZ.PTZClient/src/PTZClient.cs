using System;
using System.Net.Sockets;
using System.Threading;
using GalvoRia.BaseClient.Enums;
using GalvoRia.PTZ.PTZBase;
using GalvoRia.PTZ.PTZBase.Enums;
using GalvoRia.PTZ.PTZBase.Structs;
using System.Collections.Generic;

namespace GalvoRia.PTZ.PTZClient
{
    /// <summary>
    /// Steers cameras on one server over a single TCP connection. It reconnects on demand and
    /// reports every command result as a bool.
    /// </summary>
    public class PTZClient : IDisposable
    {
        /// <summary>
        /// Caches are static and keyed by server address, so all clients of one server share a
        /// list. Only non-null lists are stored and they stay for the life of the process. The
        /// ContainsKey check before Add prevents a duplicate-key exception on the second fetch.
        /// </summary>
        private static Dictionary<int, string[]> m_nameProtocol = new Dictionary<int,string[]>();
        private static Dictionary<int, string[]> m_portNames = new Dictionary<int,string[]>();

        NetworkStream clientStream;

        TcpClient client = null;
        int ipAddressInt;
        private byte[] ProtocolName = null;
        private byte protocol = 0xFF;
        private byte address;
        ManualResetEvent ConnectionDone = new ManualResetEvent(false);

        /// <summary>
        /// конструктор, заполняем его при необходимости
        /// </summary>
        /// <param name="ip">адрес сервера</param>
        /// <param name="cameraIndex">индекс камеры на сервере</param>
        /// <param name="Login">логин</param>
        /// <param name="Password">пароль</param>
        /// <param name="address">адрес</param>
        /// <param name="PTZProtocol">протокол</param>
        public PTZClient(int ip, int cameraIndex, String Login, String Password , byte address = 0, String PTZProtocol = null)
        {
            ipAddressInt = ip;
            this.address = address;

            if (PTZProtocol != null)
            {
                ProtocolName = GalvoRia.BaseClient.ClientService.StringToByteArray(PTZProtocol);
            }

            // The result is ignored, so construction succeeds even if the server is unreachable.
            // Later requests retry the connection.
            ConnectToServer();
        }

        /// <summary>
        /// установка соединения с сервером и выбор протокола
        /// </summary>
        /// <returns></returns>
        private bool ConnectToServer()
        {
            // connect to TCP server
            client = GalvoRia.BaseClient.ClientService.ConnectClient(ipAddressInt, (int)ControlPort.PTZ);

            // Port 4700 is fixed. A failed connect leaves client null, so the next request tries
            // again.
            if (client == null) return false;

            clientStream = client.GetStream();

            {
                // The protocol name is sent as the payload; null sends a bare header with size 0.
                byte[] sourceObj = SimpleRequest(PTZTag.TAG_PROTOCOL, ProtocolName);

                if (sourceObj != null && sourceObj.Length == 1)
                {
                    // With no protocol name, the reply is only an acknowledgement: byte 1 means
                    // success. The protocol field stays 0xFF for every later header.
                    if (ProtocolName == null)
                        return sourceObj[0] == 1;

                    // The byte returned by the server becomes the protocol field of every header
                    // sent from now on.
                    protocol = sourceObj[0];
                    return true;
                }
                else
                {
                    // A wrong reply drops the connection. Client becomes null, so the next request
                    // reconnects and renegotiates the protocol.
                    Close();
                }

            }

            return false;
        }

        /// <summary>
        /// очистка хидера
        /// </summary>
        /// <param name="header"></param>
        private static void ClearHeader(out ControlHeader header)
        {
            // Tag and protocol 0xFF with size 0 form the reset state used before reading and after
            // a failure.
            header.tag = 0xFF;
            header.protocol = 0xFF;
            header.address = 0x00;
            header.filler = 0x00;
            header.size = 0;
        }

        /// <summary>
        /// закрытие соединения
        /// </summary>
        private void Close()
        {
            // The close tag is sent before the stream and socket are closed, because it has to go
            // out over that stream.
            SendRequest(PTZTag.TAG_CLOSE, null);
            clientStream.Close();
            client.Close();

            client = null;
        }

        /// <summary>
        /// получение названия протоколов
        /// </summary>
        /// <param name="ptzProtocols">протоколы</param>
        /// <returns></returns>
        public bool PtzGetNameProtocol(out string[] ptzProtocols)
        {
            if (m_nameProtocol.ContainsKey(ipAddressInt))
            {
                ptzProtocols = m_nameProtocol[ipAddressInt];
                return true;
            }


            byte[] ptzprotocol = SimpleRequest(PTZTag.TAG_PTZ_GET_NAME_PROTOCOL, null);
            // The string list is decoded from the raw reply. A null result means the request
            // failed and nothing is cached.
            ptzProtocols = GalvoRia.BaseClient.ClientService.ByteArrayToStringArray(ptzprotocol);
            if (ptzProtocols != null)
            {
                m_nameProtocol.Add(ipAddressInt, ptzProtocols);
                return true;
            }
            return false;
        }

        /// <summary>
        /// получение названий портов
        /// </summary>
        /// <param name="ptzPorts">названия портов</param>
        /// <returns></returns>
        public bool PtzGetPortNames(out string[] ptzPorts)
        {
            if (m_portNames.ContainsKey(ipAddressInt)) 
            {
                ptzPorts = m_portNames[ipAddressInt];
                return true;
            }

            byte[] ptzports = SimpleRequest(PTZTag.TAG_PTZ_GET_PORT_NAMES, null);
            // Same rule as the protocol list: only a decoded, non-null list is cached.
            ptzPorts = GalvoRia.BaseClient.ClientService.ByteArrayToStringArray(ptzports);
            if (ptzPorts != null)
            {
                m_portNames.Add(ipAddressInt, ptzPorts);
                return true;
            }
            return false;
        }

        /// <summary>
        /// отправка запроса на автоматическую настройку фокуса
        /// </summary>
        /// <returns></returns>
        public bool AutoFocus()
        {
            return RequestOK(PTZTag.TAG_PTZ_AUTO_FOCUS, null);
        }

        /// <summary>
        /// отправка запроса на автоматическую настройку диафрагмы
        /// </summary>
        /// <returns></returns>
        public bool AutoIris()
        {
            return RequestOK(PTZTag.TAG_PTZ_AUTO_IRIS, null);
        }

        /// <summary>
        /// отправка запроса на удаление сохраненного положения
        /// </summary>
        /// <param name="preset"></param>
        /// <returns></returns>
        public bool ClearPreset(byte preset)
        {
            byte[] param = new byte[1];
            param[0] = preset;
            return RequestOK(PTZTag.TAG_PTZ_CLEAR_PRESET, param);
        }

        /// <summary>
        /// отправка запроса на фокусировку
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool Focus(sbyte speed)
        {
            byte[] param = new byte[1];
            // The cast keeps the two's-complement bits, so the sign travels in the byte. For
            // example, -5 is sent as 0xFB and 5 as 0x05.
            param[0] = (byte)speed;

            return RequestOK(PTZTag.TAG_PTZ_FOCUS, param);
        }

        /// <summary>
        /// отправка запроса на перемещение камеры в определенную точку
        /// </summary>
        /// <param name="preset"></param>
        /// <returns></returns>
        public bool GotoPreset(byte preset)
        {
            byte[] param = new byte[1];
            param[0] = preset;
            return RequestOK(PTZTag.TAG_PTZ_GOTO_PRESET, param);
        }

        /// <summary>
        /// отправка запроса на диафрагму 
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool Iris(sbyte speed)
        {
            byte[] param = new byte[1];
            param[0] = (byte)speed;
            return RequestOK(PTZTag.TAG_PTZ_IRIS, param);
        }

        /// <summary>
        /// отправка запроса на подсветку
        /// </summary>
        /// <param name="flag">0 - выкл, 1 - вкл</param>
        /// <returns></returns>
        public bool Light(byte flag)
        {
            byte[] param = new byte[1];
            param[0] = flag;
            return RequestOK(PTZTag.TAG_PTZ_LIGHT, param);
        }

        /// <summary>
        /// отправка запроса на панорамирование
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool Pan(sbyte speed)
        {
            byte[] param = new byte[1];
            param[0] = (byte)speed;

            return RequestOK(PTZTag.TAG_PTZ_PAN, param);
        }

        /// <summary>
        /// отправка запроса на поворот и наклон
        /// </summary>
        /// <param name="speedPan"></param>
        /// <param name="speedTilt"></param>
        /// <returns></returns>
        public bool PanTilt(sbyte speedPan, sbyte speedTilt)
        {
            byte[] param = new byte[2];
            param[0] = (byte)speedPan;
            // Pan speed goes in byte 0 and tilt speed in byte 1; the payload is always two bytes.
            param[1] = (byte)speedTilt;

            return RequestOK(PTZTag.TAG_PTZ_PAN_TILT, param);
        }

        /// <summary>
        /// отправка запроса на циклическое сканирование 
        /// </summary>
        /// <returns></returns>
        public bool ScanPTZ()
        {
            return RequestOK(PTZTag.TAG_PTZ_SCAN, null);
        }

        /// <summary>
        /// отправка запроса на сохранение положения камеры
        /// </summary>
        /// <param name="preset">ключ предустановленных точек</param>
        /// <returns></returns>
        public bool SetPreset(byte preset)
        {
            byte[] param = new byte[1];
            param[0] = preset;
            return RequestOK(PTZTag.TAG_PTZ_SET_PRESET, param);
        }

        /// <summary>
        /// отправка запроса полной остановки
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            return RequestOK(PTZTag.TAG_PTZ_STOP, null);
        }

        /// <summary>
        /// отправка запроса на обзор
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool Survey(sbyte speed)
        {
            byte[] param = new byte[1];
            param[0] = (byte)speed;

            return RequestOK(PTZTag.TAG_PTZ_SURVEY, param);
        }

        /// <summary>
        /// отправка запроса на наклон
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool Tilt(sbyte speed)
        {
            byte[] param = new byte[1];
            param[0] = (byte)speed;

            return RequestOK(PTZTag.TAG_PTZ_TILT, param);
        }

        /// <summary>
        /// отправка запроса включения стеклоочистителя
        /// </summary>
        /// <returns></returns>
        public bool Wiper()
        {
            return RequestOK(PTZTag.TAG_PTZ_WIPER, null);
        }

        /// <summary>
        /// отправка запроса приближения
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool Zoom(sbyte speed)
        {
            byte[] param = new byte[1];
            param[0] = (byte)speed;

            return RequestOK(PTZTag.TAG_PTZ_ZOOM, param);
        }

        /// <summary>
        /// освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            // Dispose does nothing when the client was never connected or is already closed, so
            // calling it twice is harmless.
            if (client != null)
                Close();
        }

        /// <summary>
        /// отправка запроса
        /// </summary>
        /// <param name="ctag">таг запроса (тип)</param>
        /// <param name="request">значения\данные для запроса</param>
        /// <returns></returns>
        private bool SendRequest(PTZTag ctag, byte[] request)
        {
            ControlHeader hdr;
            hdr.tag = (byte)ctag;
            hdr.protocol = this.protocol;
            hdr.address = this.address;
            hdr.filler = 0x00;
            hdr.size = 0;

            // The header size always equals the payload length. A null payload gives size 0 and no
            // data bytes.
            if (request != null)
                hdr.size = request.Length;

            return GalvoRia.BaseClient.ClientService.SendRequest<ControlHeader>(clientStream, hdr, request);
        }

        /// <summary>
        /// простой запрос
        /// </summary>
        /// <param name="ctag">таг запроса (тип)</param>
        /// <param name="request">значения\данные для запроса</param>
        /// <returns></returns>
        private byte[] SimpleRequest(PTZTag ctag, byte[] request)
        {
            // A closed or never-opened connection is reopened lazily here. This is also how a
            // failed connect in the constructor gets retried.
            if (client == null && !ConnectToServer())
                return null;

            // The header starts in a known state so that a failed ReadHeader leaves no leftover
            // values.
            ControlHeader hdr; ClearHeader(out hdr);
            byte[] data = null;
            bool fail = false;

            try
            {
                // A failed send triggers one reconnect and one resend. A second failure returns
                // null without further retries.
                if (!SendRequest(ctag, request))
                {
                    if (!ConnectToServer())
                        return null;

                    if (!SendRequest(ctag, request))
                        return null;
                }

                if (GalvoRia.BaseClient.ClientService.ReadHeader<ControlHeader>(clientStream, ref hdr))
                {
                    // Data is read only when the header announces a payload. A reply with size 0
                    // yields null data, which RequestOK treats as failure.
                    if (hdr.size > 0)
                    {
                        data = GalvoRia.BaseClient.ClientService.ReadData(clientStream, hdr.size);

                        if (data == null)
                        {
                            fail = true;
                        }
                    }

                    // The reply must echo the request tag. Otherwise any payload is discarded, so
                    // a stray or out-of-order reply is never taken as the answer.
                    if (hdr.tag != (byte)ctag)
                        fail = true;
                }
                else
                {
                    fail = true;
                }
            }
            catch
            {
                fail = true;
            }

            // Every failure path ends here. Callers only ever get null, never a partial payload.
            if (fail)
            {
                ClearHeader(out hdr);
                data = null;
            }

            return data;
        }

        /// <summary>
        /// запрос 
        /// </summary>
        /// <param name="ctag">таг запроса (тип)</param>
        /// <param name="request">значения\данные для запроса</param>
        /// <returns></returns>
        private bool RequestOK(PTZTag ctag, byte[] request)
        {
            byte[] data = SimpleRequest(ctag, request);
            // A command counts as done only when the reply is exactly one byte equal to 1. An
            // empty reply, a longer reply, or 0 all give false.
            return data != null && data.Length == 1 && data[0] == 1;
        }
    }
}
