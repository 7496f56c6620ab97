/*
 * Writes native blocks byte by byte through pointers, then checks that CopyFrom copies them and
 * Destroy zeroes all 40 bytes.
 */
using std;
using Xunit;

public class NativeBlockTests
{
    [Fact]
    public unsafe void CopyFromCopiesAllFortyBytesAndDestroyClearsThem()
    {
        NativeBlock40A source, copy;
        byte* from = (byte*)&source, to = (byte*)&copy;
        // Values 1 to 40 make every byte nonzero, so the zero check after Destroy cannot pass by
        // chance.
        for (int i = 0; i < 40; i++) from[i] = (byte)(i + 1);
        NativeBlock40A.CopyFrom(&copy, &source);
        for (int i = 0; i < 40; i++) Assert.Equal(from[i], to[i]);
        NativeBlock40A.Destroy(&copy);
        for (int i = 0; i < 40; i++) Assert.Equal(0, to[i]);
    }

    [Fact]
    public unsafe void RecordCopyFromCarriesItsByteOver()
    {
        NativeRecordA source, target;
        *(byte*)&source = 7;
        *(byte*)&target = 0;
        // The target's byte starts at 0, so reading 7 afterwards shows the copy moved it.
        NativeRecordA.CopyFrom(&target, &source);
        Assert.Equal(7, *(byte*)&target);
    }
}
