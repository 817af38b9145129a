// Stand-in for the GalvoRia video server (see GalvoRiaServer.cs), run on its own: four cameras,
// two users and an archive of the last three days, until Ctrl+C.
using System;
using System.Threading;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Users.BaseTypes;
using GalvoRia.Users.BaseTypes.Enums;

namespace GalvoRia.Server
{
    public static class Program
    {
        public static void Main()
        {
            GalvoRiaServer server = Demo();
            server.Start();
            Console.WriteLine("GalvoRia stand-in \"{0}\" on 127.0.0.1, ports {1}; users admin/admin and operator/operator; Ctrl+C stops it",
                server.Name, string.Join(" ", GalvoRiaServer.Ports));
            Thread.Sleep(Timeout.Infinite);
        }

        public static GalvoRiaServer Demo()
        {
            GalvoRiaServer server = new GalvoRiaServer("Склад", 4);
            server.Channels[0].Params.PTZProtocol = "Pelco-D";
            server.Channels[0].Params.PTZAddress = 1;

            UserData admin = new UserData("admin", PasswordHelper.ConvertPassword("admin"), "Иван", "Петрович", "Сидоров", UserGroup.Administrator, "<config/>");
            UserData user = new UserData("operator", PasswordHelper.ConvertPassword("operator"), "Анна", "Сергеевна", "Орлова", UserGroup.User, "<config/>");
            for (int ch = 0; ch < server.Channels.Count; ch++)
            {
                admin.SetPrivilege(ch, UserPrivilege.RecordControl, true);
                admin.SetPrivilege(ch, UserPrivilege.PTZControl, true);
            }
            user.AccessServers = new[] { new ServerIP("127.0.0.1") };
            server.Users.CreateUserData(admin);
            server.Users.CreateUserData(user);

            for (int days = -2; days <= 0; days++)
            {
                DateTime day = DateTime.Today.AddDays(days);
                server.Record(0, day.AddMinutes(10), day.AddMinutes(40));
                server.Record(1, day.AddMinutes(20), day.AddHours(1));
                server.AddEvent(0, EventTag.VideoOff, day.AddMinutes(15));
                server.AddEvent(0, EventTag.VideoDetect, day.AddMinutes(25));
                server.AddEvent(1, EventTag.FaceDetection, day.AddMinutes(30));
                server.AddEvent(1, EventTag.External, day.AddMinutes(45), "Дверь", "Открыта дверь склада");
            }
            return server;
        }
    }
}
