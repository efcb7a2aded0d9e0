using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Shared.IPC;

/// <summary>
/// One frame is a 4-byte little-endian byte count followed by that many bytes of UTF-8 text.
/// </summary>
internal static class FrameIO
{
    public static void WriteFrame(Stream stream, string json)
    {
        byte[] frame = new byte[4 + Encoding.UTF8.GetByteCount(json)];
        BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
        Encoding.UTF8.GetBytes(json, 0, json.Length, frame, 4);
        stream.Write(frame);
        stream.Flush();
    }

    /// <summary>
    /// Throws EndOfStreamException when the stream ends before a whole frame is read, so a closed
    /// or broken pipe reads as a failure.
    /// </summary>
    public static string ReadFrame(Stream stream)
    {
        byte[] head = new byte[4];
        stream.ReadExactly(head);
        byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
        stream.ReadExactly(body);
        return Encoding.UTF8.GetString(body);
    }
}
