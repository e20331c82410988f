/*
 * On Start this shows loading, fires onWait and starts a coroutine. The coroutine polls for the
 * simulator, waits for its room fetch, reserves the simulator, and writes the slot, credentials
 * and region into the connection's simulator generator. It then fires onFound and reloads the
 * scene loader.
 */
using System.Collections;
using System.Collections.Generic;
using Toolkit = Coherence.Toolkit;
using Coherence.Connection;
using Coherence.Simulator;
using Coherence.Runtime;
using UnityEngine;
using UnityEngine.Events;

namespace Coherence.UI
{
    using Log = Coherence.Log;

    public partial class WaitForSimulatorDialog : NetworkDialog
    {
        public UnityEvent onWait;
        public UnityEvent onFound;

        protected override void Start()
        {
            base.Start();
            ShowLoading(silent: false);
            onWait?.Invoke();
            StartCoroutine(FindSimulator());
        }

        private IEnumerator FindSimulator()
        {
            var simulatorHandle = Simulators.Find(loadedBridge.clientConnection.Simulator.CredentialsAsset.AssetPath);

            // Polls once per frame with no timeout until Simulators.Find succeeds.
            while (!simulatorHandle.IsSuccessful)
            {
                yield return null;
                simulatorHandle = Simulators.Find(loadedBridge.clientConnection.Simulator.CredentialsAsset.AssetPath);
            }

            // When either Simulator or Rooms is null, there is no room info to wait for.
            var pollRoomInfo = simulatorHandle.Result.Simulator?.Rooms?.Fetch(default, default, default);
            yield return new WaitUntil(() => pollRoomInfo == null || pollRoomInfo.IsCompleted);

            // The reservation uses the endpoint of the simulator that was found.
            var reservedSimulator = Simulators.ReserveSimulator(simulatorHandle.Result.Endpoint);

            var generator = loadedBridge.clientConnection.SimulatorGenerator;
            generator.SimulatorSlot = reservedSimulator.Slot;
            generator.CredentialsAsset = (CredentialsAsset)loadedBridge.clientConnection.Simulator.CredentialsAsset;
            generator.PreferredCloudRegion = reservedSimulator.Endpoint.AsRegion();
            
            onFound?.Invoke();
            // The generator is filled in before Reload is called.
            ui.loader.Reload();
        } 

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
