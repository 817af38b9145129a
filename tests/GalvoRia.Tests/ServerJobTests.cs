/*
 * Runs the client libraries' network jobs against a GalvoRiaServer started on the loopback
 * address: login, user management, watching, writer settings, PTZ, archive reading and loss of the
 * server. Each test passes its body to Isolated, which runs it in a fresh AppDomain and unloads
 * that domain afterwards. Most bodies build the server with Started, which seeds users, records
 * and events and only then starts it. Results that arrive later are polled with WaitFor, and
 * notices from a watched server are collected as text by Notices. One test answers on the writer
 * port with its own listener in place of the server.
 */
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
using GalvoRia.Archive.WriterBase.Enums;
using GalvoRia.Archive.WriterClient;
using GalvoRia.BaseClient;
using GalvoRia.BaseClient.Enums;
using GalvoRia.PTZ.PTZClient;
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.RealtimeClient;
using GalvoRia.Realtime.RealtimeClient.Interfaces;
using GalvoRia.Rtp.RtpBase.Enums;
using GalvoRia.Server;
using GalvoRia.Users.BaseTypes;
using GalvoRia.Users.BaseTypes.Enums;
using GalvoRia.Users.UserManClient;
using Xunit;

namespace GalvoRia.Tests
{
    /// <summary>
    /// The network jobs of the clients against the server stand-in on 127.0.0.1. The clients keep
    /// their state in statics and their watching services on threads that only a stop ends, so
    /// each test runs in an AppDomain of its own, which is unloaded after it. The stand-in's
    /// ports are fixed, so these tests run one after another.
    /// </summary>
    public class ServerJobTests
    {
        /// <summary>
        /// The loopback address in the integer form that CtrlClient, ReaderChannel, PTZClient and
        /// WriterPropertySet take to name a server.
        /// </summary>
        private static readonly int Local = ClientService.ipAddressToInt32("127.0.0.1");
        /// <summary>
        /// Converted once, both for the admin account that Started stores and for every login the
        /// tests make with it, so the two always match.
        /// </summary>
        private static readonly string AdminPassword = PasswordHelper.ConvertPassword("admin");
        /// <summary>
        /// Midnight yesterday. Records and events sit at hour offsets from it, so archive times
        /// read as offsets from its start, for example 10:00 is 36000000 ms.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-1);

        /// <summary>
        /// Serializable so that DoCallBack can carry the instance, with its Body, into the new
        /// domain, where Run executes.
        /// </summary>
        [Serializable]
        private class Job
        {
            public CrossAppDomainDelegate Body;

            public void Run()
            {
                try
                {
                    Body();
                }
                catch (Exception e)
                {
                    // Rethrown as a plain Exception whose message is the full text of the failure,
                    // so the message and stack reach the calling domain without depending on the
                    // original exception type crossing the domain boundary.
                    throw new Exception(e.ToString());
                }
            }
        }

