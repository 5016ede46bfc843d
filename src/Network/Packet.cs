/*
 * Builds one byte buffer for sending: a fixed-size header of type T1, then a body of type T2, and
 * in the second constructor extra trailing bytes. Each constructor computes the whole buffer once
 * and exposes it through PacketStream. A byte[] body is copied as it is, while any other body is
 * sized with Marshal.SizeOf and converted into place.
 */
using System;


namespace ServerCheck.Network
{
    class Packet<T1, T2>
    {

        private T1 _packetHeader;
        private T2 _packetBody;
        public Packet(T1 packetHeader, T2 packetBody)
        {
            _packetHeader = packetHeader;
            _packetBody = packetBody;
            // A byte[] body has no fixed marshalled size, so this branch sizes the buffer by the
            // array's actual Length; any other T2 goes to the else branch and is sized with
            // Marshal.SizeOf.
            if (_packetBody.GetType() == typeof(byte[]))
            {
                var body = _packetBody as byte[];
                if (body != null)
                {
                    // The header takes the first SizeOf(T1) bytes and the body follows. For
                    // example, an 8-byte header and a 20-byte body give a 28-byte buffer, with the
                    // body at indexes 8 to 27.
                    var packet = new byte[(System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1))) + body.Length];
                    Utility.ObjectByteArrayConverter.ObjectToByteArray(_packetHeader, ref packet);
                    Array.Copy(body, 0, packet, System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1)), body.Length);
                    PacketStream = packet;
                }
            }
            else
            {
                var packet = new byte[(System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1))) + (System.Runtime.InteropServices.Marshal.SizeOf(typeof(T2)))];
                Utility.ObjectByteArrayConverter.ObjectToByteArray(_packetHeader, ref packet);
                // The body is written at offset SizeOf(T1), right after the header, so the two
                // marshalled sizes together fill the buffer exactly.
                Utility.ObjectByteArrayConverter.ObjectToByteArray(_packetBody, ref packet, System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1)));
                PacketStream = packet;
            }
        }

        /// <summary>
        /// Uses the same layout as the other constructor, with extendedData appended after the
        /// body; extendedData must not be null because its Length is read in both branches.
        /// </summary>
        public Packet(T1 packetHeader, T2 packetBody, byte[] extendedData)
        {
            _packetHeader = packetHeader;
            _packetBody = packetBody;
            if (_packetBody.GetType() == typeof(byte[]))
            {
                var body = _packetBody as byte[];
                if (body != null)
                {
                    var packet = new byte[(System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1))) + body.Length + extendedData.Length];
                    Utility.ObjectByteArrayConverter.ObjectToByteArray(_packetHeader, ref packet);
                    Array.Copy(body, 0, packet, (System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1))), body.Length);
                    // Extended bytes start where the body ends. For example, an 8-byte header, a
                    // 20-byte body and 4 extended bytes give 32 bytes, with the extended bytes at
                    // indexes 28 to 31.
                    Array.Copy(extendedData, 0, packet, System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1)) + body.Length, extendedData.Length);
                    PacketStream = packet;
                }
            }
            else
            {
                var packet = new byte[(System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1))) + (System.Runtime.InteropServices.Marshal.SizeOf(typeof(T2))) + extendedData.Length];
                Utility.ObjectByteArrayConverter.ObjectToByteArray(_packetHeader, ref packet);
                Utility.ObjectByteArrayConverter.ObjectToByteArray(_packetBody, ref packet, System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1)));
                Array.Copy(extendedData, 0, packet, System.Runtime.InteropServices.Marshal.SizeOf(typeof(T1)) + System.Runtime.InteropServices.Marshal.SizeOf(typeof(T2)), extendedData.Length);
                PacketStream = packet;

            }
        }

        public byte[] PacketStream { get; private set; }
    }
}
