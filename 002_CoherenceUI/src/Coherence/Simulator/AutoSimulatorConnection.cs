/*
 * A coroutine loop that checks the bridge's client connection at fixed intervals and starts a new
 * connection attempt whenever it finds the connection down. Bridgeless connections reconnect
 * straight through the client connection. Simulators configured with an EndpointData reconnect to
 * that endpoint until attemptsBeforeRefetch failed checks have piled up; the next attempt then
 * rebuilds Endpoint from the endpoint saved before the first refetch. Any other simulator fetches
 * the cloud regions and connects to the region picked in the worlds dialog, or to an available
 * region. The loop keeps connectionAttempts, shouldFetchEndpoint, Endpoint and connectTask across
 * passes, and every attempt is cancelled through UI.tokenSource.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Coherence.Connection;
using Coherence.Runtime;
using Coherence.Simulator;
using Coherence.Toolkit;
using UnityEngine;

namespace Coherence.Simulator
{
    public partial class AutoSimulatorConnection : MonoBehaviour
    {
        /// <summary>
        /// Seconds to wait between connection checks. One more second is added while
        /// validConnection is true.
        /// </summary>
        public float reconnectTime = 5f;

        [Tooltip("Number of connection attempts before trying to resolve the endpoint again. (only applicable for worlds)")]
        public int attemptsBeforeRefetch = 3;

        /// <summary>
        /// Counts checks that found the connection down. It is reset only when a refetch is
        /// triggered, not when a connection succeeds.
        /// </summary>
        private int connectionAttempts;
        private bool shouldFetchEndpoint;

        public EndpointData Endpoint { get; private set; }
        /// <summary>
        /// Assigned only while it is null, so every later refetch starts again from the endpoint
        /// captured the first time.
        /// </summary>
        private EndpointData endpointBeforeFetch;

        /// <summary>
        /// Never finishes on its own; it runs for as long as the coroutine is kept alive.
        /// </summary>
        System.Collections.IEnumerator Loop()
        {
            UI.Log.Info("Starting automatic connection loop");

            while (true)
            {
                if (connectionAttempts >= attemptsBeforeRefetch)
                {
                    // Reach out to Coherence Cloud to refetch endpoint
                    shouldFetchEndpoint = true;
                    connectionAttempts = 0;
                }

                yield return new WaitForSeconds(validConnection ? reconnectTime + 1f : reconnectTime);
                // While the bridge or its client connection is null, nothing is counted and the
                // loop just waits again.
                if (bridge != null && bridge.clientConnection != null)
                {
                    if (bridge.clientConnection.IsConnected)
                    {
                        // A live connection only skips to the next wait. The attempt counter keeps
                        // its value.
                        continue;
                    }

                    // Counted before the attempt is made, so the threshold check on the next pass
                    // includes this attempt.
                    connectionAttempts++;

                    if (bridge.isBridgeless)
                    {
                        // Cancels whatever was started with the old token and renews it, so the
                        // connect call gets a fresh, uncancelled token.
                        UI.CancelCancellableActions();
                        connectTask = bridge.clientConnection.Connect(
                            UI.tokenSource.Token);
                        // Gives the attempt three more seconds before the next reconnect wait and
                        // check begin.
                        yield return new WaitForSeconds(3f);
                    }
                    else
                    {
                        if (bridge.clientConnection.Simulator is EndpointData endpoint)
                        {
                            if (!shouldFetchEndpoint)
                            {
                                // Stores the simulator's endpoint so a later refetch has an
                                // endpoint to start from.
                                Endpoint = endpoint;
                                connectTask = bridge.Connect(Endpoint);
                                yield return new WaitForSeconds(3f);
                                continue;
                            }

                            if (endpointBeforeFetch == null)
                            {
                                // If Endpoint is still null at this point, nothing is captured and
                                // the reconnect below reuses the null Endpoint.
                                endpointBeforeFetch = Endpoint;
                            }

                            if (endpointBeforeFetch != null)
                            {
                                // Uses coordinatorURL when the saved endpoint has a custom
                                // coordinator, otherwise its CloudRegion.
                                Endpoint = endpointBeforeFetch.HasCustomCoordinator ? endpointBeforeFetch.coordinatorURL : endpointBeforeFetch.CloudRegion;
                            }

                            // Cleared so the following attempts go back to the plain reconnect
                            // path until the threshold is reached again.
                            shouldFetchEndpoint = false;
                            connectTask = bridge.Connect(Endpoint);
                        }
                        else
                        {
                            // Runs as a task that is stored but not awaited, so the loop moves on
                            // to its next wait while regions are fetched and the connect runs.
                            async Task WorldConnectTask(CancellationToken ct)
                            {
                                var regions = await bridge.regions.FetchAll(bridge.clientConnection.Simulator.CredentialsAsset.CloudApp, 1_000L, 1_000L, UI.tokenSource.Token);
                                
                                if (regions == null)
                                {
                                    // If no regions come back, the function returns and Endpoint
                                    // keeps its old value.
                                    return;
                                }

                                // Cleared so a failure further down leaves no stale endpoint
                                // behind.
                                Endpoint = default;

                                try
                                {
                                    // use case: always connect to a region, no matter where you start execution
                                    if (UI.worldsConnectDialog != null &&
                                        UI.worldsConnectDialog.worldsDropdown.value != 0)
                                    {
                                        var region =
                                            UI.worldsConnectDialog.worldsDropdown.options[
                                                UI.worldsConnectDialog.worldsDropdown.value].text.ToLower();

                                        Endpoint = EndpointData.AsRegion(region);

                                        await bridge.Connect(Endpoint);

                                        return;
                                    }

                                    Endpoint = await EndpointData.AsAvailableRegion();
                                    await bridge.Connect(Endpoint);
                                }
                                catch (ConnectionException connectionException)
                                {
                                    // A ConnectionException without an inner request exception is
                                    // dropped silently.
                                    connectionException.Exception.GetValueOrDefault(out var requestException);

                                    if (requestException == null)
                                    {
                                        return;
                                    }

                                    switch (requestException.Result.Call)
                                    {
                                        case Exceptions.Call.GET_A_REGION:
                                            // A failure in the GET_A_REGION call makes the scene
                                            // loader reload. Any other call is ignored.
                                            UI.loader.Reload();
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            connectTask = WorldConnectTask(UI.tokenSource.Token);
                        }
                    }
                }
            }
        }
    }
}
