using Coherence.Toolkit;
using Coherence.Simulator;
using UnityEngine;
using UnityEngine.UI;

namespace Coherence.UI
{
    /// <summary>
    /// Central reference hub that dialogs find and use for the scene loader and sibling dialogs.
    /// </summary>
    public class UI : MonoBehaviour
    {
        public CoherenceSceneLoader loader;
        public RoomsConnectDialog roomsConnectDialog;
        public WorldsConnectDialog worldsConnectDialog;
        public AutoSimulatorConnection autoReconnectSimulator;
    }
}
