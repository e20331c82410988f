using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Coherence.Connection;
using Coherence.Runtime;
using Coherence.Simulator;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Coherence.UI
{
    public partial class WorldsConnectDialog : NetworkDialog
    {
        public static string PlayerName => PlayerPrefs.GetString("playerName", $"Player {Guid.NewGuid().ToString().Substring(0, 4)}");

        [Header("References")]
        public Dropdown worldsDropdown;
        public Button connectButton;
        public GameObject[] webOnly;
        public Button refreshWorldsButton;

        [Header("Events")]
        public UnityEvent onAttemptConnection;
        public InvalidConnectEvent onInvalidConnect;

        protected override void Start()
        {
            base.Start();

            nameInput.text = PlayerName;
            nameInput.onValueChanged.AddListener((value) => 
            {
                if (string.IsNullOrEmpty(value)) return;
                if (PlayerName.Equals(value)) return;

                PlayerPrefs.SetString("playerName", value);
                PlayerPrefs.Save();
            });

            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                // only valid for WebGL
                foreach (var obj in webOnly)
                {
                    obj.SetActive(false);
                }

                return;
            }

            List<string> regionList = new List<string>();

            #if UNITY_WEBGL
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                var regions = Application.GetAllQueryParametersFromURL("region");
                foreach(var region in regions)
                {
                    if (region == null)
                    {
                        regionList.Add("Default");
                    }
                    else if (string.Compare(region, "Default", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        regionList.Add("Default");
                    }
                    else
                    {
                        regionList.Add(region);
                    }
                }
            }    
            else
            #endif

            {
                regionList.Add("Default");
            }


            worldsDropdown.ClearOptions();
            withVariedConnection.SetActive(false);

            worldsDropdown.AddOptions(regionList);

            worldsDropdown.value = Mathf.FloorToInt(regionList.Count * Random.value);

            async Task<List<WorldData>> FetchWorlds(string region, CancellationToken token)
            {
                long timeout = 10_000;
                var response = await WorldsManager.Fetch(default, region, default, timeout, default);
                var regionWorlds = response.Value.World;
                foreach(var world in regionWorlds)
                {
                    world.Region = region;
                }

                return regionWorlds;
            }

            async void FetchWorldsFromAllRegions()
            {
                var dropDownList = worldsDropdown.options;

                List<string> listOfRegions = new List<string>();
                for (int i = 0; i < dropDownList.Count; i++)
                {
                    var region = dropDownList[i].text.ToLower();
                    listOfRegions.Add(region);
                }

                var tasks = listOfRegions.Select(
                    (region) => FetchWorlds(
                        region,
                        default));
                availableWorlds = (await Task.WhenAll(tasks)).SelectMany(regionWorlds => regionWorlds).ToList();
                HideLoading();
                AddStatusLog($"Found {availableWorlds.Count} worlds");
            }

            refreshWorldsButton.onClick.RemoveListener(RefreshWorlds);
            refreshWorldsButton.onClick.AddListener(FetchWorldsFromAllRegions);
        }

        protected override void Update()
        {
            base.Update();
            var inDialogScene = gameObject.scene == SceneManager.GetSceneAt(0);
            Application.runInBackground = !inDialogScene;
            Screen.fullScreen = inDialogScene;
        }

        protected override void OnConnectionError(ConnectionException exception)
        {
            base.OnConnectionError(exception);
            RefreshWorlds();
        }
    }
}
