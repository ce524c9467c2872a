// Stand-in for the Smart Control program: serves the wrapper's requests on 127.0.0.1 port 1308 until it
// is stopped. Its first argument is the number of cameras (1 by default).
using System;
using System.Threading;

namespace SmartControlServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            new Server(args.Length > 0 ? int.Parse(args[0]) : 1).Start();
            Console.WriteLine("Smart Control stand-in listening on 127.0.0.1:1308");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
