// Stand-in for Microsoft SQL Server (see TdsListener.cs): writing and reading the TDS data types
// of MS-TDS 2.2.5 that System.Data.SqlClient exchanges with it.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Builds a reply token stream, little-endian unless a name says otherwise.</summary>
    internal sealed class TokenWriter
    {
        private readonly MemoryStream m_Buffer = new MemoryStream();

        /// <summary>The packet size agreed at login, used from the next message on.</summary>
        public int NegotiatedPacketSize;

        public byte[] ToArray() { return m_Buffer.ToArray(); }

        public void Byte(byte Value) { m_Buffer.WriteByte(Value); }

        public void Bytes(byte[] Value) { m_Buffer.Write(Value, 0, Value.Length); }

        public void UInt16(ushort Value) { Bytes(BitConverter.GetBytes(Value)); }

        public void UInt16BigEndian(ushort Value) { Byte((byte)(Value >> 8)); Byte((byte)Value); }

        public void Int32(int Value) { Bytes(BitConverter.GetBytes(Value)); }

        /// <summary>B_VARCHAR: a one-byte character count, then UCS-2.</summary>
        public void BVarChar(string Value)
        {
            Byte((byte)Value.Length);
            Bytes(Encoding.Unicode.GetBytes(Value));
        }

        /// <summary>US_VARCHAR: a two-byte character count, then UCS-2.</summary>
        public void UsVarChar(string Value)
        {
            UInt16((ushort)Value.Length);
            Bytes(Encoding.Unicode.GetBytes(Value));
        }

        /// <summary>PLP value of a MAX type: total length, one chunk, terminator; null as all ones.</summary>
        public void PartiallyLengthPrefixed(byte[] Value)
        {
            if (Value == null)
            {
                Bytes(BitConverter.GetBytes(ulong.MaxValue));
                return;
            }
            Bytes(BitConverter.GetBytes((ulong)Value.Length));
            if (Value.Length > 0)
            {
                Int32(Value.Length);
                Bytes(Value);
            }
            Int32(0);
        }

        /// <summary>ENVCHANGE with B_VARCHAR values (database, packet size).</summary>
        public void EnvChange(byte Type, string NewValue, string OldValue)
        {
            Byte(0xE3);
            UInt16((ushort)(1 + 1 + NewValue.Length * 2 + 1 + OldValue.Length * 2));
            Byte(Type);
            BVarChar(NewValue);
            BVarChar(OldValue);
        }

        /// <summary>ENVCHANGE with B_VARBYTE values (collation, transactions).</summary>
        public void EnvChange(byte Type, byte[] NewValue, byte[] OldValue)
        {
            Byte(0xE3);
            UInt16((ushort)(1 + 1 + NewValue.Length + 1 + OldValue.Length));
            Byte(Type);
            Byte((byte)NewValue.Length);
            Bytes(NewValue);
            Byte((byte)OldValue.Length);
            Bytes(OldValue);
        }

        /// <summary>DONE, DONEPROC or DONEINPROC.</summary>
        public void Done(byte Token, ushort Status, ushort Command, long RowCount)
        {
            Byte(Token);
            UInt16(Status);
            UInt16(Command);
            Bytes(BitConverter.GetBytes(RowCount));
        }

        /// <summary>ERROR of class 16, so the client raises SqlException.</summary>
        public void Error(int Number, string Message)
        {
            var body = new TokenWriter();
            body.Int32(Number);
            body.Byte(1);
            body.Byte(16);
            body.UsVarChar(Message);
            body.BVarChar("STANDIN");
            body.BVarChar("");
            body.Int32(1);
            byte[] bytes = body.ToArray();
            Byte(0xAA);
            UInt16((ushort)bytes.Length);
            Bytes(bytes);
        }
    }

    /// <summary>Reads a request: integers, UCS-2 text and parameter values by their TYPE_INFO.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] m_Data;
        private int m_Position;

        public TdsReader(byte[] Data, int Position)
        {
            m_Data = Data;
            m_Position = Position;
        }

        public int Remaining { get { return m_Data.Length - m_Position; } }

        public byte Peek() { return m_Data[m_Position]; }

        public byte Byte() { return m_Data[m_Position++]; }

        public ushort UInt16() { ushort value = BitConverter.ToUInt16(m_Data, m_Position); m_Position += 2; return value; }

        public byte[] Bytes(int Count)
        {
            byte[] value = new byte[Count];
            Buffer.BlockCopy(m_Data, m_Position, value, 0, Count);
            m_Position += Count;
            return value;
        }

        public string Unicode(int Characters) { return Encoding.Unicode.GetString(Bytes(Characters * 2)); }

        /// <summary>
        /// A parameter's TYPE_INFO and value, as SQLite takes it: the nullable integer, bit, float,
        /// money, datetime and decimal types, NVARCHAR/NCHAR, NTEXT (a statement over 4000 characters)
        /// and VARBINARY/BINARY.
        /// </summary>
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6E:
                case 0x6F:
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0)
                        {
                            return DBNull.Value;
                        }
                        byte[] value = Bytes(length);
                        switch (type)
                        {
                            case 0x26:
                                return length == 1 ? value[0] : length == 2 ? BitConverter.ToInt16(value, 0) : length == 4 ? BitConverter.ToInt32(value, 0) : BitConverter.ToInt64(value, 0);
                            case 0x68:
                                return value[0] != 0 ? 1L : 0L;
                            case 0x6D:
                                return length == 4 ? BitConverter.ToSingle(value, 0) : BitConverter.ToDouble(value, 0);
                            case 0x6E:
                                long money = length == 4 ? BitConverter.ToInt32(value, 0) : ((long)BitConverter.ToInt32(value, 0) << 32) | BitConverter.ToUInt32(value, 4);
                                // Money is turned into a double here rather than kept as the exact
                                // value SQL Server would store.
                                return money / 10000.0;
                            default:
                                DateTime day = new DateTime(1900, 1, 1);
                                return length == 4
                                    ? day.AddDays(BitConverter.ToUInt16(value, 0)).AddMinutes(BitConverter.ToUInt16(value, 2))
                                    : day.AddDays(BitConverter.ToInt32(value, 0)).AddMilliseconds(BitConverter.ToUInt32(value, 4) * 10.0 / 3.0);
                        }
                    }
                case 0x6A:
                case 0x6C:
                    {
                        Byte();
                        Byte();
                        byte scale = Byte();
                        int length = Byte();
                        if (length == 0)
                        {
                            return DBNull.Value;
                        }
                        bool positive = Byte() == 1;
                        byte[] magnitude = Bytes(length - 1);
                        decimal value = 0;
                        for (int i = magnitude.Length - 1; i >= 0; i--)
                        {
                            value = value * 256 + magnitude[i];
                        }
                        value /= (decimal)Math.Pow(10, scale);
                        // Decimal and numeric values are returned as double, so digits beyond
                        // double precision are lost, unlike SQL Server, which keeps them exact.
                        return (double)(positive ? value : -value);
                    }
                case 0xE7:
                case 0xEF:
                case 0xA5:
                case 0xAD:
                    {
                        ushort maxLength = UInt16();
                        bool text = type == 0xE7 || type == 0xEF;
                        if (text)
                        {
                            Bytes(5);
                        }
                        byte[] value;
                        if (maxLength == 0xFFFF)
                        {
                            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
                            if (total == ulong.MaxValue)
                            {
                                return DBNull.Value;
                            }
                            var chunks = new MemoryStream();
                            int chunk;
                            while ((chunk = BitConverter.ToInt32(Bytes(4), 0)) > 0)
                            {
                                chunks.Write(Bytes(chunk), 0, chunk);
                            }
                            value = chunks.ToArray();
                        }
                        else
                        {
                            ushort length = UInt16();
                            if (length == 0xFFFF)
                            {
                                return DBNull.Value;
                            }
                            value = Bytes(length);
                        }
                        return text ? (object)Encoding.Unicode.GetString(value) : value;
                    }
                case 0x63:
                    {
                        Bytes(4 + 5);
                        int length = BitConverter.ToInt32(Bytes(4), 0);
                        return length < 0 ? (object)DBNull.Value : Encoding.Unicode.GetString(Bytes(length));
                    }
                // Types not listed above, such as uniqueidentifier, date, time, datetime2 or
                // VARCHAR parameters, throw here, whereas SQL Server accepts them.
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2", CultureInfo.InvariantCulture) + " is not supported by the stand-in.");
            }
        }
    }
}
