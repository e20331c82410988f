/*
 * Reads back what OutBitStream packed, lowest bit first, taking a new octet from the octet stream
 * whenever eight bits are used up. Reads must follow the writes' order and bit widths.
 */
using System;
using Coherence.Brook;

namespace Coherence.Cram
{
    /// <summary>
    /// Reads values from octets from the low bits up, as OutBitStream packs them.
    /// </summary>
    public partial class InBitStream
    {
        private readonly InOctetStream octetStream;
        private readonly bool scaleRangeEncoding;
        private byte currentOctet;
        private int bitPosition;

        public InBitStream(InOctetStream octetStream, bool scaleRangeEncoding = false)
        {
            this.octetStream = octetStream;
            this.scaleRangeEncoding = scaleRangeEncoding;
        }

        public ulong ReadBits(int bitCount)
        {
            ulong value = 0;
            for (var i = 0; i < bitCount; ++i)
            {
                if (bitPosition == 0)
                {
                    currentOctet = octetStream.ReadOctet();
                }

                value |= (ulong)((currentOctet >> bitPosition) & 1) << i;
                // bitPosition wraps 0→7→0, so a 3-bit read after 6 bits takes 2 bits from this
                // octet and 1 from the next.
                bitPosition = (bitPosition + 1) & 7;
            }

            return value;
        }

        public int ReadInt(int bitCount) => (int)ReadBits(bitCount);

        private float HalfReadFloat(in FloatMeta meta) => BitConverter.UInt32BitsToSingle((uint)ReadBits(32));

        /// <summary>
        /// This inverts the scaled write: with min -10 and precision 0.01, a stored 1123 gives -10
        /// + 11.23 = 1.23.
        /// </summary>
        private float HalfReadFloatSimple(in FloatMeta meta) => meta.min + ReadBits(meta.ScaleRangeBitCount) * meta.precision;
    }
}
