// Stand-in for the WinRT streams (Windows.Storage.Streams) that carry a model from an embedded resource
// to LearningModel.LoadFromStream: in-memory streams over System.IO.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
        Stream AsStream();
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        private readonly MemoryStream stream = new MemoryStream();

        public Stream AsStream() => stream;

        public void Dispose()
        {
            stream.Dispose();
        }
    }

    internal sealed class StreamWrapper : IRandomAccessStream
    {
        private readonly Stream stream;

        public StreamWrapper(Stream stream)
        {
            this.stream = stream;
        }

        public Stream AsStream() => stream;

        /// <summary>
        /// Disposing the wrapper leaves the wrapped stream open in this stub, unlike the adapter
        /// from AsRandomAccessStream, whose disposal also disposes the underlying stream.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class RandomAccessStream
    {
        public static Task<ulong> CopyAsync(IRandomAccessStream source, IRandomAccessStream destination)
        {
            Stream to = destination.AsStream();
            long start = to.Position;
            // The copy runs synchronously and an already completed task comes back, whereas
            // WinRT's CopyAsync is an asynchronous operation.
            source.AsStream().CopyTo(to);
            return Task.FromResult((ulong)(to.Position - start));
        }
    }

    public sealed class RandomAccessStreamReference
    {
        private readonly IRandomAccessStream stream;

        private RandomAccessStreamReference(IRandomAccessStream stream)
        {
            this.stream = stream;
        }

        public static RandomAccessStreamReference CreateFromStream(IRandomAccessStream stream)
        {
            return new RandomAccessStreamReference(stream);
        }

        /// <summary>
        /// The whole content of the referenced stream.
        /// </summary>
        internal MemoryStream Stream
        {
            get
            {
                MemoryStream copy = new MemoryStream();
                Stream from = stream.AsStream();
                from.Position = 0;
                from.CopyTo(copy);
                return copy;
            }
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static global::Windows.Storage.Streams.IRandomAccessStream AsRandomAccessStream(this Stream stream)
        {
            return new global::Windows.Storage.Streams.StreamWrapper(stream);
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<T> AsTask<T>(this Task<T> operation)
        {
            return operation;
        }
    }
}
