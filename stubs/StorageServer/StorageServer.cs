// A plain stand-in for the video recorder's storage server, a host that can't be had here.
// It listens on 127.0.0.1 (port from its argument, default 4506 = MasterPort 4505 + 1) and answers
// every request of ServerCheck's wire format (header: command, body length; then the body), the
// login and the heartbeat alike, with a reply of the same command and result 0 (OK), for any number
// of connections, until it is stopped.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public static class StorageServer
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 4506;
        Serve(port);
        Console.WriteLine("storage server stand-in listening on 127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
    }

    // Starts listening before it returns; a thread accepts and one thread a connection answers it.
    public static void Serve(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Start(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Start(() => Answer(client));
            }
        });
    }

    static void Start(ThreadStart run)
    {
        new Thread(run) { IsBackground = true }.Start();
    }

    static void Answer(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            var head = new byte[8];
            try
            {
                while (true)
                {
                    stream.ReadExactly(head);
                    stream.ReadExactly(new byte[BitConverter.ToInt32(head, 4)]);
                    var reply = new byte[12];
                    Array.Copy(head, reply, 4);
                    BitConverter.GetBytes(4).CopyTo(reply, 4);
                    stream.Write(reply);
                }
            }
            catch (Exception)
            {
                // the client closed the connection
            }
        }
    }
}
