// Example: the GalvoRia client libraries' network jobs, run as a user would against a GalvoRia
// server (here the stand-in of stubs/GalvoRia.Server on 127.0.0.1): users, server and channel
// information while watching the server, writer settings, PTZ, and the archive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalvoRia.Archive.BaseTypes.Enums;
using GalvoRia.Archive.BaseTypes.Structs;
using GalvoRia.Archive.ReaderBase;
using GalvoRia.Archive.ReaderBase.Structs;
using GalvoRia.Archive.ReaderClient;
using GalvoRia.Archive.ReaderClient.Structs;
using GalvoRia.Archive.WriterClient;
using GalvoRia.BaseClient;
using GalvoRia.PTZ.PTZClient;
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.Realtime.RealtimeClient.Interfaces;
using GalvoRia.Users.BaseTypes;
using GalvoRia.Users.BaseTypes.Enums;
using GalvoRia.Users.UserManClient;

namespace GalvoRia.Example
{
    /// <summary>
    /// Also the watcher that CtrlClient.LookForServer reports the server's notices to: the
    /// library's GalvoRiaNetInterface, with the notices shown here put in place of its own.
    /// </summary>
    class Program : GalvoRiaNetInterface, IRealTimeControl
    {
        /// <summary>
        /// The base class takes the server as the int from ClientService.ipAddressToInt32; Realtime
        /// hands this instance to CtrlClient.LookForServer.
        /// </summary>
        Program(int server) : base(server)
        {
        }

        /// <summary>
        /// Set by OnNewCameraName; Realtime waits on it, so the new camera name is read only after
        /// the server reports the rename.
        /// </summary>
        static readonly AutoResetEvent Renamed = new AutoResetEvent(false);

        static void Main(string[] args)
        {
            // The first argument gives the server address, else the local stub; the users step
            // takes it as a string, the others as the int form.
            string ip = args.Length > 0 ? args[0] : "127.0.0.1";
            int server = ClientService.ipAddressToInt32(ip);
            string login = "admin";
            // The password is converted once and passed as is to every step; the wrong-password
            // check converts its own.
            string password = PasswordHelper.ConvertPassword("admin");

            Users(ip, login, password);
            Realtime(server, login, password);
            Writer(server, login, password);
            Ptz(server, login, password);
            Archive(server, login);

            // The watching services run on foreground threads until CtrlClient.ExitService stops
            // them; the archive one then leaves the native RTP library (av_client.dll), which is
            // not here, so the example ends the process itself.
            Environment.Exit(0);
        }

        static void Users(string ip, string login, string password)
        {
            Console.WriteLine("== users");
            // Subscribed before any Authorize call, so the refusal of the wrong password below is
            // printed with the server's message.
            AuthentificationHelper.OnAuthorizeError += message => Console.WriteLine("refused: " + message);
            UserGroup group;
            string fn, sn, ln, config;
            Dictionary<UserPrivilege, long[]> rights;
            // rights is read by key only after a successful login; each entry is a channel list
            // that PrivilegeToString renders.
            if (AuthentificationHelper.Authorize(ip, login, password, true, false, out group, out fn, out sn, out ln, out config, out rights))
                Console.WriteLine("{0}: {1}, {2} {3} {4}; record control on channels {5}, PTZ on {6}", login, group, fn, sn, ln,
                    UserData.PrivilegeToString(rights[UserPrivilege.RecordControl]), UserData.PrivilegeToString(rights[UserPrivilege.PTZControl]));
            string fio = null;
            // fio starts null and is filled through the ref argument.
            AuthentificationHelper.DefineFIO(ip, login, password, ref fio);
            Console.WriteLine("full name: " + fio);
            Console.WriteLine("log in with a wrong password: " +
                AuthentificationHelper.Authorize(ip, login, PasswordHelper.ConvertPassword("wrong"), true, false, out group, out fn, out sn, out ln, out config, out rights));

            using (UserManager users = new UserManager(ip))
            {
                foreach (UserData user in users.GetAllUsers(login, password).Store)
                    Console.WriteLine("user {0}: {1}, {2}", user.Login, user.CurrentUserGroup, user.FullName());
                bool found;
                // Read, change the surname and PTZ right, save, then read again, so the second
                // read shows what the server stored.
                UserData op = users.GetUser(login, password, "operator", out found);
                op.LN = "Смирнова";
                op.SetPrivilege(0, UserPrivilege.PTZControl, true);
                Console.WriteLine("update operator: " + users.UpdateUser(login, password, op));
                op = users.GetUser(login, password, "operator", out found);
                Console.WriteLine("operator now: {0}, PTZ on {1}", op.FullName(), UserData.PrivilegeToString(op.PTZControlAvailable));
                // An operator listing users is refused, and the client reports that as
                // AccessViolationException, caught here so the example goes on.
                try
                {
                    users.GetAllUsers("operator", PasswordHelper.ConvertPassword("operator"));
                }
                catch (AccessViolationException e)
                {
                    Console.WriteLine("operator lists users: " + e.Message);
                }
            }
        }

