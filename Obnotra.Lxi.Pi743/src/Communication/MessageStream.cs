using System;
using System.IO;
using System.Text;

namespace Obnotra.Lxi.Communication
{
    /// <summary>
    /// Carries a device manager's requests to an LXI chassis, and the chassis' replies back, over
    /// one connection.
    /// </summary>
    /// <remarks>
    /// Each message is an Int32 byte count, then that many bytes. A request holds the function
    /// identifier, then the arguments in the order given. A reply holds the Int32 status, then one
    /// value per expected type; a reply whose status is not 0 may end after the status, and the
    /// values it leaves out are read as null. Values are little-endian, as BinaryWriter writes
    /// them: a UInt32 or Int32 in 4 bytes, a Double in 8, a Boolean as one byte (0 or 1), an enum
    /// (the function identifier among them) as its UInt32 value, a String as an Int32 byte count
    /// then its UTF-8 bytes, an array as an Int32 element count then its elements.
    /// </remarks>
    public sealed class MessageStream
    {
        private readonly BinaryReader reader;
        private readonly BinaryWriter writer;

        internal MessageStream(Stream stream)
        {
            this.reader = new BinaryReader(stream);
            this.writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// Sends one request.
        /// </summary>
        public void SendMessage(params object[] values)
        {
            var body = new MemoryStream();
            var bodyWriter = new BinaryWriter(body);
            foreach (object value in values)
            {
                Write(bodyWriter, value);
            }

            this.writer.Write((int)body.Length);
            this.writer.Write(body.GetBuffer(), 0, (int)body.Length);
            this.writer.Flush();
        }

        /// <summary>
        /// Reads one reply: the Int32 status at index 0, then one value per type.
        /// </summary>
        public object[] ReceiveMessage(params Type[] types)
        {
            int length = this.reader.ReadInt32();
            byte[] body = this.reader.ReadBytes(length);
            if (body.Length < length)
            {
                throw new EndOfStreamException("The chassis closed the connection within a reply.");
            }

            var bodyReader = new BinaryReader(new MemoryStream(body));
            var values = new object[types.Length + 1];
            values[0] = bodyReader.ReadInt32();
            for (int i = 0; i < types.Length && bodyReader.BaseStream.Position < length; i++)
            {
                values[i + 1] = Read(bodyReader, types[i]);
            }

            return values;
        }

        private static void Write(BinaryWriter writer, object value)
        {
            var array = value as Array;
            var text = value as string;
            if (value is Enum)
            {
                writer.Write(Convert.ToUInt32(value));
            }
            else if (text != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (array != null)
            {
                writer.Write(array.Length);
                foreach (object item in array)
                {
                    Write(writer, item);
                }
            }
            else
            {
                switch (Type.GetTypeCode(value.GetType()))
                {
                    case TypeCode.UInt32: writer.Write((uint)value); break;
                    case TypeCode.Int32: writer.Write((int)value); break;
                    case TypeCode.Double: writer.Write((double)value); break;
                    case TypeCode.Boolean: writer.Write((bool)value); break;
                    default: throw new ArgumentException("A message cannot carry a " + value.GetType().Name + ".", nameof(value));
                }
            }
        }

        private static object Read(BinaryReader reader, Type type)
        {
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), reader.ReadInt32());
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Read(reader, type.GetElementType()), i);
                }

                return array;
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String: return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                case TypeCode.UInt32: return reader.ReadUInt32();
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.Double: return reader.ReadDouble();
                case TypeCode.Boolean: return reader.ReadBoolean();
                default: throw new ArgumentException("A message cannot carry a " + type.Name + ".", nameof(type));
            }
        }
    }
}
