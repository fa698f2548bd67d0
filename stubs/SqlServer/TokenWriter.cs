// Stand-in for Microsoft SQL Server: builds TDS token streams (little-endian).
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal class TokenWriter : BinaryWriter
    {
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public TokenWriter() : base(new MemoryStream(), Encoding.Unicode) { }

        public byte[] ToArray()
        {
            Flush();
            return ((MemoryStream)BaseStream).ToArray();
        }

        public void BVarChar(string s)
        {
            if (s.Length > 255)
                s = s.Substring(0, 255);
            Write((byte)s.Length);
            Write(Encoding.Unicode.GetBytes(s));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Write((byte)0xE3);
            Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void CollationChange()
        {
            Write((byte)0xE3);
            Write((ushort)8);
            Write((byte)7);
            Write((byte)5);
            Write(Collation);
            Write((byte)0);
        }

        public void LoginAck()
        {
            const string name = "Microsoft SQL Server";
            Write((byte)0xAD);
            Write((ushort)(10 + 2 * name.Length));
            Write((byte)1);
            Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarChar(name);
            Write(new byte[] { 12, 0, 0x07, 0xD0 });      // 12.0.2000
        }

        // token: 0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC.
        // status: 0x01 more, 0x02 error, 0x10 count, 0x20 attention.
        public void Done(int token, int status, int curCmd, long count)
        {
            Write((byte)token);
            Write((ushort)status);
            Write((ushort)curCmd);
            Write(count);
        }

        public void Error(int number, string message)
        {
            const string server = "SQLSTANDIN";
            message = message.Replace("\r\n", ": ").Replace('\n', ' ');
            if (message.Length > 4000)
                message = message.Substring(0, 4000);
            Write((byte)0xAA);
            Write((ushort)(15 + 2 * (message.Length + server.Length)));
            Write(number);
            Write((byte)1);  // state
            Write((byte)16); // class
            Write((ushort)message.Length);
            Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar("");    // proc name
            Write(1);        // line
        }
    }
}
