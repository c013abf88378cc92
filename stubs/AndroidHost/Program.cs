// The host program: plays the Android device for the app and takes typed commands (see Device.cs).
using System;

namespace Dralavan.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null;
            int port = 5180;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                    data = args[i + 1];
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
            }
            var device = new Device();
            device.Start(data, Dralavan.Servers.LocalServers.Start(port));
            Console.WriteLine("(stand-in servers at " + device.Servers.BaseUrl + ")");
            Console.WriteLine(device.Screen());
            Console.Write("> ");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length > 0)
                {
                    if (line == "quit")
                        break;
                    Console.WriteLine(device.Run(line));
                }
                Console.Write("> ");
            }
            device.Stop();
            device.Servers.Dispose();
            return 0;
        }
    }
}
