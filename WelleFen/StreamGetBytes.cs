/*
 * Reads a whole stream into a new array, rewinding it first when it can seek. The copy trims the
 * MemoryStream's larger internal buffer down to its Length.
 */
using System;
using System.IO;

internal static class StreamGetBytes
{
    private const long BufferSize = 4096L;

    public static byte[] GetBytes(this Stream stream)
    {
        Guard.NotNull(() => stream, stream);

        if (stream.CanSeek)
            stream.Seek(0L, SeekOrigin.Begin);

        var memoryStream = new MemoryStream();
        StreamWriteTo.WriteTo(stream, memoryStream);

        var bytes = new byte[memoryStream.Length];
        Array.Copy(memoryStream.GetBuffer(), bytes, memoryStream.Length);
        return bytes;
    }
}
