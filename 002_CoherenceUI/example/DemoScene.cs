/*
 * Builds a fresh scene for a test or a demo run. It resets the engine and the cloud service, puts
 * the hub under a canvas, and loads a bridge through the scene loader. The Add methods then attach
 * one kind of dialog each. The private helpers split the work: Dialog makes an inactive holder
 * with the fields that every NetworkDialog needs, each Add method fills in the dialog's own
 * widgets, and Enable activates the dialog last. Widget makes a named child GameObject and adds
 * the requested component to it.
 */
using Coherence.Common;
using Coherence.Runtime;
using Coherence.Simulator;
using Coherence.Toolkit;
using Coherence.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What the scene asset holds, wired as the asset wires it: a root canvas with the hub, a scene
/// loader with its bridge, an event system, and the dialogs with their widgets. Each dialog is
/// wired while inactive and then enabled, so its Awake sees its references, as on a scene load.
/// </summary>
public class DemoScene
{
    /// <summary>
    /// The bridge's credentials asset uses this path, and tests give the same path to loaded scenes
    /// and to simulators, so this string ties them together.
    /// </summary>
    public const string CredentialsPath = "Assets/Coherence/Credentials.asset";

    public readonly Canvas canvas;
    public readonly UI ui;
    public readonly CoherenceSceneLoader loader;

    public DemoScene()
    {
        // Both resets run before any object of this scene is created.
        Engine.Reset();
        CloudService.Reset();
        // Drag and default-selection tests read EventSystem.current, so the scene holds an event
        // system.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        canvas = new GameObject("Canvas").AddComponent<Canvas>();
        ui = Widget<UI>(canvas.transform, "UI");
        loader = new GameObject("SceneLoader").AddComponent<CoherenceSceneLoader>();
        var bridge = new GameObject("CoherenceBridge").AddComponent<CoherenceMonoBridge>();
        // The credentials asset is placed on the client connection before the loader takes the
        // bridge.
        bridge.clientConnection.Simulator = new SimulatorConfig
        {
            CredentialsAsset = new CredentialsAsset { AssetPath = CredentialsPath, CloudApp = "demo" },
        };
        // Bridge below reads the bridge back through loader.Loaded, so after a reload it returns
        // the new one.
        loader.Load(bridge);
        // AutoSimulatorConnection reaches the bridge through UI.loader, so the hub needs the
        // loader.
        ui.loader = loader;
    }

    /// <summary>
    /// Reads through the loader on each call, so callers never hold a bridge that a reload has
    /// replaced.
    /// </summary>
    public CoherenceMonoBridge Bridge => loader.Loaded.monoBridge;

    public RoomsConnectDialog AddRoomsDialog()
    {
        var dialog = Dialog<RoomsConnectDialog>("RoomsConnectDialog");
        var list = Widget<Transform>(dialog.transform, "RoomList");
        var view = Widget<ConnectDialogRoomView>(list, "RoomView");
        // The template stays inactive; the room list instantiates active copies of it under the
        // same parent, so the template itself never appears as a room.
        view.gameObject.SetActive(false);
        view.backgroundImage = view.gameObject.AddComponent<Image>();
        view.selectButton = view.gameObject.AddComponent<Button>();
        view.roomName = Widget<Text>(view.transform, "Name");
        view.playersNumberText = Widget<Text>(view.transform, "Players");
        view.SelectedColor = new Color(0.2f, 0.6f, 1f);
        view.DefaultColor = new Color(1f, 1f, 1f);
        dialog.templateRoomView = view;
        dialog.roomNameInputField = Input(dialog.transform, "RoomName");
        dialog.roomLimitInputField = Input(dialog.transform, "RoomLimit");
        dialog.createRoomButton = Widget<Button>(dialog.transform, "Create");
        dialog.createAndJoinRoomButton = Widget<Button>(dialog.transform, "CreateAndJoin");
        dialog.joinRoomButton = Widget<Button>(dialog.transform, "Join");
        dialog.refreshRoomsButton = Widget<Button>(dialog.transform, "Refresh");
        dialog.regionDropdown = Widget<Dropdown>(dialog.transform, "Region");
        // The region dropdown is the only web-only object; tests expect it hidden outside WebGL
        // and shown on it.
        dialog.webOnly = new[] { dialog.regionDropdown.gameObject };
        ui.roomsConnectDialog = dialog;
        return Enable(dialog);
    }

    public WorldsConnectDialog AddWorldsDialog()
    {
        var dialog = Dialog<WorldsConnectDialog>("WorldsConnectDialog");
        dialog.worldsDropdown = Widget<Dropdown>(dialog.transform, "Worlds");
        dialog.connectButton = Widget<Button>(dialog.transform, "Connect");
        dialog.refreshWorldsButton = Widget<Button>(dialog.transform, "Refresh");
        // Only the holder's GameObject is kept; the tests check whether it is active on the web.
        dialog.withVariedConnection = Widget<Transform>(dialog.transform, "WithVariedConnection").gameObject;
        // An empty array: the worlds dialog has no web-only objects to toggle.
        dialog.webOnly = new GameObject[0];
        ui.worldsConnectDialog = dialog;
        return Enable(dialog);
    }

    public DisconnectDialog AddDisconnectDialog()
    {
        var dialog = Dialog<DisconnectDialog>("DisconnectDialog");
        dialog.disconnectButton = Widget<Button>(dialog.transform, "Disconnect");
        return Enable(dialog);
    }

    public WaitForSimulatorDialog AddWaitForSimulatorDialog() => Enable(Dialog<WaitForSimulatorDialog>("WaitForSimulatorDialog"));

    public AutoSimulatorConnection AddAutoSimulatorConnection()
    {
        // The component is added to an active object, and UI is set right after, before its Start
        // runs the loop that reads the bridge through UI.loader.
        var auto = Widget<AutoSimulatorConnection>(ui.transform, "AutoSimulatorConnection");
        auto.UI = ui;
        // The link goes both ways: the component reads the hub, and the hub refers to the
        // component.
        ui.autoReconnectSimulator = auto;
        return auto;
    }

    private T Dialog<T>(string name) where T : NetworkDialog, new()
    {
        var holder = new GameObject(name);
        // The holder is deactivated before AddComponent, so Awake is delayed; if AddComponent came
        // first on an active holder, Awake would run before any of the fields below were set.
        holder.SetActive(false);
        holder.transform.parent = canvas.transform;
        var dialog = holder.AddComponent<T>();
        dialog.ui = ui;
        dialog.canvasGroup = holder.AddComponent<CanvasGroup>();
        dialog.nameInput = Input(holder.transform, "PlayerName");
        dialog.statusText = Input(holder.transform, "Status");
        // The dialog keeps the newest eight status lines; the status-log test shows that 0 keeps
        // all of them.
        dialog.logLength = 8;
        dialog.screenFade = Widget<Image>(holder.transform, "ScreenFade").gameObject;
        // The fade starts hidden; ShowLoading turns it on unless the loading is silent.
        dialog.screenFade.SetActive(false);
        return dialog;
    }

    private static T Enable<T>(T dialog) where T : Component
    {
        dialog.gameObject.SetActive(true);
        return dialog;
    }

    private static InputField Input(Transform parent, string name)
    {
        var field = Widget<InputField>(parent, name);
        field.textComponent = Widget<Text>(field.transform, "Text");
        field.placeholder = Widget<Text>(field.transform, "Placeholder");
        return field;
    }

    private static T Widget<T>(Transform parent, string name) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        // Every GameObject already has a Transform, so for that type the existing transform is
        // returned instead of added; the cast through Component lets the generic T accept it.
        return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
    }
}
