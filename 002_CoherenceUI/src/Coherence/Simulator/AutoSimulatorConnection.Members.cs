/*
 * Links the reconnect component to the hub. The bridge is looked up again through the loader on
 * each access, and Start launches the loop.
 */
using System.Threading.Tasks;
using Coherence.Toolkit;

namespace Coherence.Simulator
{
    public partial class AutoSimulatorConnection
    {
        public Coherence.UI.UI UI;
        private Task connectTask;

        private CoherenceMonoBridge bridge => UI.loader.Loaded.monoBridge;
        private bool validConnection => bridge != null && bridge.clientConnection is { IsConnected: true };

        private void Start() => StartCoroutine(Loop());
    }
}