        static void Realtime(int server, string login, string password)
        {
            Console.WriteLine("== server and channels");
            CtrlClient.LookForServer(new Program(server), server, login, password);
            // WaitFor gives the connection up to about ten seconds; after that, the calls below
            // run whether or not it connected.
            WaitFor(() => CtrlClient.Connected(server));
            int count = CtrlClient.ChannelCount(server);
            Console.WriteLine("server \"{0}\", {1} channels", CtrlClient.DefineServerName(server), count);
            OnLineState[] online = CtrlClient.GetOnLineState(server);
            CtrlClient.GetServerRecordState(server);
            for (int ch = 0; ch < count; ch++)
            {
                ChannelPropertySet camera = new ChannelPropertySet(server, ch);
                // ch + 1 turns the zero-based index into the camera number shown, so channel 0
                // prints as camera 1.
                Console.WriteLine("camera {0} \"{1}\": {2}, {3}, record {4}, detector {5}", ch + 1, camera.CameraName, camera.ChannelType,
                    online[ch].MainOnLineState, CtrlClient.GetRecordState(server, ch), camera.DetectorState);
            }
            // After the new name is assigned, the five-second wait goes on once OnNewCameraName
            // sets Renamed; on timeout nothing is printed.
            new ChannelPropertySet(server, 1).CameraName = "Ворота";
            if (Renamed.WaitOne(5000))
                Console.WriteLine("camera 2 is now \"{0}\"", new ChannelPropertySet(server, 1).CameraName);
        }

        static void Writer(int server, string login, string password)
        {
            Console.WriteLine("== writer");
            // Changes are made in one property set and read back through a second one, so the
            // second printout shows the values a fresh read gets.
            using (WriterPropertySet writer = new WriterPropertySet(server, 0, login, password))
            {
                Console.WriteLine("camera 1 writer: {0}, {1}, {2}, pre-event {3} s, post-event {4} s", writer.State, writer.WorkMode, writer.WriteStream,
                    writer.PreEventInterval, writer.PostEventInterval);
                writer.WorkMode = ChanelWorkMode.RecordOnEvents;
                writer.PreEventInterval = 5;
                writer.SetExternalEventRecord(true);
            }
            using (WriterPropertySet writer = new WriterPropertySet(server, 0, login, password))
                Console.WriteLine("camera 1 writer now: {0}, {1}, pre-event {2} s", writer.State, writer.WorkMode, writer.PreEventInterval);
            CtrlClient.GetServerRecordState(server);
            Console.WriteLine("camera 1 record {0}, detector {1}", CtrlClient.GetRecordState(server, 0), new ChannelPropertySet(server, 0).DetectorState);
        }

        static void Ptz(int server, string login, string password)
        {
            Console.WriteLine("== PTZ");
            ChannelPropertySet camera = new ChannelPropertySet(server, 0);
            Console.WriteLine("camera 1 PTZ: {0} at {1} on {2}", camera.PTZProtocol, camera.PTZAddress, camera.PTZPortName);
            // The PTZ client opens with the protocol and address read from the channel's own
            // properties.
            using (PTZClient ptz = new PTZClient(server, 0, login, password, (byte)camera.PTZAddress, camera.PTZProtocol))
            {
                string[] protocols, ports;
                ptz.PtzGetNameProtocol(out protocols);
                ptz.PtzGetPortNames(out ports);
                Console.WriteLine("protocols {0}; ports {1}", string.Join(", ", protocols), string.Join(", ", ports));
                // Arguments run left to right, so pan, zoom and stop reach the camera in that
                // order before the line prints.
                Console.WriteLine("pan: {0}, zoom: {1}, stop: {2}", ptz.Pan(20), ptz.Zoom(-5), ptz.Stop());
                // Going to preset 3 both before and after storing it lets the two results show
                // what the stored preset changes.
                Console.WriteLine("go to preset 3: {0}; set preset 3: {1}; go to preset 3: {2}", ptz.GotoPreset(3), ptz.SetPreset(3), ptz.GotoPreset(3));
            }
        }