        private static void Isolated(CrossAppDomainDelegate body)
        {
            // ApplicationBase is the test assembly's folder, so the new domain loads the same
            // assemblies the tests reference.
            AppDomain domain = AppDomain.CreateDomain("job", null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(ServerJobTests).Assembly.Location) });
            try
            {
                domain.DoCallBack(new Job { Body = body }.Run);
            }
            finally
            {
                // Unloaded in finally, so the domain's statics and threads end even when the body
                // fails.
                AppDomain.Unload(domain);
            }
        }

        private static GalvoRiaServer Started()
        {
            // Named with two channels; the watching test checks DefineServerName and ChannelCount
            // against these values.
            var stand = new GalvoRiaServer("Тест", 2);
            var admin = new UserData("admin", AdminPassword, "Иван", "Петрович", "Сидоров", UserGroup.Administrator, "<config/>");
            // PTZ rights are set on channels 1 and 20. The login test reads them back as "2,21".
            admin.SetPrivilege(1, UserPrivilege.PTZControl, true);
            admin.SetPrivilege(20, UserPrivilege.PTZControl, true);
            stand.Users.CreateUserData(admin);
            // The operator has the User group and no config. Later tests use this account for a
            // blocked login and for a request without enough rights.
            stand.Users.CreateUserData(new UserData("operator", PasswordHelper.ConvertPassword("operator"), "Анна", "", "Орлова", UserGroup.User, null));
            // Channel 0 records from 10:00 to 10:02 yesterday. Channel 1 records 11:00 to 12:00
            // yesterday and one hour three days earlier, which gives the two filled days the
            // archive test expects.
            stand.Record(0, Day.AddHours(10), Day.AddHours(10).AddMinutes(2));
            stand.Record(1, Day.AddHours(11), Day.AddHours(12));
            stand.Record(1, Day.AddDays(-3).AddHours(1), Day.AddDays(-3).AddHours(2));
            // A VideoOff event on channel 0 at 10:01, and an External event on channel 1 at 11:05
            // with a name and a description. They are the single events the timeline and the event
            // list return.
            stand.AddEvent(0, EventTag.VideoOff, Day.AddHours(10).AddMinutes(1));
            stand.AddEvent(1, EventTag.External, Day.AddHours(11).AddMinutes(5), "Дверь", "Открыта");
            // Started only after seeding, so clients never see a partly filled server.
            stand.Start();
            return stand;
        }

        /// <summary>
        /// Checks up to 50 times with a 100 ms sleep between checks, about five seconds. The final
        /// check means a condition that turns true during the last sleep still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 50 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// The notices of a watched server, as text, in place of the library watcher's own.
        /// </summary>
        private class Notices : GalvoRiaNetInterface, IRealTimeControl
        {
            /// <summary>
            /// Bound to the loopback server through the base constructor.
            /// </summary>
            public Notices() : base(Local)
            {
            }

            /// <summary>
            /// Filled by the client's callbacks on their own threads and read by the test thread,
            /// so both Add and Has lock on the list itself.
            /// </summary>
            public readonly List<string> Seen = new List<string>();

            public bool Has(string notice)
            {
                // True once the notice has arrived, or false after WaitFor's roughly five seconds.
                return WaitFor(() => { lock (Seen) return Seen.Contains(notice); });
            }

            private void Add(string notice)
            {
                lock (Seen)
                    Seen.Add(notice);
            }

            /// <summary>
            /// These hide the base members of the same name with new. Because Notices lists
            /// IRealTimeControl itself, calls through that interface land here.
            /// </summary>
            public new void OnChangeState(bool Connected) { Add(Connected ? "connected" : "gone"); }
            public new void OnNewCameraName(int cameraInx, DateTime ServerTime) { Add("renamed " + cameraInx); }
            /// <summary>
            /// The tag followed by the camera name, for example "VideoOff Камера 2" after channel 1
            /// loses its signal.
            /// </summary>
            public new void OnChangeVideoSignal(int cameraInx, string CameraName, EventTag tag, byte stream_num, DateTime ServerTime) { Add(tag + " " + CameraName); }
        }

        [Fact]
        public void UsersLogInAndAreListedAndUpdated()
        {
            Isolated(() =>
            {
                using (Started())
                {
                    UserGroup group;
                    string fn, sn, ln, config;
                    Dictionary<UserPrivilege, long[]> rights;
                    // Returns the group, the three name parts, the config and the rights per
                    // privilege. The rights are checked below.
                    Assert.True(AuthentificationHelper.Authorize("127.0.0.1", "admin", AdminPassword, true, false, out group, out fn, out sn, out ln, out config, out rights));
                    Assert.Equal(UserGroup.Administrator, group);
                    Assert.Equal("2,21", UserData.PrivilegeToString(rights[UserPrivilege.PTZControl]));
                    string fio = null;
                    // Fills fio with last name, first name and patronymic, in that order.
                    AuthentificationHelper.DefineFIO("127.0.0.1", "admin", AdminPassword, ref fio);
                    Assert.Equal("Сидоров Иван Петрович", fio);

                    using (var users = new UserManager("127.0.0.1"))
                    {
                        // Users come back in the order they were created.
                        Assert.Equal(new[] { "admin", "operator" }, users.GetAllUsers("admin", AdminPassword).Store.Select(u => u.Login));
                        bool found;
                        UserData op = users.GetUser("admin", AdminPassword, "operator", out found);
                        op.LN = "Смирнова";
                        op.CurrentUserGroup = UserGroup.Installer;
                        // The operator's last name and group are changed. IsInstaller and FullName
                        // below show the update was stored.
                        Assert.True(users.UpdateUser("admin", AdminPassword, op));
                        Assert.True(users.CreateNewUser("admin", AdminPassword, new UserData("guard", "x", "", "", "Петров", UserGroup.User, null)));
                        // A second user with an existing login is refused, so the count below is
                        // 3, not 4.
                        Assert.False(users.CreateNewUser("admin", AdminPassword, new UserData("guard", "y", "", "", "", UserGroup.User, null)));
                        Assert.True(users.IsInstaller("operator", PasswordHelper.ConvertPassword("operator")));
                        // The operator has an empty patronymic, so FullName ends in a space.
                        Assert.Equal("Смирнова Анна ", users.GetUser("admin", AdminPassword, "operator", out found).FullName());
                        Assert.Equal(3, users.GetAllUsers("admin", AdminPassword).Store.Length);
                    }
                }
            });
        }

        [Fact]
        public void WatchedServerTellsItsChannelsAndNotices()
        {
            Isolated(() =>
            {
                // With no server, the version asked with a login is -1.
                Assert.Equal(-1, CtrlClient.GetRegistratorVersion(Local, "admin", AdminPassword));
                using (GalvoRiaServer stand = Started())
                {
                    var notices = new Notices();
                    // Starts watching the server. Its connection and change notices go to the
                    // Notices object.
                    CtrlClient.LookForServer(notices, Local, "admin", AdminPassword);
                    Assert.True(notices.Has("connected"));
                    Assert.True(CtrlClient.Connected(Local));
                    Assert.Equal("Тест", CtrlClient.DefineServerName(Local));
                    Assert.Equal(2, CtrlClient.ChannelCount(Local));
                    Assert.Equal(ChannelType.NetworkCamera, CtrlClient.GetChannelType(Local, 1));

                    // Turning off channel 1's signal gives a VideoOff notice with its camera name.
                    // Index 1 of the online states then reads offline while index 0 stays online.
                    stand.SetSignal(1, false);
                    Assert.True(notices.Has("VideoOff Камера 2"));
                    OnLineState[] online = CtrlClient.GetOnLineState(Local);
                    Assert.Equal(StreamOnLineState.IsOnLine, online[0].MainOnLineState);
                    Assert.Equal(StreamOnLineState.IsOffLine, online[1].MainOnLineState);
                    Assert.True(CtrlClient.GetServerRecordState(Local));
                    Assert.Equal(ExtendedWorkState.ConstantRecordOn, CtrlClient.GetRecordState(Local, 1));

                    var camera = new ChannelPropertySet(Local, 1);
                    Assert.Equal(WorkState.Off, camera.DetectorState);
                    // Setting the name on the property set reaches the server, which sends a
                    // "renamed 1" notice. A fresh property set then reads the new name.
                    camera.CameraName = "Ворота";
                    Assert.True(notices.Has("renamed 1"));
                    Assert.Equal("Ворота", new ChannelPropertySet(Local, 1).CameraName);
                }
            });
        }

        [Fact]
        public void WriterSettingsAreWrittenOnTheWriterPortAndReadThroughTheWatchedServer()
        {
            Isolated(() =>
            {
                using (Started())
                {
                    // The server's version is not known yet, so the writer is asked on port 4800.
                    using (var writer = new WriterPropertySet(Local, 1, "admin", AdminPassword))
                    {
                        // Channel 1 starts in constant recording, matching the constant record
                        // state the watching test reads.
                        Assert.Equal(ChanelWorkMode.ConstantRecord, writer.WorkMode);
                        writer.WorkMode = ChanelWorkMode.RecordOnEvent;
                        writer.PostEventInterval = 30;
                    }

                    // Watching is started only now, and IsHybrid is polled before the second
                    // property set is made, so that set is made once the watched server's state is
                    // known.
                    CtrlClient.LookForServer(new Notices(), Local, "admin", AdminPassword);
                    Assert.True(WaitFor(() => CtrlClient.IsHybrid(Local)));
                    using (var writer = new WriterPropertySet(Local, 1, "admin", AdminPassword))
                    {
                        // The values written through the first set are read back, showing they
                        // were stored.
                        Assert.Equal(ChanelWorkMode.RecordOnEvent, writer.WorkMode);
                        Assert.Equal(30u, writer.PostEventInterval);
                        // With the mode on event and the state off, channel 1 reports RecordOff
                        // and its detector On, while the server as a whole still records.
                        writer.State = WorkState.Off;
                    }
                    Assert.True(CtrlClient.GetServerRecordState(Local));
                    Assert.Equal(ExtendedWorkState.RecordOff, CtrlClient.GetRecordState(Local, 1));
                    Assert.Equal(WorkState.On, new ChannelPropertySet(Local, 1).DetectorState);
                }
            });
        }

        [Fact]
        public void WriterSettingsRefusedByTheWriterAreNeitherTakenNorWrittenBack()
        {
            Isolated(() =>
            {
                // No server is started here. This listener on the writer control port is the only
                // thing answering the writer client.
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, (int)ControlPort.Writer);
                listener.Start();
                var tags = new List<WriterTag>();
                // A writer of version 3 that answers each parameter read with the error tag and a
                // block of its own (post-event 99 s).
                new Thread(() =>
                {
                    // Each accepted connection is served on its own background thread. The
                    // listener is stopped in finally.
                    while (true)
                    {
                        var stream = listener.AcceptTcpClient().GetStream();
                        new Thread(() =>
                        {
                            byte[] head;
                            // Each message is an 8-byte header, with the tag in byte 0 and the
                            // body length as an Int32 at byte 4, followed by that many body bytes.
                            // ReadData returning null ends the loop.
                            while ((head = ClientService.ReadData(stream, 8)) != null)
                            {
                                var tag = (WriterTag)head[0];
                                // A request body, if any, is read and dropped, so the next header
                                // starts at the right byte.
                                if (BitConverter.ToInt32(head, 4) > 0)
                                    ClientService.ReadData(stream, BitConverter.ToInt32(head, 4));
                                lock (tags)
                                    tags.Add(tag);
                                // CheckWriter is answered with the version byte 3, and a parameter
                                // read with a version 3 parameter block. Any other tag gets an
                                // empty body.
                                byte[] body = tag == WriterTag.CheckWriter ? new byte[] { 3 } : tag == WriterTag.GetWriterParam ? new WriterParameters { PostEventInterval = 99 }.ToArray(3) : new byte[0];
                                byte[] reply = new byte[8 + body.Length];
                                // Every reply echoes the request's tag, except a parameter read,
                                // which is answered with Error.
                                reply[0] = (byte)(tag == WriterTag.GetWriterParam ? WriterTag.Error : tag);
                                BitConverter.GetBytes(body.Length).CopyTo(reply, 4);
                                body.CopyTo(reply, 8);
                                stream.Write(reply, 0, reply.Length);
                            }
                        }) { IsBackground = true }.Start();
                    }
                }) { IsBackground = true }.Start();
                try
                {
                    using (var writer = new WriterPropertySet(Local, 1, "admin", AdminPassword))
                    {
                        // Because the reply carried the Error tag, the 99 s in its block is not
                        // taken and the interval stays 0.
                        Assert.Equal(0u, writer.PostEventInterval);
                        // Setting the interval sends nothing back, since the only tags the
                        // listener saw are the version check and the parameter read.
                        writer.PostEventInterval = 30;
                    }
                    lock (tags)
                        Assert.Equal(new[] { WriterTag.CheckWriter, WriterTag.GetWriterParam }, tags.Distinct().ToArray());
                }
                finally
                {
                    listener.Stop();
                }
            });
        }

        [Fact]
        public void PtzCommandsReachTheCameraSetUpForProtocolAndAddress()
        {
            Isolated(() =>
            {
                using (GalvoRiaServer stand = Started())
                {
                    // Channel 1's protocol and address are set to match the client's arguments of
                    // 7 and "Pelco-P".
                    stand.Channels[1].Params.PTZProtocol = "Pelco-P";
                    stand.Channels[1].Params.PTZAddress = 7;
                    using (var ptz = new PTZClient(Local, 1, "admin", AdminPassword, 7, "Pelco-P"))
                    {
                        string[] names;
                        Assert.True(ptz.PtzGetNameProtocol(out names));
                        Assert.Equal(new[] { "Pelco-D", "Pelco-P" }, names);
                        Assert.True(ptz.PtzGetPortNames(out names));
                        Assert.Equal(new[] { "COM1", "COM2" }, names);
                        Assert.True(ptz.PanTilt(10, -10));
                        Assert.True(ptz.Stop());
                        // Preset 4 does not exist yet, so going to it fails. After SetPreset it
                        // succeeds, and after ClearPreset it fails again.
                        Assert.False(ptz.GotoPreset(4));
                        Assert.True(ptz.SetPreset(4));
                        Assert.True(ptz.GotoPreset(4));
                        Assert.True(ptz.ClearPreset(4));
                        Assert.False(ptz.GotoPreset(4));
                    }
                    // Channel 0 has no PTZ set up for address 8, so even Stop fails.
                    using (var nobody = new PTZClient(Local, 0, "admin", AdminPassword, 8, "Pelco-P"))
                        Assert.False(nobody.Stop());
                }
            });
        }

        [Fact]
        public void ArchiveGivesFillTimelineEventsMarkersAndASpanToDownload()
        {
            Isolated(() =>
            {
                using (Started())
                {
                    // Starts the archive watcher. GetFilled stays null until its data has arrived,
                    // hence the wait.
                    LookForReader.LookFor(Local, "admin");
                    Assert.True(WaitFor(() => ReaderChannel.GetFilled(Local, new byte[] { 0, 1 }) != null));
                    // Start and end of each filled span as whole days: three days back for channel
                    // 1's older record, then yesterday for the rest.
                    Assert.Equal(new[] { Day.AddDays(-3), Day.AddDays(-3), Day, Day },
                        ReaderChannel.GetFilled(Local, new byte[] { 0, 1 }).SelectMany(f => new[] { f.Start, f.Final }));
                    // Only channel 0, whose single record is yesterday's, so one span.
                    Assert.Single(ReaderChannel.GetFilled(Local, new byte[] { 0 }));

                    // Channel -1 is the reader used here for queries that name their channels.
                    using (var reader = new ReaderChannel(Local, -1, "admin", false))
                    {
                        TimelineRecord[] spans, events, spans1, events1;
                        Assert.True(reader.GetTimeLine(new byte[] { 0, 1 }, 1, Day, out spans, out events, out spans1, out events1));
                        // Milliseconds from midnight: 36000000 is 10:00, 36120000 is 10:02,
                        // 39600000 is 11:00 and 43200000 is 12:00. spans1 holds only the 11:00 to
                        // 12:00 record.
                        Assert.Equal(new[] { 36000000, 36120000, 39600000, 43200000 }, spans.Select(s => s.Time));
                        Assert.Equal(new[] { 39600000, 43200000 }, spans1.Select(s => s.Time));
                        // Only the VideoOff event appears in the timeline. The External event is
                        // read through GetEventList below.
                        Assert.Equal((byte)EventTag.VideoOff, Assert.Single(events).State);

                        ArchiveEvent door = Assert.Single(reader.GetEventList(new[] { EventTag.External }, new byte[] { 0, 1 }, Day, Day.AddDays(1)));
                        Assert.Equal("Дверь", door.Name);
                        Assert.Equal("Открыта", door.Description);

                        // The marker is on channel 0 only, so a search on channel 1 finds nothing.
                        var marker = new ArchiveMarker { creator = "admin", comment = "Проверить", MarkerDateTime = Day.AddHours(10) };
                        marker.nChannels = new List<byte> { 0 };
                        Assert.True(reader.SetMarker(marker));
                        Assert.Empty(reader.SelectMarkers(new byte[] { 1 }, Day, Day.AddDays(1)));
                        ArchiveMarker found = Assert.Single(reader.SelectMarkers(new byte[] { 0 }, Day, Day.AddDays(1)));
                        Assert.Equal("Проверить", found.comment);
                        Assert.True(reader.DeleteMarker(found.id_marker));
                        // A second delete of the same id fails, because the first already removed
                        // it.
                        Assert.False(reader.DeleteMarker(found.id_marker));
                        Assert.Empty(reader.SelectMarkers(new byte[] { 0 }, Day, Day.AddDays(1)));
                    }

                    using (var camera = new ReaderChannel(Local, 0, "admin", false))
                    {
                        // The record ends at 10:02, so 90 seconds of it fall within the
                        // five-minute window from 10:00:30. That gives 90 frames of FrameSize, one
                        // per second.
                        DateTime from = Day.AddHours(10).AddSeconds(30);
                        Assert.Equal(90 * GalvoRiaServer.FrameSize, camera.GetFileSize(from, from.AddMinutes(5)));
                        Assert.True(camera.PrepareForDownload(from, from.AddMinutes(5)));
                        var frames = new List<byte[]>();
                        // A one-byte array marks the end of the download.
                        for (byte[] frame = camera.DownloadFrame(); frame.Length != 1; frame = camera.DownloadFrame())
                            frames.Add(frame);
                        Assert.Equal(90, frames.Count);
                        // The first eight bytes of a frame hold its time in ticks. The first frame
                        // is at the requested start.
                        Assert.Equal(from.Ticks, BitConverter.ToInt64(frames[0], 0));
                    }
                }
            });
        }

        [Fact]
        public void RefusedLoginsSayWhy()
        {
            Isolated(() =>
            {
                using (GalvoRiaServer stand = Started())
                {
                    string message = null;
                    // The handler keeps the last message only, so each refused login overwrites
                    // the one before.
                    AuthentificationHelper.OnAuthorizeError += m => message = m;
                    UserGroup group;
                    string config;
                    Assert.False(AuthentificationHelper.Authorize("127.0.0.1", "admin", PasswordHelper.ConvertPassword("wrong"), out group, out config));
                    Assert.Equal("Отказано в доступе, неверный пароль!", message);
                    Assert.False(AuthentificationHelper.Authorize("127.0.0.1", "nobody", AdminPassword, out group, out config));
                    Assert.Equal("Неверные учетные данные!", message);
                    // Marking the operator deleted makes the server refuse the login, with the
                    // blocked-account message.
                    stand.Users["operator"].Fdel = true;
                    Assert.False(AuthentificationHelper.Authorize("127.0.0.1", "operator", PasswordHelper.ConvertPassword("operator"), out group, out config));
                    Assert.Equal("Учетная запись заблокирована. Обратитесь к начальнику смены", message);
                }
            });
        }

        [Fact]
        public void RepliesWithAnErrorTagFailTheRequest()
        {
            Isolated(() =>
            {
                using (Started())
                {
                    using (var users = new UserManager("127.0.0.1"))
                    {
                        // The operator is in the User group. Asking for all users comes back with
                        // the error tag, which the client raises as this exception.
                        var e = Assert.Throws<AccessViolationException>(() => users.GetAllUsers("operator", PasswordHelper.ConvertPassword("operator")));
                        Assert.Contains("недостаточно прав", e.Message);
                    }
                    using (var missing = new ReaderChannel(Local, 5, "admin", false))
                        Assert.Equal(-1, missing.GetFileSize(Day, Day.AddDays(1)));
                    // An unknown protocol name makes the command fail.
                    using (var ptz = new PTZClient(Local, 0, "admin", AdminPassword, 1, "Unknown"))
                        Assert.False(ptz.Stop());
                }
            });
        }

        [Fact]
        public void GoneServerIsNoticedAndRequestsFail()
        {
            Isolated(() =>
            {
                // The server is not in a using block, because the test disposes it midway to see
                // both watchers notice the loss.
                GalvoRiaServer stand = Started();
                var notices = new Notices();
                CtrlClient.LookForServer(notices, Local, "admin", AdminPassword);
                LookForReader.LookFor(Local, "admin");
                Assert.True(notices.Has("connected"));
                Assert.True(WaitFor(() => ReaderChannel.ReaderConnected(Local)));

                // Disposing the server ends both connections. The CtrlClient watcher reports
                // "gone" and the reader watcher reports not connected.
                stand.Dispose();
                Assert.True(notices.Has("gone"));
                Assert.True(WaitFor(() => !ReaderChannel.ReaderConnected(Local)));
                // Once the server is gone, a record state request comes back false.
                Assert.False(CtrlClient.GetServerRecordState(Local));
            });
        }
    }
}
