/*
 * Round-trips values through OutBitStream and InBitStream over in-memory octet streams. It checks
 * that doubles, floats in both float encodings, vectors and quaternions come back as expected.
 */
using System;
using System.Numerics;
using Coherence.Brook;
using Coherence.Cram;

public class BitStreamTests
{
    private static readonly FloatMeta Meta = new FloatMeta { min = -10f, max = 10f, precision = 0.01f, connectionDefaultPrecision = 0.01f };

    private static InBitStream RoundTrip(Action<OutBitStream> write, bool scaleRangeEncoding, out int octetCount)
    {
        var octets = new OutOctetStream();
        var stream = new OutBitStream(octets, scaleRangeEncoding);
        write(stream);
        // Without this Flush, bits still pending in a partly filled last octet would never reach
        // the octet stream before Octets is copied.
        stream.Flush();
        octetCount = octets.Octets.Length;
        return new InBitStream(new InOctetStream(octets.Octets), scaleRangeEncoding);
    }

    private static InBitStream RoundTrip(Action<OutBitStream> write) => RoundTrip(write, false, out _);

    [Fact]
    public void Double_ComesBackWithin53Bits()
    {
        var stream = RoundTrip(s => { s.WriteDouble(0.5); s.WriteDouble(0.123456789); });
        Assert.Equal(0.5, stream.ReadDouble());
        // 0.5 must come back exactly; 0.123456789 only has to come within 2^-53, about 1.1e-16.
        Assert.Equal(0.123456789, stream.ReadDouble(), Math.Pow(2, -53));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Float_RoundsToPrecisionAndClamps_InEitherEncoding(bool scaleRangeEncoding)
    {
        // Three floats take 3 × 32 = 96 bits = 12 octets plainly, or 3 × 11 = 33 bits, rounded up
        // to 5 octets, in the scale-range encoding.
        var stream = RoundTrip(s => { s.WriteFloat(1.234f, Meta); s.WriteFloat(-1.236f, Meta); s.WriteFloat(25f, Meta); },
            scaleRangeEncoding, out var octetCount);
        Assert.Equal(1.23f, stream.ReadFloat(Meta), 5);
        // In steps, -1.236 is (-1.236 + 10) / 0.01 = 876.4, which rounds to 876, i.e. -10 + 8.76 =
        // -1.24.
        Assert.Equal(-1.24f, stream.ReadFloat(Meta), 5);
        Assert.Equal(10f, stream.ReadFloat(Meta), 5);
        // The scale-range encoding sends 11 bits for the 2001 steps in [-10, 10] instead of 32.
        Assert.Equal(scaleRangeEncoding ? 5 : 12, octetCount);
    }

    [Fact]
    public void Vectors_ComeBackComponentByComponent()
    {
        var stream = RoundTrip(s =>
        {
            s.WriteVector2(new Vector2(1, 2), Meta);
            s.WriteVector3(new Vector3(3, 4, 5), Meta);
            s.WriteVector4(new Vector4(6, 7, 8, 9), Meta);
        });
        Assert.Equal(new Vector2(1, 2), stream.ReadVector2(Meta));
        Assert.Equal(new Vector3(3, 4, 5), stream.ReadVector3(Meta));
        Assert.Equal(new Vector4(6, 7, 8, 9), stream.ReadVector4(Meta));
    }

    [Theory]
    [InlineData(6)]
    [InlineData(9)]
    public void Quaternion_ComesBackAsTheSameRotation(int bitsPerComponent)
    {
        var quaternions = new[]
        {
            Quaternion.Normalize(new Quaternion(0.1f, -0.4f, 0.3f, 0.8f)),
            Quaternion.Normalize(new Quaternion(0.2f, 0.1f, -0.9f, 0.3f)),
            new Quaternion(0.7071f, 0, 0, 0.7071f),
        };
        var stream = RoundTrip(s =>
        {
            foreach (var q in quaternions) s.WriteQuaternion(q, bitsPerComponent);
            // This trailing 3-bit int shows each quaternion read consumed exactly the bits
            // written; any misalignment would not give back 5.
            s.WriteInt(5, 3);
        });

        // With 6 bits the step is sqrt(0.5) / (2^5 - 1) = 0.7071 / 31 ≈ 0.0228, so the dot product
        // must exceed about 0.954.
        var step = MathF.Sqrt(0.5f) / ((1 << (bitsPerComponent - 1)) - 1);
        foreach (var q in quaternions)
        {
            var read = stream.ReadQuaternion(bitsPerComponent);
            // The absolute value of the dot product accepts both q and -q, since the two describe
            // the same rotation.
            Assert.True(MathF.Abs(Quaternion.Dot(q, read)) > 1 - 2 * step, $"{q} read back as {read}");
        }

        Assert.Equal(5, stream.ReadInt(3));
    }
}