        static void Archive(int server, string login)
        {
            Console.WriteLine("== archive");
            LookForReader.LookFor(server, login);
            byte[] channels = { 0, 1 };
            // GetFilled is polled until it gives a non-null answer or about ten seconds pass; the
            // loop below calls it again for the data.
            WaitFor(() => ReaderChannel.GetFilled(server, channels) != null);
            foreach (FillInterval fill in ReaderChannel.GetFilled(server, channels))
                Console.WriteLine("recorded days {0:d} - {1:d}", fill.Start, fill.Final);

            // This reader serves the timeline, events and markers for both channels; the second
            // reader below serves camera 1 alone.
            using (ReaderChannel reader = new ReaderChannel(server, -1, login, false))
            {
                TimelineRecord[] spans, events, firstSpans, firstEvents;
                reader.GetTimeLine(channels, 0, DateTime.Today, out spans, out events, out firstSpans, out firstEvents);
                // Spans come as start and end records in pairs, timed in milliseconds from
                // midnight; i + 1 < Length drops an unpaired last record, so five records give two
                // spans.
                for (int i = 0; i + 1 < spans.Length; i += 2)
                    Console.WriteLine("today recorded {0:T} - {1:T}", DateTime.Today.AddMilliseconds(spans[i].Time), DateTime.Today.AddMilliseconds(spans[i + 1].Time));
                foreach (TimelineRecord e in events)
                    Console.WriteLine("today at {0:T}: {1}", DateTime.Today.AddMilliseconds(e.Time), RealTime.EventNameByTag((EventTag)e.State));

                // Covers the last seven days up to now; an External event prints its own name and
                // description, the others their tag name.
                foreach (ArchiveEvent e in reader.GetEventList(new[] { EventTag.VideoOff, EventTag.External }, channels, DateTime.Today.AddDays(-7), DateTime.Now))
                    Console.WriteLine("event {0:g} camera {1}: {2}", ReaderBase.LongToDateTime(e.dtEvent), e.ChannelNum + 1,
                        e.State == EventTag.External ? e.Name + ", " + e.Description : RealTime.EventNameByTag(e.State));

                // The marker sits at 00:12 today, created by the logged-in user, and the next line
                // limits it to camera 1.
                ArchiveMarker marker = new ArchiveMarker { creator = login, comment = "Проверить", MarkerDateTime = DateTime.Today.AddMinutes(12) };
                marker.nChannels = new List<byte> { 0 };
                Console.WriteLine("set marker: " + reader.SetMarker(marker));
                // Each marker found for today is printed and then deleted, so the count after the
                // loop shows what the deletes left.
                foreach (ArchiveMarker m in reader.SelectMarkers(channels, DateTime.Today, DateTime.Today.AddDays(1)))
                {
                    Console.WriteLine("marker {0} at {1:T} on cameras {2} by {3}: {4}", m.id_marker, m.MarkerDateTime,
                        string.Join(",", m.nChannels.Select(c => c + 1)), m.creator, m.comment);
                    Console.WriteLine("delete marker {0}: {1}", m.id_marker, reader.DeleteMarker(m.id_marker));
                }
                Console.WriteLine("markers left: " + reader.SelectMarkers(channels, DateTime.Today, DateTime.Today.AddDays(1)).Length);
            }

            using (ReaderChannel camera = new ReaderChannel(server, 0, login, false))
            {
                // A five-minute span from 00:10 today, which covers the marker time set above.
                DateTime from = DateTime.Today.AddMinutes(10), to = from.AddMinutes(5);
                string file = Path.Combine(Path.GetTempPath(), "galvoria-span.dat");
                Console.WriteLine("span {0:T} - {1:T} of camera 1: {2} bytes", from, to, camera.GetFileSize(from, to));
                if (camera.PrepareForDownload(from, to))
                    using (FileStream output = File.Create(file))
                    {
                        byte[] frame;
                        // A one-byte frame ends the span.
                        while ((frame = camera.DownloadFrame()) != null && frame.Length != 1)
                            output.Write(frame, 0, frame.Length);
                    }
                // The file length is the sum of the frame bytes written above.
                Console.WriteLine("downloaded to {0}: {1} bytes", file, new FileInfo(file).Length);
            }
        }

        static void WaitFor(Func<bool> done)
        {
            // At most 100 checks 100 ms apart; done is tested before each sleep, so a condition
            // that already holds returns without waiting.
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
        }

        public new void OnChangeState(bool Connected)
        {
            // Connected is the server state as the watcher reports it, printed in place of the
            // base handling.
            Console.WriteLine("notice: server " + (Connected ? "connected" : "gone"));
        }

        public new void OnNewCameraName(int cameraInx, DateTime ServerTime)
        {
            Console.WriteLine("notice at {0:T}: camera {1} renamed", ServerTime, cameraInx + 1);
            // AutoResetEvent releases one wait and resets, so a later rename needs a fresh notice
            // before the next wait returns.
            Renamed.Set();
        }
    }
}
