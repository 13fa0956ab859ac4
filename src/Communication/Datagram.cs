/*
 * Frames a message for the network as a one-byte tag, a two-byte second tag and a data payload,
 * preceded on the wire by a four-byte count of the bytes that follow. ToBytes builds that layout,
 * and Read parses it back from a stream, using ReadBytes to gather exactly the bytes needed.
 */
using System;
using System.IO;

namespace Zalrilia.Communication
{
    /// <summary>
    /// 网络报文：一级功能号Tag，二级功能号Tag2，数据
    /// 线上格式：4字节长度(小端，其后的字节数)，Tag(1字节)，Tag2(2字节，小端)，数据
    /// </summary>
    public class Datagram
    {
        private byte[] m_data = new byte[0];

        private byte m_tag;
        public byte Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }

        private ushort m_tag2;
        public ushort Tag2
        {
            get
            {
                return m_tag2;
            }
            set
            {
                m_tag2 = value;
            }
        }

        public Datagram()
        {
        }

        public Datagram(byte tag, ushort tag2, byte[] data)
        {
            m_tag = tag;
            m_tag2 = tag2;
            m_data = data ?? new byte[0];
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so changes to it show up in later ToBytes
        /// calls.
        /// </summary>
        public byte[] GetData()
        {
            return m_data;
        }

        /// <summary>
        /// 报文的线上字节
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] bytes = new byte[7 + m_data.Length];
            // The count covers tag, tag2 and data: for 5 data bytes the buffer is 12 bytes long
            // and the prefix holds 8. BitConverter uses the machine byte order, which is
            // little-endian on common hardware.
            BitConverter.GetBytes(3 + m_data.Length).CopyTo(bytes, 0);
            bytes[4] = m_tag;
            BitConverter.GetBytes(m_tag2).CopyTo(bytes, 5);
            m_data.CopyTo(bytes, 7);
            return bytes;
        }

        /// <summary>
        /// 从流中读一个报文，流结束时为null
        /// </summary>
        public static Datagram Read(Stream stream)
        {
            byte[] head = ReadBytes(stream, 4);
            if (head == null)
            {
                return null;
            }
            int length = BitConverter.ToInt32(head, 0);
            // A count below 3 cannot hold the tag and tag2, so it is treated the same as the end
            // of the stream.
            if (length < 3)
            {
                return null;
            }
            byte[] body = ReadBytes(stream, length);
            if (body == null)
            {
                return null;
            }
            byte[] data = new byte[length - 3];
            Array.Copy(body, 3, data, 0, data.Length);
            return new Datagram(body[0], BitConverter.ToUInt16(body, 1), data);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                // Stream.Read may return fewer bytes than asked, so the loop repeats until count
                // is reached. A return of zero means the stream ended, and the partial bytes are
                // dropped.
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    return null;
                }
                offset += read;
            }
            return buffer;
        }
    }
}
