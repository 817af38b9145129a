// The Bastion host stand-in's program: the start of the Intellect driver outside the real host.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ESProm.Bastion.IKDv2;

namespace BastionHost
{
    public static class Program
    {
        private const string Usage = @"BastionHost <device-tree.xml> [server] [workstation]
Loads Intellect.dll from its own folder and starts it on the server side, as a workstation, or both
(the default). Then reads lines from standard input:
  server|workstation <directive> <sdn> [parameter]   a control directive (name or number)
  wait | restore | limit <list> <count>              the host's calls to the server side
  quit";

        public static void Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.WriteLine(Usage);
                return;
            }
            var world = new Bastion(XDocument.Load(args[0]), Console.WriteLine);
            var driver = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Intellect.dll"));
            var both = !args.Contains("server") && !args.Contains("workstation");
            if (both || args.Contains("server")) world.Start(driver, true);
            if (both || args.Contains("workstation")) world.Start(driver, false);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    var host = world.Hosts.FirstOrDefault(x => words.Length > 2 && x.Name == words[0]);
                    if (host != null)
                        world.Control(host, int.TryParse(words[1], out var code) ? code : (int)Enum.Parse(typeof(DirectiveCodes), words[1]),
                            int.Parse(words[2]), words.Length > 3 ? words[3] : null);
                    else if (words.FirstOrDefault() == "wait") world.Wait();
                    else if (words.FirstOrDefault() == "restore") world.Restore();
                    else if (words.FirstOrDefault() == "limit") world.ReceiveLimit(uint.Parse(words[1]), int.Parse(words[2]));
                    else if (words.Length > 0) Console.WriteLine(Usage);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            world.Stop();
        }
    }
}
