// Stand-in for the MSG notifier server, which can't be had here. A small TCP line server on
// loopback that speaks the client's protocol: it decodes and checks the login, answers a launch
// URL or "fail=...", keeps each user's status, sends a heartbeat, and passes every line typed on
// its standard input to every logged-in client. It prints every line it receives and sends.
//
//   mono NotifierStub.exe <port> <user>:<password>... [--heartbeat <seconds>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NotifierStub
{
    public class Notifier
    {
        private readonly Dictionary<string, string> accounts;
        private readonly Dictionary<string, string> statuses = new Dictionary<string, string>();
        private readonly List<Client> clients = new List<Client>();
        private readonly TcpListener listener;
        private readonly int heartbeatSeconds;
        private readonly TextWriter log;
        private Timer heartbeat;
        private int sessions;

        private class Client
        {
            public string User;
            public TcpClient Tcp;
            public StreamWriter Writer;
        }

        public Notifier(int port, Dictionary<string, string> accounts, int heartbeatSeconds, TextWriter log)
        {
            this.accounts = accounts;
            this.heartbeatSeconds = heartbeatSeconds;
            this.log = TextWriter.Synchronized(log);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            log.WriteLine("listening on 127.0.0.1:" + Port);
            heartbeat = new Timer(delegate { Send("notify=heartbeat"); }, null, heartbeatSeconds * 1000, heartbeatSeconds * 1000);
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and drops every connection, as a server that goes away.
        /// </summary>
        public void Stop()
        {
            heartbeat.Dispose();
            listener.Stop();
            lock (clients)
            {
                foreach (Client c in clients)
                {
                    c.Tcp.Close();
                }
                clients.Clear();
            }
        }

        /// <summary>
        /// Sends one line to every logged-in client.
        /// </summary>
        public void Send(string line)
        {
            lock (clients)
            {
                foreach (Client c in clients)
                {
                    Write(c, line);
                }
            }
        }

        /// <summary>
        /// The client's encoding: each character is sent as 8, and bit k of it (least significant
        /// first) is bit 0x4 of the k-th; a '\0' ends the field.
        /// </summary>
        public static string Decode(string field)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i + 8 <= field.TrimEnd('\0').Length; i += 8)
            {
                int c = 0;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((field[i + bit] & 0x4) != 0)
                    {
                        c |= 1 << bit;
                    }
                }
                text.Append((char)c);
            }
            return text.ToString();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient tcp)
        {
            Client client = new Client { Tcp = tcp, User = "?" };
            try
            {
                NetworkStream stream = tcp.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                client.Writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };

                string user = Decode(reader.ReadLine() ?? "");
                string password = Decode(reader.ReadLine() ?? "");
                string resource = reader.ReadLine();
                string host = reader.ReadLine();
                client.User = user;
                log.WriteLine("<< login user=" + user + " resource=" + resource + " host=" + host);

                string expected;
                bool good = accounts.TryGetValue(user, out expected) && expected == password;
                if (good)
                {
                    lock (clients)
                    {
                        string status;
                        if (!statuses.TryGetValue(user, out status) || status == "offline")
                        {
                            statuses[user] = "online";
                        }
                        Write(client, "http://" + host + "/msg/launch.jsp?user=" + Uri.EscapeDataString(user) + "&session=" + (++sessions));
                        clients.Add(client);
                    }
                }
                else
                {
                    Write(client, "fail=Wrong username or password for " + user);
                }

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    log.WriteLine("<< " + user + ": " + line);
                    if (good && line.StartsWith("status="))
                    {
                        lock (clients)
                        {
                            if (line == "status=?")
                            {
                                Write(client, "status=" + statuses[user]);
                            }
                            else
                            {
                                statuses[user] = line.Substring("status=".Length);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (clients)
            {
                clients.Remove(client);
            }
            tcp.Close();
            log.WriteLine("-- " + client.User + " disconnected");
        }

        private void Write(Client client, string line)
        {
            try
            {
                client.Writer.WriteLine(line);
                log.WriteLine(">> " + client.User + ": " + line);
            }
            catch (Exception e)
            {
                log.WriteLine("!! " + client.User + ": " + e.Message);
            }
        }

        public static void Main(string[] args)
        {
            Dictionary<string, string> accounts = new Dictionary<string, string>();
            int heartbeatSeconds = 30;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--heartbeat")
                {
                    heartbeatSeconds = int.Parse(args[++i]);
                }
                else
                {
                    string[] account = args[i].Split(new char[] { ':' }, 2);
                    accounts[account[0]] = account[1];
                }
            }
            Notifier notifier = new Notifier(int.Parse(args[0]), accounts, heartbeatSeconds, Console.Out);
            notifier.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                notifier.Send(line);
            }
            // The end of the input does not stop the server.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
