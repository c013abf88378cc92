// The host program: plays the Android device for the app and takes typed commands (see Device.cs).
using System;

namespace Dralavan.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                    data = args[i + 1];
            }
            var device = new Device();
            device.Start(data);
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
            return 0;
        }
    }
}
