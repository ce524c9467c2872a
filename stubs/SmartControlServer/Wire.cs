// Stand-in for the Smart Control program: the packets of src/system/Network.cs seen from the server's side.
// Each packet is its payload and its CRC; each packet written is acknowledged by the client.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Smart_Control.NET_wrapper;

namespace SmartControlServer
{
    class Wire
    {
        readonly Socket _socket;

        public Wire(Socket socket)
        {
            _socket = socket;
        }

        public byte[] ReadPacket(int length)
        {
            byte[] packet = new byte[length + 2];
            for (int read = 0; read < packet.Length;)
            {
                int received = _socket.Receive(packet, read, packet.Length - read, SocketFlags.None);
                if (received == 0)
                    throw new EndOfStreamException();
                read += received;
            }
            Array.Resize(ref packet, length);
            return packet;
        }

        public byte ReadCode()
        {
            return ReadPacket(1)[0];
        }

        // Data that the client sends with a receipt
        public byte[] ReadReceipted(int length)
        {
            byte[] data = ReadPacket(length);
            WriteCode(Codes.SC_RECEIVED);
            return data;
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(ReadReceipted(4), 0);
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(ReadReceipted(4), 0);
        }

        public bool ReadBool()
        {
            return ReadReceipted(1)[0] != 0;
        }

        // SendText, UploadImage and UploadDXF
        public byte[] ReadUpload()
        {
            WriteCode(Codes.SC_SIZE_REQUEST);
            int length = ReadInt();
            WriteCode(Codes.SC_UPLOAD);
            return ReadReceipted(length);
        }

        public string ReadText()
        {
            return Encoding.ASCII.GetString(ReadUpload());
        }

        public Bitmap ReadImage()
        {
            using (MemoryStream stream = new MemoryStream(ReadUpload()))
            using (Bitmap image = new Bitmap(stream))
                return new Bitmap(image);
        }

        public void WritePacket(byte[] payload)
        {
            _socket.Send(payload.Concat(new Crc16Ccitt().ComputeChecksumBytes(payload)).ToArray());
            ReadCode(); // SC_RECEIVED
        }

        public void WriteCode(byte code)
        {
            WritePacket(new[] { code });
        }

        public void WriteBool(bool value)
        {
            WritePacket(BitConverter.GetBytes(value));
        }

        public void WriteInt(int value)
        {
            WritePacket(BitConverter.GetBytes(value));
        }

        public void WriteFloat(float value)
        {
            WritePacket(BitConverter.GetBytes(value));
        }

        // ReceiveData: the client asks for the size, reads the bytes, then confirms.
        public void WriteData(byte[] data)
        {
            ReadCode(); // SC_SIZE_REQUEST
            WriteInt(data.Length);
            WritePacket(data);
            ReadCode(); // SC_RECEIVED
        }

        public void WriteString(string text)
        {
            WriteData(Encoding.Default.GetBytes(text.Length == 0 ? " " : text));
        }

        public void WriteImage(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                WriteData(stream.ToArray());
            }
        }
    }
}
