/*
 * Keeps one GalvoRiaNetInterface per server, in a static dictionary keyed by the server address as
 * a 32-bit integer. LookForServer is the entry point. Under a lock on that dictionary, the first
 * call for an address creates and registers an instance, hands it to CtrlClient with the
 * credentials, then tunes its channels. Later calls for the same address only refill the existing
 * instance's channels. Either way, the result is CtrlClient's connection state for that address.
 */
namespace GalvoRia.Realtime.RealtimeClient
{
    using System.Collections.Generic;
    using System.Threading;
    using GalvoRia.Realtime.RealtimeClient.Enums;
    using GalvoRia.Realtime.RealtimeClient.Interfaces;
    using GalvoRia.Realtime.BaseTypes.Enums;
    using GalvoRia.Realtime.RealtimeClient.Structs;
    using GalvoRia.Realtime.BaseTypes.Structs;
    using System;
    using GalvoRia.BaseClient;

    #region Realtime INTERFACE

    public class GalvoRiaNetInterface : IRealTimeControl, IDisposable
    {
        public delegate void OnChangeServerStateDelegate(int IP, Boolean Connected);
        /// <summary>
        /// Static, so every instance shares one event; it lives as long as the process.
        /// </summary>
        public static AutoResetEvent ChangeServerState = new AutoResetEvent(false);
        /// <summary>
        /// Shared by all instances and keyed by the integer form of the address; every access in
        /// LookForServer happens under a lock on this dictionary.
        /// </summary>
        private static Dictionary<int, GalvoRiaNetInterface> NetInterfaces = new Dictionary<int, GalvoRiaNetInterface>();
        private string ipAddress;
        private int IP;

        public GalvoRiaNetInterface(int IP)
        {
            this.IP = IP;
            // The dotted string form is derived once from the integer address that is also the
            // dictionary key.
            ipAddress = ClientService.Int32ToIPAddress(IP);
        }

        public void FillChannels()
        {
        }
        private void TuneChannels(ReceiveVideoType receiveType = ReceiveVideoType.RVN)
        {
        }

        public static bool LookForServer(string ip, string Login, string Password, ReceiveVideoType receiveType = ReceiveVideoType.RVN)
        {
            int IP = ClientService.ipAddressToInt32(ip);
            // The lock makes the check and the Add a single step, so two concurrent calls for one
            // address cannot both try to add it; Dictionary.Add would throw on the duplicate key.
            lock (NetInterfaces)
            {
                if (!NetInterfaces.ContainsKey(IP))
                {
                    GalvoRiaNetInterface Interf = new GalvoRiaNetInterface(IP);
                    NetInterfaces.Add(IP, Interf);
                    // TuneChannels runs only after CtrlClient.LookForServer has been given the new
                    // instance, the address and the credentials.
                    CtrlClient.LookForServer(Interf, IP, Login, Password);
                    Interf.TuneChannels(receiveType);
                }
                else
                {
                    // For an address already registered, Login, Password and receiveType are not
                    // used; only FillChannels runs.
                    NetInterfaces[IP].FillChannels();
                }
            }
            // This is read after the lock is released, so it is CtrlClient's state for the address
            // at that moment, whichever branch ran.
            return CtrlClient.Connected(IP);
        }

        public void OnStartVideo()
        {
        }

        public void OnRestartVideo()
        {
        }

        public void OnPeriodicalCall()
        {
        }

        public void OnExit()
        {
        }

        public void OnChangeTime(DateTime ServerTime)
        {
        }

        public void OnChangeState(bool Connected)
        {
        }

        public void OnBeep(int cameraInx, DateTime ServerTime)
        {
        }

        public void OnNewCameraName(int cameraInx, DateTime ServerTime)
        {
        }

        public void OnNewState(int cameraInx, byte state, DateTime ServerTime)
        {
        }

        /// <summary>
        /// This bool overload is not the IRealTimeControl member; the interface declares the byte
        /// form below.
        /// </summary>
        public void OnSetRecordState(int cameraInx, bool state, DateTime ServerTime)
        {
        }

        public void OnCheckRecordState(DateTime ServerTime)
        {
        }

        public void OnMotionDetect(int cameraInx, string CameraName, EventTag tag, ColorRECT[] rectList, DateTime ServerTime)
        {
        }

        public void OnChangeVideoSignal(int cameraInx, string CameraName, EventTag tag, byte stream_num, DateTime ServerTime)
        {
        }

        public void OnServerMessage(ControlHeader header, Tag tag, byte[] answer)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Leaves the shared static event alone, since other instances still use it.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion


        /// <summary>
        /// This byte-state overload is the one that satisfies IRealTimeControl.OnSetRecordState.
        /// </summary>
        public void OnSetRecordState(int cameraInx, byte state, DateTime ServerTime)
        {
        }
    }
    #endregion
}
