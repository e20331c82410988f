using System.Collections.Generic;
using System.Linq;
using Coherence.Connection;
using Coherence.Runtime;
using UnityEngine;

namespace Coherence.UI
{
    public partial class WorldsConnectDialog
    {
        public GameObject withVariedConnection;
        private List<WorldData> availableWorlds = new List<WorldData>();

        protected override void Awake()
        {
            base.Awake();
            refreshWorldsButton.onClick.AddListener(RefreshWorlds);
            connectButton.onClick.AddListener(Connect);
        }

        /// <summary>
        /// Lists the worlds by their region after "Default", the option that connects to any region,
        /// as AutoSimulatorConnection reads the dropdown.
        /// </summary>
        public async void RefreshWorlds()
        {
            var response = await WorldsManager.Fetch(default, default, default, 10_000, default);
            availableWorlds = response.Value.World;
            worldsDropdown.ClearOptions();
            worldsDropdown.AddOptions(availableWorlds.Select(world => world.Region).Prepend("Default").ToList());
        }

        private async void Connect()
        {
            onAttemptConnection?.Invoke();
            try
            {
                var endpoint = worldsDropdown.value == 0
                    ? await EndpointData.AsAvailableRegion()
                    : EndpointData.AsRegion(worldsDropdown.options[worldsDropdown.value].text.ToLower());
                await loadedBridge.Connect(endpoint);
            }
            catch (ConnectionException exception)
            {
                // The bridge reports its own connection errors; a failed region lookup is reported here.
                if (exception.Exception.TryTo(out _)) PrintError(exception.Reason, exception);
            }
        }
    }
}
