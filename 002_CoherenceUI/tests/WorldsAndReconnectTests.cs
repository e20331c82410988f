/*
 * Tests the worlds dialog, the disconnect and wait-for-simulator dialogs, and the auto-reconnect
 * component, each against a fresh scene per test. Seconds turns a span of time into frames of half
 * a second each, so the reconnect timing can be stepped through. Options lists the option texts of
 * a dropdown.
 */
using Coherence.Common;
using Coherence.Connection;
using Coherence.Runtime;
using Coherence.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldsAndReconnectTests
{
    private readonly DemoScene scene = new DemoScene();

    /// <summary>
    /// (int)(seconds * 2) frames of 0.5 s each: 7 s gives 14 frames, and a part below half a second
    /// is dropped.
    /// </summary>
    private static void Seconds(float seconds) => Engine.Frames((int)(seconds * 2), 0.5f);

    private static string[] Options(UnityEngine.UI.Dropdown dropdown) => dropdown.options.ConvertAll(option => option.text).ToArray();

    [Fact]
    public void WorldsDialog_ListsTheWorlds_ConnectsToTheChosenOne_AndRefetchesOnErrors()
    {
        var dialog = scene.AddWorldsDialog();
        CloudService.worlds.Add(new WorldData { Region = "eu" });
        CloudService.worlds.Add(new WorldData { Region = "us" });
        Engine.Frame();
        dialog.nameInput.text = "Ada";
        // Typing a name saves it to PlayerPrefs, as in the rooms dialog.
        Assert.Equal("Ada", PlayerPrefs.GetString("playerName"));

        dialog.refreshWorldsButton.onClick.Invoke();
        // "Default" comes first, followed by one option per world region in fetch order.
        Assert.Equal(new[] { "Default", "eu", "us" }, Options(dialog.worldsDropdown));
        // Index 2 is "us", so the connect targets the us region.
        dialog.worldsDropdown.value = 2;
        dialog.connectButton.onClick.Invoke();
        Assert.True(scene.Bridge.clientConnection.AttemptedEndpoint.TryTo(out var endpoint) && scene.Bridge.clientConnection.IsConnected);
        Assert.Equal(EndpointData.AsRegion("us"), endpoint);

        // With the service down, the connect fails, the error is logged, and the worlds are
        // fetched again, now including ap.
        CloudService.isUp = false;
        CloudService.worlds.Add(new WorldData { Region = "ap" });
        dialog.connectButton.onClick.Invoke();
        Assert.Contains("ServerUnavailable - The service is down", dialog.statusText.text);
        Assert.Equal(new[] { "Default", "eu", "us", "ap" }, Options(dialog.worldsDropdown));
    }

    [Fact]
    public void WorldsDialog_OnTheWeb_ListsRegions_HidesVariedConnection_AndCountsTheWorldsOfEveryRegion()
    {
        Application.platform = RuntimePlatform.WebGLPlayer;
        var dialog = scene.AddWorldsDialog();
        CloudService.worlds.Add(new WorldData { Region = "eu" });
        CloudService.worlds.Add(new WorldData { Region = "us" });
        Engine.Frame();
        // On the web the dropdown starts with only "Default", and the varied-connection object is
        // hidden.
        Assert.Equal(new[] { "Default" }, Options(dialog.worldsDropdown));
        Assert.False(dialog.withVariedConnection.activeSelf);

        dialog.refreshWorldsButton.onClick.Invoke();
        // The first click reports 0 worlds; after another fetch, a click reports 2.
        Assert.EndsWith("Found 0 worlds\n", dialog.statusText.text);
        dialog.RefreshWorlds();
        dialog.refreshWorldsButton.onClick.Invoke();
        Assert.EndsWith("Found 2 worlds\n", dialog.statusText.text);
    }

    [Fact]
    public void WorldsDialog_Update_FullScreenInTheFirstSceneOnly()
    {
        var dialog = scene.AddWorldsDialog();
        Engine.Frame();
        // In the first scene the game runs full screen and does not run in the background.
        Assert.Equal((true, false), (Screen.fullScreen, Application.runInBackground));

        // Once the dialog is moved into another loaded scene, the next frame turns full screen off
        // and running in the background on.
        SceneManager.MoveGameObjectToScene(dialog.gameObject, SceneManager.LoadScene("Assets/Scenes/Game.unity"));
        Engine.Frame();
        Assert.Equal((false, true), (Screen.fullScreen, Application.runInBackground));
    }

    [Fact]
    public void DisconnectDialog_DisconnectsAndHides_AndDoesNothingWithoutAConnection()
    {
        var dialog = scene.AddDisconnectDialog();
        Engine.Frame();
        scene.Bridge.Connect(EndpointData.AsRegion("eu"));
        dialog.Show();
        // While connected, the click disconnects and hides the dialog.
        dialog.disconnectButton.onClick.Invoke();
        Assert.False(scene.Bridge.clientConnection.IsConnected);
        Assert.Equal(0f, dialog.canvasGroup.alpha);

        dialog.Show();
        // With no client connection, the click does nothing and the dialog stays shown.
        scene.Bridge.clientConnection = null;
        dialog.disconnectButton.onClick.Invoke();
        Assert.Equal(1f, dialog.canvasGroup.alpha);
    }

    [Fact]
    public void WaitForSimulator_WaitsForTheService_ThenReservesItAndReloads()
    {
        var dialog = scene.AddWaitForSimulatorDialog();
        var events = "";
        dialog.onWait.AddListener(() => events += "wait ");
        dialog.onFound.AddListener(() => events += "found");
        var bridge = scene.Bridge;
        // With no simulator registered, three frames show the fade and raise onWait exactly once.
        Engine.Frames(3);
        Assert.True(dialog.screenFade.activeSelf);
        Assert.Equal("wait ", events);

        var simulator = new SimulatorInfo { AssetPath = DemoScene.CredentialsPath, Endpoint = EndpointData.AsRegion("eu"), Slot = 7 };
        CloudService.simulators.Add(simulator);
        Engine.Frames(3);
        var generator = scene.Bridge.clientConnection.SimulatorGenerator;
        // Slot 7, the credentials path and eu are expected to reach the generator of the new
        // bridge.
        Assert.Equal((7, DemoScene.CredentialsPath, "eu"), (generator.SimulatorSlot, generator.CredentialsAsset.AssetPath, generator.PreferredCloudRegion));
        Assert.True(simulator.Reserved);
        Assert.Equal("wait found", events);
        // Finding a simulator reserves it and reloads, so the scene now holds a new bridge.
        Assert.NotSame(bridge, scene.Bridge);
    }

    [Fact]
    public void AutoReconnect_LeavesAConnectedBridge_ReconnectsEndpoints_AndBridgelessOnesWithARenewedToken()
    {
        // This endpoint, set as the simulator, is what the component later reports as Endpoint.
        var simulator = new EndpointData { region = "eu" };
        scene.Bridge.clientConnection.Simulator = simulator;
        var auto = scene.AddAutoSimulatorConnection();
        scene.Bridge.Connect(EndpointData.AsRegion("us"));
        Seconds(7);
        // While the bridge is connected, the component leaves it alone and holds no endpoint.
        Assert.Null(auto.Endpoint);

        scene.Bridge.clientConnection.Disconnect();
        // Within 7 s after a disconnect, the component reconnects using the simulator endpoint.
        Seconds(7);
        Assert.True(scene.Bridge.clientConnection.IsConnected);
        Assert.Same(simulator, auto.Endpoint);

        // The old token source is kept for comparison: reconnecting a bridgeless bridge is
        // expected to renew it.
        var token = scene.ui.tokenSource;
        scene.Bridge.isBridgeless = true;
        scene.Bridge.clientConnection.Disconnect();
        Seconds(10);
        Assert.True(scene.Bridge.clientConnection.IsConnected);
        Assert.NotSame(token, scene.ui.tokenSource);
    }

    [Fact]
    public void AutoReconnect_ConnectsWorldsToTheChosenRegion_AndReloadsWhenNoRegionIsAvailable()
    {
        var worlds = scene.AddWorldsDialog();
        scene.AddAutoSimulatorConnection();
        // The service is down for the first 6 s, and then regions and a us world appear.
        CloudService.isUp = false;
        Seconds(6);
        CloudService.isUp = true;
        CloudService.regions.AddRange(new[] { "eu", "us" });
        CloudService.worlds.Add(new WorldData { Region = "us" });
        worlds.refreshWorldsButton.onClick.Invoke();
        // Option 1 is "us", the only world, so the component connects to that region.
        worlds.worldsDropdown.value = 1;
        Seconds(6);
        Assert.True(scene.Bridge.clientConnection.AttemptedEndpoint.TryTo(out var endpoint) && scene.Bridge.clientConnection.IsConnected);
        Assert.Equal(EndpointData.AsRegion("us"), endpoint);

        var bridge = scene.Bridge;
        // With no worlds and "Default" chosen, no region is available, so the component reloads
        // and a new bridge replaces the old one.
        CloudService.worlds.Clear();
        worlds.worldsDropdown.value = 0;
        bridge.clientConnection.Disconnect();
        Seconds(6);
        Assert.NotSame(bridge, scene.Bridge);
    }

    [Fact]
    public void AutoReconnect_AfterTheFailedAttempts_ConnectsToTheRefetchedEndpoint()
    {
        scene.Bridge.clientConnection.Simulator = new EndpointData { region = "eu", CredentialsAsset = new CredentialsAsset() };
        var auto = scene.AddAutoSimulatorConnection();
        CloudService.isUp = false;
        // The service stays down for 25 s, and then 6 s with it up are enough to refetch the
        // endpoint and connect to eu.
        Seconds(25);
        CloudService.isUp = true;
        Seconds(6);
        Assert.True(scene.Bridge.clientConnection.IsConnected);
        Assert.Equal(EndpointData.AsRegion("eu"), auto.Endpoint);
    }
}
