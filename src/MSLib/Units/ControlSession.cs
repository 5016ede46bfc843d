/*
 * Keeps one TCP session to a server. RequestConnect starts a background reader that connects,
 * sends the login, then raises Response with a ResponseCode for each login or heartbeat reply
 * until the stream fails. RequestHeartBeat writes from the caller's thread over that same client,
 * so it needs the connection first. RequestDisconnect silences events and closes the client, which
 * ends the reader.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using ServerCheck.Enumerations;
using ServerCheck.EventArgs;
using ServerCheck.Network;

namespace MSLib.Units
{
    // Wire format: a header (command, body length), then the body; a reply's body is its result.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct PacketHeader
    {
        public int Command;
        public int BodyLength;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct LoginBody
    {
        /// <summary>
        /// With Pack = 1 the body marshals to 32 + 32 + 4 = 68 bytes, and longer strings are cut to
        /// fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Password;
        public int Mode;
    }

    public class ControlSession
    {
        public delegate void DeviceEventSink(DeviceEventArgs e);

        public event DeviceEventSink Response;

        const int CMD_LOGIN = 1;
        const int CMD_HEARTBEAT = 2;
        const int RESULT_OK = 0;

        readonly string m_Ip;
        readonly int m_Port;
        readonly LoginBody m_Login;
        readonly TcpClient m_Client = new TcpClient();
        /// <summary>
        /// Written by the caller's thread and read by the reader thread in Raise.
        /// </summary>
        volatile bool m_Closed;

        public ControlSession(string ip, int port, string id, string password, VNPE_MODE mode)
        {
            m_Ip = ip;
            m_Port = port;
            m_Login = new LoginBody { Id = id, Password = password, Mode = (int)mode };
        }

        // Returns at once; a background reader connects, logs in and raises Response for each reply.
        public void RequestConnect()
        {
            new System.Threading.Thread(Read) { IsBackground = true }.Start();
        }

        public void RequestHeartBeat()
        {
            try
            {
                // The heartbeat is header-only. Writing before the connect or after a close
                // throws, and that is reported as HeartBeat_Failed.
                Send(new Packet<PacketHeader, byte[]>(new PacketHeader { Command = CMD_HEARTBEAT }, new byte[0]).PacketStream);
            }
            catch (Exception)
            {
                Raise(ResponseCode.HeartBeat_Failed);
            }
        }

        public void RequestDisconnect()
        {
            m_Closed = true;
            m_Client.Close();
        }

        void Send(byte[] packet)
        {
            m_Client.GetStream().Write(packet, 0, packet.Length);
        }

        void Raise(ResponseCode code)
        {
            if (!m_Closed && Response != null)
                Response(new DeviceEventArgs { ResponseCode = code });
        }

        void Read()
        {
            try
            {
                m_Client.Connect(m_Ip, m_Port);
            }
            catch (Exception)
            {
                Raise(ResponseCode.Connect_Failed);
                return;
            }
            try
            {
                // BodyLength is the marshaled LoginBody size, 68, which tells the server how many
                // body bytes follow.
                var header = new PacketHeader { Command = CMD_LOGIN, BodyLength = Marshal.SizeOf(typeof(LoginBody)) };
                Send(new Packet<PacketHeader, LoginBody>(header, m_Login).PacketStream);

                NetworkStream stream = m_Client.GetStream();
                // Each reply is an 8-byte header followed by exactly BodyLength bytes. End of
                // stream or a close throws into the catch below.
                byte[] head = new byte[Marshal.SizeOf(typeof(PacketHeader))];
                while (true)
                {
                    stream.ReadExactly(head);
                    byte[] body = new byte[BitConverter.ToInt32(head, 4)];
                    stream.ReadExactly(body);
                    // OK needs a body of at least 4 bytes whose first int is 0, so an empty body
                    // counts as failed. Replies with other commands are read and dropped.
                    bool ok = body.Length >= 4 && BitConverter.ToInt32(body, 0) == RESULT_OK;
                    int command = BitConverter.ToInt32(head, 0);
                    if (command == CMD_LOGIN)
                        Raise(ok ? ResponseCode.Authenticate_OK : ResponseCode.Authenticate_Failed);
                    else if (command == CMD_HEARTBEAT)
                        Raise(ok ? ResponseCode.HeartBeat_Ok : ResponseCode.HeartBeat_Failed);
                }
            }
            catch (Exception)
            {
                // closed by RequestDisconnect or by the server: the reader ends quietly
            }
        }
    }
}
