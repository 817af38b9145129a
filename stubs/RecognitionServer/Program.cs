// The recognition server stand-in (see PlateServer.cs) run on its own, at the port given (18555,
// the device tree's, by default), printing what its clients send.
using System;
using System.IO;

namespace RecognitionServer
{
    public static class Program
    {
        private const string Usage = @"Lines on standard input:
  plate <camera> <in|out> <number> [jpeg-file]   sends a recognised plate, now
  raw <text>                                     sends a line as it stands
  quit";

        public static void Main(string[] args)
        {
            var server = new PlateServer(args.Length > 0 ? int.Parse(args[0]) : 18555);
            server.OnReceived += Console.WriteLine;
            server.Start();
            Console.WriteLine($"Recognition server stand-in on 127.0.0.1:{server.Port}");
            Console.WriteLine(Usage);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length >= 4 && words[0] == "plate")
                        Console.WriteLine("sent to " + server.SendPlate(int.Parse(words[1]), words[2], words[3], DateTime.Now,
                            words.Length > 4 ? File.ReadAllBytes(words[4]) : null));
                    else if (words.Length > 1 && words[0] == "raw")
                        Console.WriteLine("sent to " + server.SendRaw(line.Substring(4)));
                    else
                        Console.WriteLine(Usage);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            server.Stop();
        }
    }
}
