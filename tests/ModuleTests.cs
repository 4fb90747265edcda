/*
 * Tests the low-level helpers: how COM error codes become exceptions, the string hash, the
 * allocator's count limits and its aligned large blocks. NewString builds a string in a fresh
 * four-byte block and is shared with the other test files.
 */
using System;
using Xunit;

public unsafe class ModuleTests
{
    internal static ATL.CStringW* NewString(string text)
    {
        return Module1.SetString((ATL.CStringW*)Module1.@new(4u), text);
    }

    [Fact]
    public void ThrowComErrorRaisesMemoryExceptionForOutOfMemoryAndOleExceptionOtherwise()
    {
        Assert.Throws<CMemoryException>(() => Module1.ThrowComError(unchecked((int)0x8007000E)));
        COleException exception = Assert.Throws<COleException>(() => Module1.ThrowComError(unchecked((int)0x80004005)));
        Assert.Equal(unchecked((int)0x80004005), exception.SCode);
    }

    [Fact]
    public void HashStringIsFnv1aOverTheUtf16Bytes()
    {
        ATL.CStringW* text = Module1.ConstructString((ATL.CStringW*)Module1.@new(4u));
        // An empty string feeds no bytes into FNV-1a, so the hash is the offset basis itself.
        Assert.Equal(2166136261u, Module1.HashString(null, text));
        Module1.AssignString(text, NewString("ab"));
        Assert.Equal(2174188438u, Module1.HashString(null, text));
    }

    [Fact]
    public void AllocateRefusesCountsPastItsLimit()
    {
        Assert.Throws<std.bad_array_new_length>(() => Module1.Allocate((std.em*)null, 89478486u));
        Assert.Throws<std.bad_array_new_length>(() => Module1.Allocate((std.eq*)null, 153391690u));
        Assert.Throws<std.bad_array_new_length>(() => Module1.Allocate((std.es*)null, 1073741824u));
        Assert.Throws<std.bad_array_new_length>(() => Module1.Allocate((std.el*)null, 268435456u));
        Assert.Throws<std.bad_array_new_length>(() => Module1.Allocate((std.eo*)null, 214748365u));
        // A zero count returns null instead of throwing or allocating.
        Assert.True(Module1.Allocate((std.ea*)null, 0u) == null);
    }

    [Fact]
    public void LargeBlocksAreAlignedAndKeepTheirRawPointerForRelease()
    {
        byte* small = (byte*)Module1.Allocate((std.el*)null, 255u);
        byte* large = (byte*)Module1.Allocate((std.el*)null, 256u);
        Assert.Equal(0L, (long)large % 32);
        // The raw block address is kept in the four bytes just before the aligned pointer and is
        // read here as an int.
        byte* raw = (byte*)*(int*)(large - 4);
        Assert.InRange((long)(large - raw), 4L, 35L);
        Module1.Deallocate(large, 4096u);
        // The allocator should hand back the same raw block for the next request of that padded
        // size, which shows that Deallocate released raw and not the aligned pointer.
        Assert.True(raw == Module1.@new(4096u + 35u));
        Module1.Deallocate(small, 4080u);
        Assert.True(small == Module1.@new(4080u));
    }
}
