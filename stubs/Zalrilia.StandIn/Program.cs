// Stand-in for the company's application and quote servers, which can't be had:
// the console program; its standard input takes the commands of StandInServer.Command.
using System;
using System.Text;

namespace Zalrilia.StandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int appPort, quotePort;
            if (args.Length < 3 || !int.TryParse(args[1], out appPort) || !int.TryParse(args[2], out quotePort))
            {
                Console.WriteLine("usage: Zalrilia.StandIn <data folder> <application port> <quote port>   (port 0 = any free port)");
                return 2;
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            StandInServer server = new StandInServer(args[0], appPort, quotePort);
            Console.WriteLine(server.Command("start"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine(server.Command(line));
                }
            }
            server.Stop();
            return 0;
        }
    }
}
