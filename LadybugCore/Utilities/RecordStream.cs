/*
 * Frames each batch of Records as a 4-byte length followed by the protobuf bytes of the list, so a
 * reader knows where one batch ends on a stream that has no message boundaries of its own.
 */
using LadybugCore.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LadybugCore.Utilities
{
    /// <summary>
    /// The wire format of DataClient and DataServer: a 4-byte length, then a protobuf list of Records.
    /// </summary>
    internal static class RecordStream
    {
        public static void Write(Stream stream, IEnumerable<Record> records)
        {
            using (MemoryStream body = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(body, records.ToList());
                // The whole message is built in one buffer and sent with a single Write, so under
                // the callers' locks two batches never interleave.
                byte[] message = new byte[4 + body.Length];
                // The length is in BitConverter's byte order, the machine's own, so both ends must
                // share it.
                BitConverter.GetBytes((int)body.Length).CopyTo(message, 0);
                body.ToArray().CopyTo(message, 4);
                stream.Write(message, 0, message.Length);
            }
        }

        /// <summary>
        /// Reads one message; null when the stream has ended.
        /// </summary>
        public static IList<Record> Read(Stream stream)
        {
            byte[] header = ReadExactly(stream, 4);
            if (header == null)
            {
                return null;
            }
            // If the stream ends partway through the body, this also returns null, so a partial
            // message is never deserialized.
            byte[] body = ReadExactly(stream, BitConverter.ToInt32(header, 0));
            if (body == null)
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream(body))
            {
                return ProtoBuf.Serializer.Deserialize<List<Record>>(ms);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                // Stream.Read may return fewer bytes than asked, so the loop keeps reading; a
                // result of 0 means the stream has ended.
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }
}
