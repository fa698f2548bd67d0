// Stand-in for Microsoft SQL Server: one client connection speaking TDS 7.4
// (packets, PRELOGIN, LOGIN7, then SQL batches, RPCs and attentions).
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal class TdsSession
    {
        private readonly Stream stream;
        private readonly SqlRunner runner;
        private int packetSize = 4096;

        public TdsSession(Stream stream, SqlRunner runner)
        {
            this.stream = stream;
            this.runner = runner;
        }

        public void Run()
        {
            byte type;
            byte[] data;
            while (ReadMessage(out type, out data))
            {
                switch (type)
                {
                    case 18: Send(PreLogin()); break;
                    case 16: Login(data); break;
                    case 1: Send(runner.Batch(data)); break;
                    case 3: Send(runner.Rpc(data)); break;
                    case 6:
                        var w = new TokenWriter();
                        w.Done(0xFD, 0x20, 0, 0);
                        Send(w.ToArray());
                        break;
                    default: Send(SqlRunner.Failure("Request type " + type + " is not supported.", false)); break;
                }
            }
        }

        // Reads one message, joining packets until the one with the EOM status bit.
        private bool ReadMessage(out byte type, out byte[] data)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            data = null;
            do
            {
                if (!ReadFull(header, 8))
                    return false;
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(body, body.Length))
                    return false;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 1) == 0);
            data = message.ToArray();
            return true;
        }

        private bool ReadFull(byte[] buffer, int count)
        {
            for (int done = 0, n; done < count; done += n)
            {
                n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return false;
            }
            return true;
        }

        // Sends a tabular result message split into packets of the negotiated size.
        private void Send(byte[] data)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - offset);
                var packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(offset + n == data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            stream.Flush();
        }

        /// <summary>
        /// Ignores the client's PRELOGIN options and always replies that encryption is not
        /// supported, whereas SQL Server reads what the client asks for and can agree to encrypt.
        /// </summary>
        private static byte[] PreLogin()
        {
            return new byte[]
            {
                0, 0, 21, 0, 6,    // VERSION
                1, 0, 27, 0, 1,    // ENCRYPTION
                2, 0, 28, 0, 1,    // INSTOPT
                4, 0, 29, 0, 1,    // MARS
                0xFF,
                12, 0, 0x07, 0xD0, 0, 0,
                2,                 // ENCRYPT_NOT_SUP
                0,
                0
            };
        }

        /// <summary>
        /// Accepts any login. Only the packet size and the database are read, and the user name and
        /// password are never checked, whereas SQL Server checks them.
        /// </summary>
        private void Login(byte[] data)
        {
            int size = BitConverter.ToInt32(data, 8);
            if (size < 512 || size > 32767)
                size = 4096;
            int offset = BitConverter.ToUInt16(data, 68), length = BitConverter.ToUInt16(data, 70);
            string database = length > 0 ? Encoding.Unicode.GetString(data, offset, 2 * length) : "master";
            var w = new TokenWriter();
            w.EnvChange(1, database, "master");
            w.CollationChange();
            w.EnvChange(4, size.ToString(), packetSize.ToString());
            w.LoginAck();
            w.Done(0xFD, 0, 0, 0);
            Send(w.ToArray());
            packetSize = size;
        }
    }
}
