// Stand-in for SQL Server: the TDS messages and tokens that the stand-in reads and writes,
// written from the TDS protocol description (packets, PRELOGIN, LOGINACK, ENVCHANGE,
// COLMETADATA, ROW, ERROR, DONE, SQL batch and RPC requests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// One reply of the server (a tabular-result message), built token by token, and the reading
    /// of the client's requests.
    /// </summary>
    internal sealed class Tds
    {
        // Latin1_General, case-insensitive, accent-sensitive (code page 1252).
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream mData = new MemoryStream();
        private readonly BinaryWriter mOut;

        public Tds()
        {
            mOut = new BinaryWriter(mData, Encoding.Unicode);
        }

        /// <summary>Reads one whole message (all its packets); null when the client has gone.</summary>
        public static byte[] Read(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!Fill(stream, header))
                    return null;
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(stream, data))
                    return null;
                message.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool Fill(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) <= 0)
                    return false;
            return true;
        }

        /// <summary>Sends the reply in packets of at most 4096 bytes.</summary>
        public void Send(Stream stream)
        {
            byte[] data = mData.ToArray();
            int offset = 0;
            byte number = 1;
            do
            {
                int length = Math.Min(4088, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = last ? (byte)0x01 : (byte)0x00;
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = number++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        /// <summary>The text of an SQL batch, after its ALL_HEADERS.</summary>
        public static string Batch(byte[] message)
        {
            int start = BitConverter.ToInt32(message, 0);
            return Encoding.Unicode.GetString(message, start, message.Length - start);
        }

        /// <summary>
        /// The parameters of an RPC request (sp_executesql, which the client names by its procedure
        /// ID: the statement, its declarations, then the named values), as name and value.
        /// </summary>
        public static List<KeyValuePair<string, object>> Rpc(byte[] message)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            // After ALL_HEADERS: 0xFFFF, the procedure ID and the option flags.
            reader.BaseStream.Position = reader.ReadInt32() + 6;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < message.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
            }
            return parameters;
        }

        /// <summary>
        /// A parameter value: text (nvarchar, as the statement and its declarations come) or an
        /// int, the kinds that the project's statements send.
        /// </summary>
        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0xE7:
                    reader.ReadBytes(2 + 5);
                    return Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16()));
                case 0x26:
                    reader.ReadBytes(2);
                    return reader.ReadInt32();
                default:
                    throw new NotSupportedException("Parameter type " + type);
            }
        }

        /// <summary>The PRELOGIN answer: a version, encryption not supported, no instance, no MARS.</summary>
        public void PreLogin()
        {
            byte[] options = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 };
            mOut.Write(options);
        }

        /// <summary>Accepts any login: LOGINACK for TDS 7.4, the database and the collation, DONE.</summary>
        public void LoginAck()
        {
            string program = "SqlServer stand-in";
            mOut.Write((byte)0xAD);
            mOut.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            mOut.Write((byte)1);
            mOut.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(program);
            mOut.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            EnvChange(1, "master");
            mOut.Write((byte)0xE3);
            mOut.Write((ushort)8);
            mOut.Write((byte)7);
            mOut.Write((byte)5);
            mOut.Write(Collation);
            mOut.Write((byte)0);
            Done(0xFD, 0, 0);
        }

        private void EnvChange(byte type, string value)
        {
            mOut.Write((byte)0xE3);
            mOut.Write((ushort)(1 + 1 + value.Length * 2 + 1));
            mOut.Write(type);
            WriteBVarChar(value);
            mOut.Write((byte)0);
        }

        private void WriteBVarChar(string value)
        {
            mOut.Write((byte)value.Length);
            mOut.Write(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>An ERROR token of class 16.</summary>
        public void Error(int number, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            mOut.Write((byte)0xAA);
            mOut.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            mOut.Write(number);
            mOut.Write((byte)1);
            mOut.Write((byte)16);
            mOut.Write((ushort)message.Length);
            mOut.Write(text);
            mOut.Write((byte)0);
            mOut.Write((byte)0);
            mOut.Write(1);
        }

        /// <summary>A DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF) token.</summary>
        public void Done(byte token, ushort status, long rowCount, ushort command = 0)
        {
            mOut.Write(token);
            mOut.Write(status);
            mOut.Write(command);
            mOut.Write(rowCount);
        }

        /// <summary>
        /// One result set: COLMETADATA, a ROW per row, then a done token that says more follows.
        /// Columns are typed from SQLite's declared types; an integer expression is an int.
        /// </summary>
        public void Result(SqliteDataReader reader, byte done)
        {
            List<object[]> rows = new List<object[]>();
            Type[] types = new Type[reader.FieldCount];
            for (int i = 0; i < types.Length; i++)
                types[i] = reader.GetFieldType(i);
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
                // An expression has no declared type: it takes its first row's.
                for (int i = 0; i < types.Length && rows.Count == 1; i++)
                    if (types[i] == typeof(object) && !(row[i] is DBNull))
                        types[i] = row[i].GetType();
            }
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i] == typeof(object))
                    types[i] = typeof(string);
                if (types[i] == typeof(long) && reader.GetDataTypeName(i) == "" && rows.TrueForAll(r => r[i] is DBNull || (long)r[i] == (int)(long)r[i]))
                    types[i] = typeof(int);
            }

            mOut.Write((byte)0x81);
            mOut.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                mOut.Write(0);
                mOut.Write((ushort)0x0001);
                WriteTypeInfo(types[i]);
                WriteBVarChar(reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                mOut.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                    WriteValue(types[i], row[i]);
            }
            Done(done, 0x11, rows.Count, 0xC1);
        }

        private void WriteTypeInfo(Type type)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                mOut.Write(type == typeof(string) ? (byte)0xE7 : (byte)0xA5);
                mOut.Write((ushort)0xFFFF);
                if (type == typeof(string))
                    mOut.Write(Collation);
                return;
            }
            byte[] info = type == typeof(bool) ? new byte[] { 0x68, 1 }
                : type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? new byte[] { 0x6D, 8 }
                : type == typeof(DateTime) ? new byte[] { 0x6F, 8 }
                : new byte[] { 0x26, (byte)(type == typeof(long) ? 8 : type == typeof(short) ? 2 : type == typeof(byte) ? 1 : 4) };
            mOut.Write(info);
        }

        private void WriteValue(Type type, object value)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                if (value is DBNull)
                {
                    mOut.Write(ulong.MaxValue);
                    return;
                }
                byte[] data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value));
                mOut.Write((ulong)data.Length);
                if (data.Length > 0)
                {
                    mOut.Write(data.Length);
                    mOut.Write(data);
                }
                mOut.Write(0);
                return;
            }
            if (value is DBNull)
            {
                mOut.Write((byte)0);
                return;
            }
            if (type == typeof(bool))
            {
                mOut.Write((byte)1);
                mOut.Write(Convert.ToBoolean(value));
            }
            else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                mOut.Write((byte)8);
                mOut.Write(Convert.ToDouble(value));
            }
            else if (type == typeof(DateTime))
            {
                TimeSpan time = Convert.ToDateTime(value) - new DateTime(1900, 1, 1);
                mOut.Write((byte)8);
                mOut.Write((int)Math.Floor(time.TotalDays));
                mOut.Write((uint)Math.Round((time.TotalDays - Math.Floor(time.TotalDays)) * 86400 * 300));
            }
            else if (type == typeof(long))
            {
                mOut.Write((byte)8);
                mOut.Write(Convert.ToInt64(value));
            }
            else if (type == typeof(short))
            {
                mOut.Write((byte)2);
                mOut.Write(Convert.ToInt16(value));
            }
            else if (type == typeof(byte))
            {
                mOut.Write((byte)1);
                mOut.Write(Convert.ToByte(value));
            }
            else
            {
                mOut.Write((byte)4);
                mOut.Write(Convert.ToInt32(value));
            }
        }
    }
}
