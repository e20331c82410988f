/*
 * Tests two helpers shared with other code. CopyOrCloneFrom copies into the destination and
 * returns it when the lengths match, returns a new equal array otherwise, and gives null for null.
 * Clamp lets the maximum win when the minimum lies above it.
 */
using Coherence.Utils;

/// <summary>The rules that 001 and 003 share; this file is compiled into the tests of both.</summary>
public class SharedRulesTests
{
    [Fact]
    public void CopyOrCloneFrom_CopiesInPlaceOnlyWhenLengthsMatch()
    {
        var dst = new[] { 0, 0 };
        Assert.Same(dst, dst.CopyOrCloneFrom(new[] { 1, 2 }));
        Assert.Equal(new[] { 1, 2 }, dst);

        var src = new[] { 3 };
        var clone = dst.CopyOrCloneFrom(src);
        Assert.NotSame(src, clone);
        Assert.Equal(src, clone);
        Assert.Null(dst.CopyOrCloneFrom(null));
    }

    [Fact]
    public void Clamp_MaxWinsWhenMinIsAboveMax()
    {
        Assert.Equal(2, Bounds.Clamp(-1, 2, 5));
        Assert.Equal(5, Bounds.Clamp(9, 2, 5));
        // With min 10 above max 3 the result is 3, not 10; the uint overload behaves the same way.
        Assert.Equal(3, Bounds.Clamp(5, 10, 3));
        Assert.Equal(5u, Bounds.Clamp(9u, 2u, 5u));
        Assert.Equal(3u, Bounds.Clamp(5u, 10u, 3u));
    }
}
