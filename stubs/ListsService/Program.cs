// Command line start of the Lists web service stand-in: ListsServiceStandIn.exe <data file> [port]
// serves the lists of the data file on 127.0.0.1, prints the site url and runs until it is stopped.
using System;
using System.Threading;

namespace ListsServiceStandIn
{
    /// <summary>
    /// Starts a <see cref="ListsServer"/> from the command line.
    /// </summary>
    public static class Program
    {
        /// <summary>Serves the data file (args[0]) on the given port (args[1]) or a free one.</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ListsServiceStandIn.exe <data file> [port]");
                Environment.Exit(2);
            }
            using (var server = new ListsServer(args[0]))
            {
                server.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
                Console.WriteLine(server.SiteUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
