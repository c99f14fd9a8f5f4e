namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>
    /// One chunk of a file streamed to or from the timer: its zero-based index, the number of
    /// chunks the sender announced and the chunk's bytes.
    /// </summary>
    public class DataPacket
    {
        public DataPacket()
        {
        }

        public DataPacket(long index, long count, IEnumerable<byte> data)
        {
            Index = index;
            Count = count;
            Data = data as byte[] ?? data?.ToArray() ?? Array.Empty<byte>();
        }

        public long Index { get; set; }

        public long Count { get; set; }

        public byte[] Data { get; set; } = Array.Empty<byte>();

        public void Deconstruct(out long index, out long count, out IEnumerable<byte> data)
        {
            index = Index;
            count = Count;
            data = Data;
        }
    }
}
