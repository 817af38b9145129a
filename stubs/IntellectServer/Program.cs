// The Intellect server stand-in (see VideoServer.cs) run on its own, with the settings of
// IntellectServer.xml (or of the file named), printing each request it gets.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IntellectServer
{
    public static class Program
    {
        private const string Usage = @"Lines on standard input:
  event <type> <id> <action>   posts an event to the stream (event CAM 1 MD_START)
  raw <text>                   posts a text as it stands
  stop | start                 closes the ports (and the streams) / opens them again
  quit";

        public static void Main(string[] args)
        {
            var file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IntellectServer.xml");
            var server = Load(XDocument.Load(file).Root);
            server.OnReceived += Console.WriteLine;
            server.Start();
            Console.WriteLine($"Video server stand-in on 127.0.0.1, ports {server.Port} (web2), {server.EventsPort} (events), {server.ScriptPort} (React)");
            Console.WriteLine(Usage);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "event") Console.WriteLine("event " + server.Post(words[1], words[2], words[3]));
                else if (words.Length > 1 && words[0] == "raw") Console.WriteLine("event " + server.PostRaw(line.Substring(4)));
                else if (line.Trim() == "stop") server.Stop();
                else if (line.Trim() == "start") server.Start();
                else Console.WriteLine(Usage);
            }
            server.Stop();
        }

        public static VideoServer Load(XElement settings)
        {
            var server = new VideoServer((int)settings.Attribute("port"), (int)settings.Attribute("eventsPort"), (int)settings.Attribute("scriptPort"),
                (string)settings.Attribute("login"), (string)settings.Attribute("password"))
            {
                Version = (string)settings.Attribute("version") ?? "4.11.0",
                PageSize = (int?)settings.Attribute("pageSize") ?? 10
            };
            server.Cameras.AddRange(settings.Elements("camera").Select(x => new Camera
            {
                Id = (int)x.Attribute("id"),
                Name = (string)x.Attribute("name"),
                Telemetry = (string)x.Attribute("telemetry"),
                Enabled = (bool?)x.Attribute("enabled") ?? true,
                Connected = (bool?)x.Attribute("connected") ?? true,
                Armed = (bool?)x.Attribute("armed") ?? false
            }));
            foreach (var macro in settings.Elements("macro"))
                server.Macros[(int)macro.Attribute("id")] = (string)macro.Attribute("name");
            var days = (int?)settings.Attribute("days") ?? 1;
            for (var day = DateTime.Today.AddDays(1 - days); day <= DateTime.Today; day = day.AddDays(1))
                server.Records.AddRange(settings.Elements("record").Select(x => new Record
                {
                    Camera = (int)x.Attribute("camera"),
                    From = day + TimeSpan.Parse((string)x.Attribute("from")),
                    To = day + TimeSpan.Parse((string)x.Attribute("to"))
                }));
            return server;
        }
    }
}
