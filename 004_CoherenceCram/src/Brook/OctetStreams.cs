using System.Collections.Generic;

namespace Coherence.Brook
{
    /// <summary>
    /// Collects the octets that a bit stream writes.
    /// </summary>
    public class OutOctetStream
    {
        private readonly List<byte> octets = new List<byte>();

        public void WriteOctet(byte octet) => octets.Add(octet);

        public byte[] Octets => octets.ToArray();
    }

    /// <summary>
    /// Hands written octets to a bit stream, one at a time and in order.
    /// </summary>
    public class InOctetStream
    {
        private readonly byte[] octets;
        private int position;

        public InOctetStream(byte[] octets)
        {
            this.octets = octets;
        }

        public byte ReadOctet() => octets[position++];
    }
}
