/*
 * Holds references to the scene loader, the rooms and worlds dialogs, the reconnect component, a
 * logger, and a cancellation source shared by the dialogs and the reconnect loop.
 */
using System.Threading;
using Coherence.Toolkit;
using Coherence.Simulator;
using UnityEngine;
using UnityEngine.UI;

namespace Coherence.UI
{
    public class UI : MonoBehaviour
    {
        public CoherenceSceneLoader loader;
        public RoomsConnectDialog roomsConnectDialog;
        public WorldsConnectDialog worldsConnectDialog;
        public AutoSimulatorConnection autoReconnectSimulator;

        public readonly Coherence.Log.Logger Log = Coherence.Log.Debug.CreateLogger<UI>();
        /// <summary>
        /// Shared across dialogs. Cancelling it cancels every token taken from it so far.
        /// </summary>
        public CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>Cancels what the dialogs and the reconnect loop started with tokenSource, and renews it.</summary>
        public void CancelCancellableActions()
        {
            // Cancel comes before Dispose. Tokens captured earlier stay cancelled, and only
            // callers that read tokenSource.Token again get the new token.
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = new CancellationTokenSource();
        }
    }
}
