/*
 * Tests Coherence.Utils extension helpers. They cover joining a sequence into text, logging an
 * out-of-range value through Log.Error, and deciding whether two values differ by at least an
 * epsilon.
 */
using System;
using System.IO;
using System.Numerics;
using Coherence.Utils;

public class UtilsTests
{
    [Fact]
    public void ToString_JoinsItems_EmptyIsBrackets_NullPrintsNull()
    {
        Assert.Equal("1, 2", new[] { 1, 2 }.ToString(", "));
        Assert.Equal("[]", new int[0].ToString(", "));
        Assert.Equal("null", ((int[])null).ToString(", "));
    }

    [Fact]
    public void Check_LogsOneErrorNamingTheVariable_BoundsInclusive()
    {
        var output = new StringWriter();
        var console = Console.Error;
        // Log.Error writes to Console.Error, so redirecting it captures every message the checks
        // log. The finally block restores the real writer even if a check throws.
        Console.SetError(output);
        try
        {
            Bounds.Check(1f, 0f, 1f, "floatAtMax");
            Bounds.Check(1, 0, 1, "intAtMax");
            Bounds.Check(0u, 0u, 1u, "uintAtMin");
            Bounds.Check(2, 0, 1, "overMax");
        }
        finally
        {
            Console.SetError(console);
        }

        // Three values sit exactly at a bound, so a single logged line proves those bounds are
        // inclusive and only overMax was reported.
        var line = Assert.Single(output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal("[Error] Variable overMax has value 2 which is outside the min-max range 0 - 1.", line.TrimEnd());
    }

    [Fact]
    public void DiffersFrom_AtOrOverEpsilon_VectorsByDistance_QuaternionsByDot()
    {
        Assert.False("a".DiffersFrom("a"));
        Assert.True(((string)null).DiffersFrom(""));
        Assert.False(((byte[])null).DiffersFrom(null));
        Assert.True(new byte[] { 1 }.DiffersFrom(new byte[] { 2 }));
        // A difference equal to epsilon counts as differing (1.5 - 1.0 = 0.5), while 0.25 below
        // 0.5 does not.
        Assert.True(1.0.DiffersFrom(1.5, 0.5));
        Assert.False(1f.DiffersFrom(1.25f, 0.5f));
        // Vectors compare by distance: sqrt(0.81 + 0.81) ≈ 1.27 and sqrt(4 × 0.25) = 1 reach
        // epsilon 1, but sqrt(0.75) ≈ 0.87 does not.
        Assert.True(Vector2.Zero.DiffersFrom(new Vector2(0.9f, 0.9f), 1f));
        Assert.False(Vector3.Zero.DiffersFrom(new Vector3(0.5f, 0.5f, 0.5f), 1f));
        Assert.True(Vector4.Zero.DiffersFrom(new Vector4(0.5f, 0.5f, 0.5f, 0.5f), 1f));
        Assert.False(Quaternion.Identity.DiffersFrom(Quaternion.Identity, 0.1f));
        Assert.True(Quaternion.Identity.DiffersFrom(-Quaternion.Identity, 0.1f));
        Assert.True(Quaternion.Identity.DiffersFrom(new Quaternion(0.3f, 0, 0, 0.95f), 0.05f));
        Assert.True(Quaternion.Identity.DiffersFrom(new Quaternion(0.2f, 0, 0, 0.98f), 0.1f));
    }
}
