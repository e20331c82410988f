/*
 * Holds four StatsObject graphs for incoming and outgoing latency and octets, along with a client
 * reference and a flag. It has no behaviour of its own.
 */
using Coherence.Runtime;
using Coherence.Simulator;
using Coherence.Toolkit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Coherence.UI
{
    public class StatsCollection : MonoBehaviour
    {
        public StatsObject latencyStats;
        public StatsObject octetStats;
        public StatsObject outLatencyStats;
        public StatsObject outOctetStats;

        public bool useMonoBridge;

        public IClient client;
    }
}
