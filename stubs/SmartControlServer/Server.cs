// Stand-in for the Smart Control program: listens on 127.0.0.1 port 1308 and serves each connection on its
// own thread, against one instance that SC_DISCONNECT keeps and the other endings replace.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Smart_Control.NET_wrapper;

namespace SmartControlServer
{
    public class Server
    {
        readonly int _cameras;
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 1308);
        volatile Instance _instance;

        public Server(int cameras = 1)
        {
            _cameras = cameras;
            _instance = new Instance(cameras);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    Socket socket = _listener.AcceptSocket();
                    new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
        }

        class Connection
        {
            public Socket Socket;
            public volatile bool Busy; // from the reading of a request's code to the end of its answer
            public volatile int QuietSince = Environment.TickCount;
        }

        readonly List<Connection> _connections = new List<Connection>();

        // Waits, a second at most, until the older connections are closed or have been quiet for 200 ms: a
        // client's last code on its old connection (SC_QUIT, say) can reach this end after its next connection's
        // first request, and that request must find the instance that the code left.
        void WaitForOlderConnections(Connection self)
        {
            for (int start = Environment.TickCount; Environment.TickCount - start < 1000; Thread.Sleep(1))
                lock (_connections)
                    if (_connections.TakeWhile(c => c != self).All(c => !c.Busy && c.Socket.Available == 0 && Environment.TickCount - c.QuietSince >= 200))
                        return;
        }

        void Serve(Socket socket)
        {
            Wire wire = new Wire(socket);
            Connection self = new Connection { Socket = socket };
            lock (_connections)
                _connections.Add(self);
            try
            {
                while (true)
                {
                    socket.Poll(-1, SelectMode.SelectRead);
                    self.Busy = true;
                    byte code = wire.ReadCode();
                    WaitForOlderConnections(self);
                    _instance.Serve(code, wire);
                    bool removes = code == Codes.SC_DISCONNECT_RM_INSTANCE || code == Codes.SC_QUIT || code == Codes.SC_KILL;
                    if (removes)
                        _instance = new Instance(_cameras);
                    if (removes || code == Codes.SC_DISCONNECT)
                        break;
                    self.QuietSince = Environment.TickCount;
                    self.Busy = false;
                }
            }
            catch (Exception e)
            {
                // The client went away halfway, or sent what could not be read.
                if (!(e is IOException || e is SocketException))
                    Console.WriteLine("Connection closed: " + e.Message);
            }
            finally
            {
                lock (_connections)
                    _connections.Remove(self);
                socket.Close();
            }
        }
    }
}
