using System;

// Connects to the Smart Control on this machine, pings it, prints its output and disconnects.
static class Program
{
    static int Main()
    {
        SmartControl sc = new SmartControl();
        if (!sc.Connect())
        {
            Console.WriteLine("No Smart Control answers on 127.0.0.1:1308");
            return 1;
        }
        var ping = sc.Ping();
        Console.WriteLine("Ping: " + ping.Item2 + " ms " + ping.Item1.text);
        Console.WriteLine("Output:");
        Console.WriteLine(sc.GetOutput().Item2);
        sc.Disconnect();
        return 0;
    }
}
