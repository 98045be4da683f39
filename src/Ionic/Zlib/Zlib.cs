/*
 * Public zlib options: the direction (compress or decompress), a compression strategy, and flush
 * types ordered from None to Finish.
 */
namespace Ionic.Zlib
{
    public enum CompressionMode
    {
        Compress = 0,
        Decompress = 1,
    }

    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }

    public enum FlushType
    {
        None = 0,
        Partial = 1,
        Sync = 2,
        Full = 3,
        Finish = 4,
    }
}
