/*
 * Tests three helpers. ToString joins the items with a separator and prints "null" for a null
 * array. Bounds.Check writes one warning for each value outside its range; a float at its maximum
 * counts as outside, but an int or uint at its maximum does not. DiffersFrom compares strings,
 * byte arrays, numbers, vectors and quaternions against an epsilon.
 */
using System;
using System.IO;
using System.Numerics;
using Coherence.Utils;

public class UtilsTests
{
    [Fact]
    public void ToString_JoinsItems_AndNullPrintsNull()
    {
        Assert.Equal("1, 2", new[] { 1, 2 }.ToString(", "));
        Assert.Equal("", new int[0].ToString(", "));
        Assert.Equal("null", ((int[])null).ToString(", "));
    }

    [Fact]
    public void Check_WarnsOnceNamingTheVariable_FloatMaxExclusive()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // The warnings go to the console, so output is redirected in order to count them; the
        // finally block restores it even if a check throws.
        Console.SetOut(output);
        try
        {
            Bounds.Check(0.5f, 0f, 1f, "inside");
            Bounds.Check(1, 0, 1, "intAtMax");
            Bounds.Check(1u, 0u, 1u, "uintAtMax");
            Bounds.Check(1f, 0f, 1f, "floatAtMax");
        }
        finally
        {
            Console.SetOut(console);
        }

        // Exactly one line is expected: only the float at its maximum warns, and it names the
        // variable.
        var line = Assert.Single(output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        Assert.Contains("[Warning] Bounds:", line);
        Assert.Contains("'floatAtMax'", line);
    }

    [Fact]
    public void DiffersFrom_ComparesPerComponentStrictlyOverEpsilon()
    {
        Assert.False("a".DiffersFrom("a"));
        Assert.True(((string)null).DiffersFrom(""));
        Assert.False(((byte[])null).DiffersFrom(null));
        Assert.True(new byte[] { 1 }.DiffersFrom(new byte[] { 2 }));
        Assert.True(new byte[] { 1 }.DiffersFrom(new byte[] { 1, 2 }));
        // A difference of exactly the epsilon 0.5 does not count; 0.75 over 0.5 does, so the
        // comparison is strict.
        Assert.False(1.0.DiffersFrom(1.5, 0.5));
        Assert.True(1f.DiffersFrom(1.75f, 0.5f));
        Assert.False(Vector2.Zero.DiffersFrom(new Vector2(0.9f, 0.9f), 1f));
        Assert.True(Vector3.Zero.DiffersFrom(new Vector3(0, 0, 2), 1f));
        Assert.True(Vector4.Zero.DiffersFrom(new Vector4(0, 0, 0, 2), 1f));
        // The negated identity is the same rotation, yet it differs here, because the comparison
        // goes component by component.
        Assert.True(Quaternion.Identity.DiffersFrom(-Quaternion.Identity, 0.1f));
    }
}
