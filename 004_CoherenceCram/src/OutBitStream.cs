/*
 * Writes doubles, range-limited floats, vectors and quaternions into the bit stream in the layouts
 * InBitStream reads back. Floats are rounded to the nearest precision step and clamped to [min,
 * max] before one of two encoders, picked by scaleRangeEncoding, emits them; quaternions are
 * packed by dropping their largest component.
 */
using Quaternion = System.Numerics.Quaternion;
using System;
using Coherence.Log;
using System.Runtime.CompilerServices;
using Coherence.Brook;
using System.Diagnostics;
using System.Numerics;

namespace Coherence.Cram
{
    public partial class OutBitStream
    {
        public void WriteDouble(double value)
        {
            // lossless scale from double to int53
            double scaledValue = value * 9007199254740992.0;
            WriteInt((ulong)scaledValue, 53);
        }

        public void WriteFloat(float value, in FloatMeta meta)
        {
            // Rounds to the nearest multiple of precision, e.g. 1.237 with precision 0.01 becomes
            // 124 * 0.01 = 1.24, then clamps.
            var rounded = (int)MathF.Round(value / meta.precision) * meta.precision;
            var clamped = Math.Clamp(rounded, meta.min, meta.max);

            if (scaleRangeEncoding)
                HalfWriteFloatSimple(clamped, meta);
            else
                HalfWriteFloat(clamped, meta);
        }

        public void WriteVector2(in Vector2 v, in FloatMeta meta)
        {
            WriteFloat(v.X, meta);
            WriteFloat(v.Y, meta);
        }

        public void WriteVector3(in Vector3 v, in FloatMeta meta)
        {
            WriteFloat(v.X, meta);
            WriteFloat(v.Y, meta);
            WriteFloat(v.Z, meta);
        }

        public void WriteVector4(in Vector4 v, in FloatMeta meta)
        {
            WriteFloat(v.X, meta);
            WriteFloat(v.Y, meta);
            WriteFloat(v.Z, meta);
            WriteFloat(v.W, meta);
        }

        public void WriteQuaternion(in Quaternion q, int bitsPerComponent)
        {
            Debug.Assert(bitsPerComponent is >= 0 and <= 9);

            var abs = new float[] { MathF.Abs(q.X), MathF.Abs(q.Y), MathF.Abs(q.Z), MathF.Abs(q.W) };
            var indexOfLargest = 0;
            var valueOfLargest = 0f;

            for (var i = 0; i < 4; ++i)
            {
                // Using <= keeps the earliest index on ties, so equal magnitudes always resolve to
                // the lowest index.
                if (abs[i] <= valueOfLargest) continue;
                indexOfLargest = i;
                valueOfLargest = abs[i];
            }

            var components = new float[] { q.X, q.Y, q.Z, q.W };
            // q and -q describe the same rotation, so flipping the sign makes the dropped
            // component non-negative and lets the reader use the positive square root.
            var signed = components[indexOfLargest] < 0 ? -q : q;
            var signedComponents = new float[] { signed.X, signed.Y, signed.Z, signed.W };

            // The non-largest components have magnitude at most sqrt(0.5), so this scale maps
            // them to at most ±(offset - 1) before the offset, which fits bitsPerComponent bits.
            var offset = 1 << (bitsPerComponent - 1);
            var quatScale = (offset - 1) / MathF.Sqrt(0.5f);
            var bitBuffer = (ulong)indexOfLargest & 3;
            var shift = 2;
            for (var idx = 0; idx < 4; ++idx)
            {
                if (idx == indexOfLargest) continue;
                // Floor(x + 0.5) rounds to nearest before the offset shifts the field to
                // non-negative; with 9 bits, 0.5 becomes 180 + 256 = 436, which reads back as
                // about 0.4991.
                bitBuffer |= (ulong)((long)Math.Floor((signedComponents[idx] * quatScale) + 0.5f) + offset) << shift;
                shift += bitsPerComponent;
            }

            WriteBits(bitBuffer, 2 + bitsPerComponent * 3);
        }
    }
}
