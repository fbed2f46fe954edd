using System;
using System.IO;
using System.Text;

namespace HHTools.Remoting
{
    /// <summary>
    /// Strings over a stream (the launcher's named pipe): each string is its UTF-8 byte count on
    /// two bytes, high byte first, then the bytes.
    /// </summary>
    public class CommunicationProtocol
    {
        private Stream m_Stream;

        public CommunicationProtocol(Stream stream)
        {
            m_Stream = stream;
        }

        /// <summary>
        /// Returns "" when the other end closed the stream before a whole string came.
        /// </summary>
        public string ReadString()
        {
            byte[] header = ReadBytes(2);
            if (header == null)
                return "";
            byte[] bytes = ReadBytes(header[0] * 256 + header[1]);
            return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        }

        public void WriteString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            int length = Math.Min(bytes.Length, UInt16.MaxValue);
            m_Stream.WriteByte((byte)(length / 256));
            m_Stream.WriteByte((byte)(length & 0xFF));
            m_Stream.Write(bytes, 0, length);
            m_Stream.Flush();
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = m_Stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }
    }
}
