/*
 * Copies a stream from its current position to its end in 4096-byte chunks, either into another
 * stream or into a file that is created, overwritten or appended to.
 */
using System.IO;

internal static class StreamWriteTo
{
    private const long BufferSize = 4096L;

    public static void WriteTo(this Stream source, string targetFile, bool append = false)
    {
        using (var fileStream = new FileStream(targetFile, append ? FileMode.Append : FileMode.Create))
        {
            WriteTo(source, fileStream);
        }
    }

    public static void WriteTo(this Stream source, Stream target)
    {
        var buffer = new byte[BufferSize];
        int read;
        while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
        {
            target.Write(buffer, 0, read);
        }
    }
}
