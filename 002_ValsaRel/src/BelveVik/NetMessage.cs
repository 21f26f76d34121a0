/*
 * Holds one network message as a stream of binary values, with a session id and sequence number
 * kept beside it rather than inside the bytes. The Write methods append values in the machine's
 * byte order through BitConverter and add their sizes to length. The Read methods consume from the
 * current stream position, so a message built by writing must have ResetPosition called before it
 * is read back. Type and Bytes peek from offset 0 and then restore the position, and Type takes
 * the first four bytes as the message type.
 */
using System;
using System.Text;
using System.IO;

namespace BelveVik
{
    public class NetMessage
    {
        private Stream stream;
        /// <summary>
        /// Counts payload bytes: one constructor sets it from the buffer, and otherwise only the
        /// Write methods grow it, so it stays 0 for a wrapped Stream until something is written
        /// through this class.
        /// </summary>
        private long length;
        private int sn;
        private int sessionId;

        public int SN
        {
            get { return sn; }
        }

        public long Length
        {
            get { return length; }
        }

        public int Type
        {
            get
            {
                // Saves the read position so that peeking the type does not disturb a reader
                // partway through the payload.
                long position = stream.Position;
                stream.Position = 0;
                byte[] typeBytes = new byte[4];
                stream.Read(typeBytes, 0, 4);
                int type = BitConverter.ToInt32(typeBytes, 0);
                stream.Position = position;
                return type;
            }
        }

        public int SessionId
        {
            get { return sessionId; }
        }

        public byte[] Bytes
        {
            get
            {
                long position = stream.Position;
                stream.Position = 0;
                // Reads length bytes from the start, so a message wrapped around an existing
                // Stream returns an empty array unless it was written through this class.
                byte[] bytes = ReadBytes((int)length);
                stream.Position = position;
                return bytes;
            }
        }

        public void ResetPosition()
        {
            stream.Position = 0;
        }

        public NetMessage(int sessionId, int sn)
        {
            this.sessionId = sessionId;
            this.sn = sn;
            this.stream = new MemoryStream();
        }

        public NetMessage(int sessionId, int sn, byte[] buffer)
        {
            this.sessionId = sessionId;
            this.sn = sn;
            // A MemoryStream built over an array is fixed to that array's size, so writes cannot
            // grow this message past the buffer.
            this.stream = new MemoryStream(buffer);
            this.stream.Position = 0;
            this.length = buffer.Length;
        }

        public NetMessage(int sessionId, int sn, Stream stream)
        {
            this.sessionId = sessionId;
            this.sn = sn;
            this.stream = stream;
        }

        public void Write(byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
            length += buffer.Length;
        }

        public void Write(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            length += bytes.Length;
        }

        public void Write(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            length += bytes.Length;
        }

        public void Write(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            length += bytes.Length;
        }

        /// <summary>
        /// Example: "hé" is 3 UTF-8 bytes, so this writes the int 3 and then those 3 bytes, adding
        /// 7 to length in all.
        /// </summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // Length prefix
            Write(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
            length += bytes.Length;
        }

        public void Write(bool value)
        {
            // BitConverter encodes a bool as one byte, which is why length grows by exactly 1 and
            // ReadBoolean reads a single byte.
            byte[] bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            length++;
        }

        public int ReadInt32()
        {
            byte[] bytes = new byte[4];
            stream.Read(bytes, 0, 4);
            return BitConverter.ToInt32(bytes, 0);
        }

        public ulong ReadUInt64()
        {
            byte[] bytes = new byte[8];
            stream.Read(bytes, 0, 8);
            return BitConverter.ToUInt64(bytes, 0);
        }

        public float ReadFloat()
        {
            byte[] bytes = new byte[4];
            stream.Read(bytes, 0, 4);
            return BitConverter.ToSingle(bytes, 0);
        }

        public string ReadString()
        {
            byte[] lengthBytes = new byte[4];
            stream.Read(lengthBytes, 0, 4);
            int stringLength = BitConverter.ToInt32(lengthBytes, 0);
            // Rejects a negative prefix before allocating the buffer, and on seekable streams also
            // rejects one longer than the bytes that remain.
            if (stringLength < 0 || (stream.CanSeek && stringLength > stream.Length - stream.Position))
            {
                throw new InvalidDataException("Invalid string length.");
            }
            byte[] stringBytes = new byte[stringLength];
            stream.Read(stringBytes, 0, stringLength);
            return Encoding.UTF8.GetString(stringBytes);
        }

        public bool ReadBoolean()
        {
            byte[] bytes = new byte[1];
            stream.Read(bytes, 0, 1);
            return BitConverter.ToBoolean(bytes, 0);
        }

        /// <summary>
        /// Reads from the current position; Bytes and Session.WriteRequest rewind first so they get
        /// the whole payload.
        /// </summary>
        public byte[] ReadBytes(int length)
        {
            byte[] bytes = new byte[length];
            stream.Read(bytes, 0, length);
            return bytes;
        }
    }
}
