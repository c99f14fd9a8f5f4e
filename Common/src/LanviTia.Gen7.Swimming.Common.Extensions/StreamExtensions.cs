using System.Runtime.CompilerServices;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream to its end as numbered packets of up to <paramref name="packetSize"/>
        /// bytes, each giving the total packet count, for a streamed upload. The stream is handed
        /// over: it is disposed when the enumeration ends.
        /// </summary>
        public static async IAsyncEnumerable<DataPacket> ToAsyncEnumerable(this Stream stream, int packetSize = 1024,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await using (stream)
            {
                var count = stream.CanSeek ? (stream.Length - stream.Position + packetSize - 1) / packetSize : 0;
                var buffer = new byte[packetSize];
                long index = 0;
                int read;
                while ((read = await ReadFullyAsync(stream, buffer, cancellationToken)) > 0)
                {
                    yield return new DataPacket(index++, Math.Max(count, index), buffer.AsSpan(0, read).ToArray());
                }
            }
        }

        private static async Task<int> ReadFullyAsync(Stream stream, byte[] buffer, CancellationToken cancellationToken)
        {
            var total = 0;
            int read;
            while (total < buffer.Length &&
                   (read = await stream.ReadAsync(buffer.AsMemory(total), cancellationToken)) > 0)
            {
                total += read;
            }

            return total;
        }
    }
}
