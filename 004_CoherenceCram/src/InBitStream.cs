/*
 * Reads back what OutBitStream writes: a 53-bit fraction as a double, floats snapped to a
 * precision grid and clamped to a range, vectors as consecutive floats, and quaternions packed
 * without their largest component. Each reader must consume exactly the bits its matching writer
 * produced, in the same order, or every later read is misaligned.
 */
using System;
using System.Runtime.CompilerServices;
using Coherence.Log;
using Coherence.Brook;
using System.Diagnostics;
using System.Numerics;
using Quaternion = System.Numerics.Quaternion;

namespace Coherence.Cram
{
    public partial class InBitStream
    {
        public double ReadDouble()
        {
            // The 53 bits are scaled by 2^-53, the inverse of the writer's 2^53, so 0.25 written
            // as 2^51 comes back as exactly 0.25.
            double scaledValue = ReadBits(53);
            return scaledValue * 1.1102230246251565E-16;
        }

        public float ReadFloat(in FloatMeta meta)
        {
            // The decoder picked by scaleRangeEncoding has to match the encoder the writer picked
            // with the same flag.
            var unrounded = scaleRangeEncoding ? HalfReadFloatSimple(meta) : HalfReadFloat(meta);

            // The step between representable values is precision. Half of the connection's default
            // precision is added before flooring, so a value just below a step boundary lands on that
            // step instead of the one under it.
            var rounded = (int)MathF.Floor((unrounded + (meta.connectionDefaultPrecision * 0.5f)) / meta.precision) * meta.precision;

            return Math.Clamp(rounded, meta.min, meta.max);
        }

        /// <summary>
        /// C# evaluates constructor arguments left to right, so components are read in X, Y, Z, W
        /// order, matching the writer.
        /// </summary>
        public Vector2 ReadVector2(in FloatMeta meta) => new Vector2(ReadFloat(meta), ReadFloat(meta));
        public Vector3 ReadVector3(in FloatMeta meta) => new Vector3(ReadFloat(meta), ReadFloat(meta), ReadFloat(meta));
        public Vector4 ReadVector4(in FloatMeta meta) => new Vector4(ReadFloat(meta), ReadFloat(meta), ReadFloat(meta)
            , ReadFloat(meta));

        public Quaternion ReadQuaternion(int bitsPerComponent)
        {
            Span<float> quaternion = stackalloc float[4];
            Debug.Assert(bitsPerComponent is >= 0 and <= 9);

            Span<int> values = stackalloc int[4];
            // The offset centres each field; the scale undoes the writer's, which maps sqrt(0.5)
            // to offset - 1.
            var offset = 1 << (bitsPerComponent - 1);
            var inverseQuatScale = MathF.Sqrt(0.5F) / (offset - 1);
            var mask = (1 << bitsPerComponent) - 1;
            // The low 2 bits hold the index of the dropped largest component, followed by three
            // fields of bitsPerComponent bits each; with 9 bits that is 29 bits in all.
            var bitBuffer = ReadInt(2 + bitsPerComponent * 3);
            var indexOfLargest = bitBuffer & 3;
            bitBuffer >>= 2;
            values[0] = bitBuffer & mask;
            bitBuffer >>= bitsPerComponent;
            values[1] = bitBuffer & mask;
            bitBuffer >>= bitsPerComponent;
            values[2] = bitBuffer & mask;
            values[0] -= offset;
            values[1] -= offset;
            values[2] -= offset;
            var sum = (values[0] * values[0] + values[1] * values[1] + values[2] * values[2]) * inverseQuatScale * inverseQuatScale;
            // The largest component is rebuilt from unit length, and the writer made it
            // non-negative, so the positive root is the right one.
            var valueOfLargest = MathF.Sqrt(1.0F - sum);

            quaternion[indexOfLargest] = valueOfLargest;
            var valueIndex = 0;

            for (var currentComponent = 0; currentComponent < 4; ++currentComponent)
            {
                if (currentComponent == indexOfLargest)
                    continue;

                quaternion[currentComponent] = inverseQuatScale * values[valueIndex];
                ++valueIndex;
            }

            return new Quaternion(quaternion[0], quaternion[1], quaternion[2], quaternion[3]);
        }
    }
}
