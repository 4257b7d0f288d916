/*
 * Mirrors one 16-byte container header entry: zero field, sizes, offset.
 */
namespace Kh3_decoder_kai2;

public struct TableInfo
{
    public int NullField;
    public int UncompressedSize;
    public int CompressedSize;
    public int Address;
}
