using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Coherence.Connection;
using Coherence.Runtime;
using Coherence.Simulator;
using Coherence.Toolkit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Coherence.UI
{
    public partial class RoomsConnectDialog : NetworkDialog
    {
        public static string PlayerName => PlayerPrefs.GetString("playerName", $"Player {Guid.NewGuid().ToString().Substring(0, 4)}");

        [Header("References")]
        public ConnectDialogRoomView templateRoomView;
        public InputField roomNameInputField;
        public InputField roomLimitInputField;
        public Button createRoomButton;
        public Button createAndJoinRoomButton;
        public Button joinRoomButton;
        public Dropdown regionDropdown;
        public GameObject[] webOnly;
        public Button refreshRoomsButton;
        public GameObject loadingPanel;

        [Header("Events")]
        public UnityEvent<RoomData> onAttemptConnection;
        public InvalidConnectEvent onInvalidConnect;

        [Header("Configurations")]
        [Range(1f, 60f)]
        public float roomsRefreshInterval = 5;

        public string RoomName => roomNameInputField.text;
        public int RoomLimit => Coherence.Runtime.Rooms.MaxPlayers;
        public RoomData SelectedRoom => selectedRoomView == null ? default : selectedRoomView.RoomData;
        public List<RoomData> Rooms => availableRooms;

        protected override void Start()
        {
            base.Start();
            roomNameInputField.placeholder.GetComponent<Text>().text = Coherence.Runtime.Rooms.DefaultName;
            roomLimitInputField.placeholder.GetComponent<Text>().text = Coherence.Runtime.Rooms.MaxPlayers.ToString();

            refreshRoomsButton.onClick.AddListener(RefreshRooms);

            createAndJoinRoomButton.onClick.AddListener(CreateRoomAndJoin);
            createRoomButton.onClick.AddListener(CreateRoomOnly);
            joinRoomButton.onClick.AddListener(JoinRoom);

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

            regionDropdown.ClearOptions();

            regionDropdown.AddOptions(regionList);

            regionDropdown.value = Mathf.FloorToInt(regionList.Count * Random.value);

            async Task<List<RoomData>> FetchRooms(string region, CancellationToken token)
            {
                await rooms.Fetch(credentialsAsset: default, region, tag: default, token: token);
                var regionRooms = rooms.Response.Value.Room;
                lastRefreshTime = Time.unscaledTime;
                foreach(var room in regionRooms)
                {
                    room.Region = region;
                }

                return regionRooms;
            }

            async void FetchRoomsFromAllRegions()
            {
                var dropDownList = regionDropdown.options;

                List<string> listOfRegions = new List<string>();
                for (int i = 0; i < dropDownList.Count; i++)
                {
                    var region = dropDownList[i].text.ToLower();
                    listOfRegions.Add(region);
                }

                var tasks = listOfRegions.Select(
                    (region) => FetchRooms(
                        region,
                        roomLoopTokenSource.Token));
                availableRooms = (await Task.WhenAll(tasks)).SelectMany(regionRooms => regionRooms).ToList();
                HideLoading();
            }

            refreshRoomsButton.onClick.RemoveListener(RefreshRooms);
            refreshRoomsButton.onClick.AddListener(FetchRoomsFromAllRegions);
        }

        protected override void Update()
        {
            base.Update();

            if (Time.unscaledTime > lastRefreshTime + roomsRefreshInterval)
            {
                RefreshRooms();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (roomLoopTokenSource != null && !roomLoopTokenSource.IsCancellationRequested)
            {
                roomLoopTokenSource.Cancel();
                roomLoopTokenSource.Dispose();
            }
        }

        public void RefreshRooms()
        {
            if (roomLoopTokenSource != null)
            {
                roomLoopTokenSource.Cancel();
                roomLoopTokenSource.Dispose();
            }

            roomLoopTokenSource = new CancellationTokenSource();
            var token = roomLoopTokenSource.Token;

            async void PollRooms()
            {
                await rooms.Fetch(rooms.Simulator.CredentialsAsset, default, default, token);
                availableRooms = rooms.Response.Value.Room;
                lastRefreshTime = Time.unscaledTime;
            }

            async void FetchRoomsFromAllRegions()
            {
                var dropDownList = regionDropdown.options;

                List<string> listOfRegions = new List<string>();
                for (int i = 0; i < dropDownList.Count; i++)
                {
                    listOfRegions.Add(dropDownList[i].text.ToLower());
                }

                var tasks = listOfRegions.Select(
                    async (region) =>
                    {
                        await rooms.Fetch(
                            rooms.Simulator.CredentialsAsset,
                            region,
                            default,
                            roomLoopTokenSource.Token);
                        return rooms.Response.Value.Room;
                    });
                availableRooms = (await Task.WhenAll(tasks)).SelectMany(regionRooms => regionRooms).ToList();
                lastRefreshTime = Time.unscaledTime;
                HideLoading();
            }

            #if UNITY_WEBGL
            refreshRoomsButton.onClick.RemoveAllListeners();
            refreshRoomsButton.onClick.AddListener(RefreshRooms);
            #endif

            var platformRegions = Application.GetAllQueryParametersFromURL("region");
            var dropDownOptions = regionDropdown.options;

            var regions = new string[dropDownOptions.Count]; 

            for (var i = 0; i < dropDownOptions.Count; i++)
            {
                regions[i] = dropDownOptions[i].text.ToLower();
            }

            var containsAllRegions = platformRegions.All(x => regions.Contains(x?.ToLower()));

            var shouldFetchAllRegions = Application.platform == RuntimePlatform.WebGLPlayer && !containsAllRegions;


            if (shouldFetchAllRegions)
            {
                refreshRoomsButton.onClick.RemoveAllListeners();
                refreshRoomsButton.onClick.AddListener(FetchRoomsFromAllRegions);
                FetchRoomsFromAllRegions();
            }
            else
            {
                PollRooms();
            }
        }

        protected virtual void CreateRoomOnly()
        {
            void InternalCreate() => CreateRoom(false);

            var hasWorldsHandle = SceneManager.GetSceneByPath(monoBridge.clientConnection.Simulator.CredentialsAsset.AssetPath).handle != -1;
            var currentHandle = monoBridge.simulatorHandle;
            var isWebBuild = Application.platform == RuntimePlatform.WebGLPlayer;

            if (!hasWorldsHandle || currentHandle != -1 || isWebBuild)
            {
                InternalCreate();
            }
            else
            {
                monoBridge.clientConnection.AttemptedEndpoint.IfExists(async endpointData =>
                {
                    // login before creating room so we can confirm if in same region or not
                    var loginResult = await monoBridge.Login();

                    if (loginResult.success)
                    {
                        var loggedEndpoint = (EndpointData)monoBridge.clientConnection.LoggedEndpoint;

                        // If endpoint is the same, then we are in the same region, so just create the room
                        // Else, we disconnect connection to go to the desired region
                        if (loggedEndpoint == endpointData)
                        {
                            InternalCreate();
                        }
                        else
                        {
                            monoBridge.clientConnection.Disconnect();
                            InternalCreate();
                        }
                    }

                    return endpointData;
                });
            }
        }
        
        protected virtual void CreateRoomAndJoin()
        {
            void InternalCreate() => CreateRoom(true);

            var hasWorldsHandle = SceneManager.GetSceneByPath(monoBridge.clientConnection.Simulator.CredentialsAsset.AssetPath).handle != -1;
            var currentHandle = monoBridge.simulatorHandle;
            var isWebBuild = Application.platform == RuntimePlatform.WebGLPlayer;

            if (!hasWorldsHandle || currentHandle != -1 || isWebBuild)
            {
                InternalCreate();
            }
            else
            {
                monoBridge.clientConnection.AttemptedEndpoint.IfExists(async endpointData =>
                {
                    // login before creating room so we can confirm if in same region or not
                    var loginResult = await monoBridge.Login();

                    if (loginResult.success)
                    {
                        var loggedEndpoint = (EndpointData)monoBridge.clientConnection.LoggedEndpoint;

                        // If endpoint is the same, then we are in the same region, so just create the room
                        // Else, we disconnect connection to go to the desired region
                        if (loggedEndpoint == endpointData)
                        {
                            InternalCreate();
                        }
                        else
                        {
                            monoBridge.clientConnection.Disconnect();
                            InternalCreate();
                        }
                    }
                    
                    return endpointData;
                });
            }
        }

        public async void CreateRoom(bool autoJoin, RoomCreationOptions options = null)
        {
            if (loadedBridge == null)
            {
                Debug.LogError("No {CoherenceBridge} loaded on the scene.");
            }
            else if (loadedBridge.clientConnection == null)
            {
                Debug.LogError($"No valid connection found in {nameof(loadedBridge)}.");
            }
            else
            {
                CancelCancellableActions();
                var namePriorToConnection = nameInput.text;

                try
                {
                    if (onAttemptConnection != null)
                    {
                        onAttemptConnection.Invoke(SelectedRoom);
                    }

                    if (loadedBridge.clientConnection.IsConnected)
                    {
                        loadedBridge.clientConnection.Disconnect();
                    }

                    if (options == null)
                    {
                        var name = roomNameInputField.text;
                        var limit = string.IsNullOrEmpty(roomLimitInputField.text) ? Coherence.Runtime.Rooms.MaxPlayers : int.Parse(roomLimitInputField.text);

                        options = new RoomCreationOptions
                        {
                            Name = name,
                            PlayerLimit = limit,
                            ConnectToCreated = autoJoin,
                            Privacy = RoomPrivacy.Private
                        };
                    }

                    var endpoint = default(EndpointData);

                    #if UNITY_WEBGL
                    bool hasSelectedRegion = regionDropdown.value >= 0 && regionDropdown.value < regionDropdown.options.Count;
                    if (hasSelectedRegion)
                    {
                        string region = regionDropdown.options[regionDropdown.value].text;
                        endpoint = EndpointData.AsRegion(region);
                    }
                    #endif

                    var createRoomTask = rooms.Create(options, endpoint, roomLoopTokenSource.Token);
                    await createRoomTask;

                    if (createRoomTask.IsFaulted)
                    {
                        var exception = createRoomTask.Exception.GetBaseException();
                        PrintError(exception.Message, exception);
                    }
                    else if (createRoomTask.IsCanceled)
                    {
                        PrintError("Creation task was cancelled.");
                    }
                    else
                    {
                        var data = createRoomTask.Result;
                        AddStatusLog($"Create namePriorToConnection {namePriorToConnection}");
                        AddStatusLog($"Created Room {data.Name}! - Room Limit {data.PlayerLimit}");
                        roomNameInputField.text = "";
                    }
                }
                catch (ConnectionException exception)
                {
                    bool hasAttemptedEndpoint = loadedBridge.clientConnection.AttemptedEndpoint.TryTo(
                            out var endpointData);
                    OnInvalidConnect(SelectedRoom, hasAttemptedEndpoint ? endpointData : default, exception);
                }
                finally
                {
                    nameInput.text = namePriorToConnection;
                }
            }
        } 

        public virtual void JoinRoom()
        {
            if (!IsAnyRoomSelected())
            {
                return;
            }

            async void InternalJoin()
            {
                if (loadedBridge == null)
                {
                    Debug.LogError("No {CoherenceBridge} loaded on the scene.");
                }
                else if (loadedBridge.clientConnection == null)
                {
                    Debug.LogError($"No valid connection found in {nameof(loadedBridge)}.");
                }
                else
                {
                    CancelCancellableActions();
                    var namePriorToConnection = nameInput.text;

                    try
                    {
                        if (onAttemptConnection != null)
                        {
                            onAttemptConnection.Invoke(SelectedRoom);
                        }

                        if (loadedBridge.clientConnection.IsConnected)
                        {
                            loadedBridge.clientConnection.Disconnect();
                        }

                        try
                        {
                            bool isRoomNotFound = SelectedRoom.QualifiedName == default;
                            if (isRoomNotFound)
                            {
                                string roomNotFoundReason = CloseReason.RoomNotFound.ToString();
                                var exception = new ConnectionException(
                                    ConnectionExceptionCode.InternalError,
                                    roomNotFoundReason);
                                PrintError(exception.Reason, exception);
                                return;
                            }

                            await rooms.Join(SelectedRoom.QualifiedName, mapName: null, ct: roomLoopTokenSource.Token);
                        }
                        catch(OperationCanceledException)
                        {
                            PrintError("Cancelled");
                        }
                        catch (ConnectionException exception)
                        {
                            bool hasAttemptedEndpoint = loadedBridge.clientConnection.AttemptedEndpoint.TryTo(
                                    out var endpointData);
                            OnInvalidConnect(SelectedRoom, hasAttemptedEndpoint ? endpointData : default, exception);
                        }
                    }
                    catch (ConnectionException exception)
                    {
                        PrintError(exception.Reason, exception);
                    }
                    finally
                    {
                        nameInput.text = namePriorToConnection;
                    }
                }
            }

            var hasWorldsHandle = SceneManager.GetSceneByPath(monoBridge.clientConnection.Simulator.CredentialsAsset.AssetPath).handle != -1;
            var isParty = monoBridge.clientConnection.Simulator is PartySimulatorConfig;
            var currentHandle = monoBridge.simulatorHandle;
            var isWebBuild = Application.platform == RuntimePlatform.WebGLPlayer;

            if (isParty || !hasWorldsHandle || currentHandle != -1 || isWebBuild)
            {
                InternalJoin();
            }
            else
            {
                monoBridge.clientConnection.AttemptedEndpoint.IfExists(async endpointData =>
                {
                    // login before joining, so we can confirm if in same region or not
                    var loginResult = await monoBridge.Login();

                    if (loginResult.success)
                    {
                        var loggedEndpoint = (EndpointData) monoBridge.clientConnection.LoggedEndpoint;

                        // If endpoint is the same, then we are in the same region, so just join
                        // Else, we disconnect connection to go to the desired region
                        // Do note: That joining a private room is only valid if the player knows the qualified name.
                        if (loggedEndpoint == endpointData)
                        {
                            InternalJoin();
                        }
                        else
                        {
                            monoBridge.clientConnection.Disconnect();
                            InternalJoin();
                        }
                    }

                    return endpointData;
                });
            }
        }

        protected override void OnConnectionError(ConnectionException exception)
        {
            base.OnConnectionError(exception);
            RefreshRooms();
        }
    }
}
