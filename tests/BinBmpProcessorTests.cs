/*
 * Tests a run-length codec: Encode writes a run of equal bytes as the byte twice plus a count
 * byte, and Decode, given the raw length, restores the bytes.
 */
using Xunit;

namespace Kh3_decoder_kai2.Tests;

public class BinBmpProcessorTests
{
    [Fact]
    public void Encode_PacksEachRunOfEqualBytesIntoTriplesOfAtMost253()
    {
        // Three 0x41 become 0x41 0x41 with count 3, while the lone 0x42 stays as it is.
        Assert.Equal(new byte[] { 0x41, 0x41, 0x03, 0x42 }, BinBmpProcessor.Encode(new byte[] { 0x41, 0x41, 0x41, 0x42 }));

        byte[] raw = Enumerable.Repeat((byte)7, 300).ToArray();
        // 300 sevens split into a run of 253 and a run of 47, since one count byte holds at most
        // 253.
        Assert.Equal(new byte[] { 7, 7, 253, 7, 7, 47 }, BinBmpProcessor.Encode(raw));
    }

    [Fact]
    public void Decode_OfEncode_GivesTheRawBytesBack()
    {
        byte[] raw = { 1, 2, 2, 3, 3, 3, 4 };
        raw = raw.Concat(Enumerable.Repeat((byte)9, 300)).Concat(new byte[] { 5, 6, 6 }).ToArray();
        Assert.Equal(raw, BinBmpProcessor.Decode(BinBmpProcessor.Encode(raw), raw.Length));
    }

    [Fact]
    public void Decode_CopiesATrailingEqualPairWithNoCountByteAsItIs()
    {
        Assert.Equal(new byte[] { 1, 5, 5 }, BinBmpProcessor.Decode(new byte[] { 1, 5, 5 }, 3));
    }
}
