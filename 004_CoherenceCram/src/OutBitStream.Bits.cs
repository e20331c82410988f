/*
 * Packs values bit by bit, lowest bit first, into a pending octet and hands it to the octet stream
 * once eight bits fill it. Flush must follow the last write so a partly filled octet is not lost.
 */
using System;
using Coherence.Brook;

namespace Coherence.Cram
{
    /// <summary>
    /// Packs values into octets from the low bits up.
    /// </summary>
    public partial class OutBitStream
    {
        private readonly OutOctetStream octetStream;
        private readonly bool scaleRangeEncoding;
        private byte pendingOctet;
        private int pendingBitCount;

        public OutBitStream(OutOctetStream octetStream, bool scaleRangeEncoding = false)
        {
            this.octetStream = octetStream;
            this.scaleRangeEncoding = scaleRangeEncoding;
        }

        public void WriteBits(ulong value, int bitCount)
        {
            for (var i = 0; i < bitCount; ++i)
            {
                // Bit i of the value goes to position pendingBitCount. Writing 5 in 3 bits and
                // then 1 in 1 bit gives the octet 0b1101 = 13.
                pendingOctet |= (byte)(((value >> i) & 1) << pendingBitCount);
                if (++pendingBitCount == 8)
                {
                    // Flush also resets the pending octet and count, so the next bit starts a
                    // fresh octet at position 0.
                    Flush();
                }
            }
        }

        public void WriteInt(ulong value, int bitCount) => WriteBits(value, bitCount);

        /// <summary>Writes the bits of a partly filled octet, so the octet stream holds them all.</summary>
        public void Flush()
        {
            if (pendingBitCount > 0)
            {
                octetStream.WriteOctet(pendingOctet);
                pendingOctet = 0;
                pendingBitCount = 0;
            }
        }

        private void HalfWriteFloat(float value, in FloatMeta meta) => WriteBits(BitConverter.SingleToUInt32Bits(value), 32);

        /// <summary>
        /// Sends the number of precision steps above min. For 1.234 with min -10 and precision
        /// 0.01, that is round(1123.4) = 1123, which fits in the 11 bits a 2000-step range needs.
        /// </summary>
        private void HalfWriteFloatSimple(float value, in FloatMeta meta) =>
            WriteBits((ulong)MathF.Round((value - meta.min) / meta.precision), meta.ScaleRangeBitCount);
    }
}
