using System.IO;

namespace GarroTra.Core.LocalServer
{
    /// <summary>Frame types of the mirror socket (phone to PC on 6002, PC to TV on the TV's mirror port).</summary>
    public enum MirrorFrameType : byte
    {
        /// <summary>UTF-8 JSON ScreenMirrorBeginRequest.</summary>
        Begin = 1,
        /// <summary>One JPEG.</summary>
        Video = 2,
        /// <summary>UTF-8 JSON AudioInfoEntity.</summary>
        AudioBegin = 3,
        /// <summary>PCM bytes.</summary>
        Audio = 4,
        End = 5,
        Heartbeat = 6,
        /// <summary>Receiver to sender: UTF-8 JSON {"mirror_size_percent":x}.</summary>
        Resize = 7
    }

    /// <summary>
    /// The mirror framing, the same both ways: 1 byte type, 4 bytes big-endian payload length,
    /// payload.
    /// </summary>
    public static class MirrorFrame
    {
        public const int MaxPayloadLength = 32 * 1024 * 1024;

        public static void Write(Stream stream, MirrorFrameType type, byte[] payload)
        {
            payload = payload ?? new byte[0];
            int length = payload.Length;
            var head = new byte[] { (byte)type, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length };
            lock (stream)
            {
                stream.Write(head, 0, head.Length);
                stream.Write(payload, 0, payload.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reads one frame; false when the peer closed cleanly before a new frame. An unknown type,
        /// a length out of range or a frame cut short throws InvalidDataException.
        /// </summary>
        public static bool TryRead(Stream stream, out MirrorFrameType type, out byte[] payload)
        {
            type = 0;
            payload = null;
            var head = new byte[5];
            int read = ReadFully(stream, head, 0, head.Length);
            if (read == 0)
            {
                return false;
            }
            if (read < head.Length)
            {
                throw new InvalidDataException("Frame head cut short");
            }
            if (head[0] < (byte)MirrorFrameType.Begin || head[0] > (byte)MirrorFrameType.Resize)
            {
                throw new InvalidDataException($"Unknown frame type {head[0]}");
            }
            long length = ((long)head[1] << 24) | ((long)head[2] << 16) | ((long)head[3] << 8) | head[4];
            if (length > MaxPayloadLength)
            {
                throw new InvalidDataException($"Frame length {length} out of range");
            }
            type = (MirrorFrameType)head[0];
            payload = new byte[length];
            if (ReadFully(stream, payload, 0, payload.Length) < payload.Length)
            {
                throw new InvalidDataException("Frame payload cut short");
            }
            return true;
        }

        private static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int n = stream.Read(buffer, offset + total, count - total);
                if (n == 0)
                {
                    break;
                }
                total += n;
            }
            return total;
        }
    }
}
