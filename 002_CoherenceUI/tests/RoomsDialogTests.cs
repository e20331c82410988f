/*
 * Tests the rooms dialog against cloud rooms that are registered per test: A in the default region
 * and B in eu. xUnit makes a new instance for each test, so the field initializer and the
 * constructor build a freshly reset scene every time. Views reads the active room views under the
 * list, and Listed reads the names of the fetched rooms. The tests cover player names, refreshing
 * and selecting, creating, joining, error handling, logging in for the credentials scene, regions
 * on the web, and cancelling on destroy.
 */
using System.Collections.Generic;
using System.Linq;
using Coherence.Common;
using Coherence.Connection;
using Coherence.Runtime;
using Coherence.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomsDialogTests
{
    private readonly DemoScene scene = new DemoScene();
    private readonly RoomsConnectDialog dialog;

    public RoomsDialogTests()
    {
        dialog = scene.AddRoomsDialog();
        CloudService.rooms.Add(new RoomData { Name = "A", PlayerLimit = 4, QualifiedName = "default/a", Region = "default" });
        CloudService.rooms.Add(new RoomData { Name = "B", PlayerLimit = 2, QualifiedName = "eu/b", Region = "eu" });
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so the hidden template is not
    /// counted.
    /// </summary>
    private ConnectDialogRoomView[] Views => dialog.templateRoomView.transform.parent.GetComponentsInChildren<ConnectDialogRoomView>();

    private string[] Listed => dialog.Rooms.Select(room => room.Name).ToArray();

    [Fact]
    public void Start_ShowsThePlayerName_SavesTypedNames_AndHidesWebOnlyObjects()
    {
        Engine.Frame();
        // Without a saved name, the first frame fills in "Player " followed by four hex digits.
        Assert.Matches("^Player [0-9a-f]{4}$", dialog.nameInput.text);
        dialog.nameInput.text = "Ada";
        // Clearing the field after typing "Ada" leaves "Ada" saved, so an empty name is not
        // stored.
        dialog.nameInput.text = "";
        Assert.Equal("Ada", PlayerPrefs.GetString("playerName"));
        Assert.Equal(("Room", "10"), (((UnityEngine.UI.Text)dialog.roomNameInputField.placeholder).text, ((UnityEngine.UI.Text)dialog.roomLimitInputField.placeholder).text));
        Assert.False(dialog.regionDropdown.gameObject.activeSelf);

        // The second dialog starts on the next frame and reads "Grace", which was saved before
        // that frame.
        var again = new DemoScene().AddRoomsDialog();
        PlayerPrefs.SetString("playerName", "Grace");
        Engine.Frame();
        Assert.Equal("Grace", again.nameInput.text);
    }

    [Fact]
    public void Refresh_ListsOneViewPerRoom_SelectsByButton_AndRepeatsEveryInterval()
    {
        Engine.Frame();
        dialog.refreshRoomsButton.onClick.Invoke();
        // Each view shows the name and the connected count over the limit; nobody has joined, so
        // both counts are 0.
        Assert.Equal(new[] { "A 0/4", "B 0/2" }, Views.Select(view => view.RoomName.text + " " + view.PlayersNumberText.text));

        Views[1].SelectButton.onClick.Invoke();
        Assert.Equal("B", dialog.SelectedRoom.Name);
        Assert.Equal(new[] { Views[0].DefaultColor, Views[1].SelectedColor }, Views.Select(view => view.BackgroundImage.color));

        CloudService.rooms.Add(new RoomData { Name = "C", QualifiedName = "default/c", Region = "default" });
        // Forty frames of 0.1 s make 4 s, and C is not listed yet; twenty more bring the total to
        // 6 s, and the repeating refresh has picked C up.
        Engine.Frames(40, 0.1f);
        Assert.Equal(new[] { "A", "B" }, Listed);
        Engine.Frames(20, 0.1f);
        Assert.Equal(new[] { "A", "B", "C" }, Listed);
        // B stays selected after the automatic refresh rebuilds the views.
        Assert.Equal("B", dialog.SelectedRoom.Name);
    }

    [Fact]
    public void Create_MakesARoomFromTheFields_AndCreateAndJoinConnects()
    {
        Engine.Frame();
        dialog.nameInput.text = "Ada";
        dialog.roomNameInputField.text = "Lobby";
        dialog.createRoomButton.onClick.Invoke();
        // The limit field is empty, so the room gets the limit 10, the same value the placeholder
        // shows.
        Assert.EndsWith("Created Room Lobby! - Room Limit 10\n", dialog.statusText.text);
        // Creating clears the room-name field, keeps the player name, and does not connect.
        Assert.Equal(("", "Ada"), (dialog.roomNameInputField.text, dialog.nameInput.text));
        Assert.False(scene.Bridge.clientConnection.IsConnected);

        dialog.roomNameInputField.text = "Arena";
        dialog.roomLimitInputField.text = "3";
        dialog.createAndJoinRoomButton.onClick.Invoke();
        Assert.True(scene.Bridge.clientConnection.IsConnected);
        // Joining hides the dialog.
        Assert.Equal(0f, dialog.canvasGroup.alpha);
        dialog.refreshRoomsButton.onClick.Invoke();
        Assert.Equal(new[] { "A", "B", "Lobby", "Arena" }, Listed);

        // Options passed in directly replace the fields, so the room is created with the name
        // "Given" and the limit 7.
        dialog.CreateRoom(false, new RoomCreationOptions { Name = "Given", PlayerLimit = 7 });
        Assert.EndsWith("Created Room Given! - Room Limit 7\n", dialog.statusText.text);
    }

    [Fact]
    public void Join_NeedsASelection_JoinsIt_AndReportsMissingAndFailedRooms()
    {
        // Ghost has no qualified name or region; it becomes the third view, and joining it fails.
        CloudService.rooms.Add(new RoomData { Name = "Ghost" });
        var attempts = new List<RoomData>();
        var invalid = new List<(RoomData, EndpointData, ConnectionException)>();
        dialog.onAttemptConnection.AddListener(attempts.Add);
        dialog.onInvalidConnect.AddListener((room, endpoint, exception) => invalid.Add((room, endpoint, exception)));
        Engine.Frame();
        dialog.refreshRoomsButton.onClick.Invoke();

        // With nothing selected, Join makes no attempt.
        dialog.joinRoomButton.onClick.Invoke();
        Assert.Empty(attempts);
        Views[1].SelectButton.onClick.Invoke();
        dialog.joinRoomButton.onClick.Invoke();
        Assert.Equal("B", Assert.Single(attempts).Name);
        Assert.True(scene.Bridge.clientConnection.IsConnected);

        Views[2].SelectButton.onClick.Invoke();
        dialog.joinRoomButton.onClick.Invoke();
        Assert.EndsWith("<color=\"red\">RoomNotFound</color>\n", dialog.statusText.text);

        // With the service down, the failed join and the failed create each raise
        // onInvalidConnect; the join's entry carries room B, B's eu endpoint and
        // ServerUnavailable.
        CloudService.isUp = false;
        Views[1].SelectButton.onClick.Invoke();
        dialog.joinRoomButton.onClick.Invoke();
        dialog.createRoomButton.onClick.Invoke();
        Assert.Equal(2, invalid.Count);
        Assert.Equal(("B", EndpointData.AsRegion("eu"), ConnectionExceptionCode.ServerUnavailable),
            (invalid[0].Item1.Name, invalid[0].Item2, invalid[0].Item3.Code));
    }

    [Fact]
    public void ConnectionError_IsLogged_AndTheRoomsAreFetchedAgain()
    {
        Engine.Frame();
        // The connection error is logged and the rooms are fetched again, so A and B are listed
        // without a refresh click.
        CloudService.isUp = false;
        scene.Bridge.Connect(EndpointData.AsRegion("eu"));
        Assert.Contains("ServerUnavailable - The service is down", dialog.statusText.text);
        Assert.Equal(new[] { "A", "B" }, Listed);
    }

    [Fact]
    public void CreateInTheCredentialsScene_LogsInFirst_AndDisconnectsWhenTheRegionDiffers()
    {
        CloudService.regions.Add("eu");
        // Loading the scene at the credentials path is what makes creating log in first.
        SceneManager.LoadScene(DemoScene.CredentialsPath);
        var events = new List<string>();
        dialog.onAttemptConnection.AddListener(_ => events.Add("attempt"));
        dialog.onDisconnect.AddListener(() => events.Add("disconnect"));
        Engine.Frame();

        scene.Bridge.Connect(EndpointData.AsRegion("eu"));
        // With the bridge in the same region eu, Create logs in to eu, makes its attempt, and then
        // disconnects.
        dialog.createRoomButton.onClick.Invoke();
        Assert.Equal(EndpointData.AsRegion("eu"), scene.Bridge.clientConnection.LoggedEndpoint);
        Assert.Equal(new[] { "attempt", "disconnect" }, events);

        events.Clear();
        // Connected to "us", create-and-join disconnects first and then makes its attempt, ending
        // up connected.
        scene.Bridge.Connect(EndpointData.AsRegion("us"));
        dialog.createAndJoinRoomButton.onClick.Invoke();
        Assert.Equal(new[] { "disconnect", "attempt" }, events);
        Assert.True(scene.Bridge.clientConnection.IsConnected);
    }

    [Fact]
    public void WebBuild_FillsTheRegions_AndRefreshMarksEachRoomWithItsRegion()
    {
        var web = new DemoScene();
        // The platform is set before the first frame, so the new dialog starts as a web build.
        Application.platform = RuntimePlatform.WebGLPlayer;
        var webDialog = web.AddRoomsDialog();
        // The second scene's constructor reset the cloud service, so the rooms are registered
        // again.
        CloudService.rooms.Add(new RoomData { Name = "A", QualifiedName = "default/a", Region = "default" });
        CloudService.rooms.Add(new RoomData { Name = "B", QualifiedName = "eu/b", Region = "eu" });
        Engine.Frame();
        // On the web the region dropdown is shown and holds only "Default".
        Assert.Equal("Default", Assert.Single(webDialog.regionDropdown.options).text);
        Assert.True(webDialog.regionDropdown.gameObject.activeSelf);

        webDialog.refreshRoomsButton.onClick.Invoke();
        // After the refresh, only A, the room in the default region, is listed.
        Assert.Equal(("A", "default"), (Assert.Single(webDialog.Rooms).Name, webDialog.Rooms[0].Region));
    }

    [Fact]
    public void WebBuild_RefreshesEachListedRegion_WhenTheAddressNamesAnother_OneFetchAPerClick()
    {
        Application.platform = RuntimePlatform.WebGLPlayer;
        // With region=eu in the address, only A is listed after 6 s; with region=Default, both A
        // and B are.
        Application.absoluteURL = "https://game.test/?region=eu";
        Engine.Frames(60, 0.1f);
        Assert.Equal(new[] { "A" }, Listed);

        var requests = CloudService.requests;
        dialog.refreshRoomsButton.onClick.Invoke();
        // The requests made by one click are counted here and again after 12 s of frames, and the
        // two counts must be equal.
        var perClick = CloudService.requests - requests;
        Engine.Frames(120, 0.1f);
        requests = CloudService.requests;
        dialog.refreshRoomsButton.onClick.Invoke();
        Assert.Equal(perClick, CloudService.requests - requests);

        Application.absoluteURL = "https://game.test/?region=Default";
        Engine.Frames(60, 0.1f);
        Assert.Equal(new[] { "A", "B" }, Listed);
    }

    [Fact]
    public void Destroy_CancelsTheRunningRoomRequests()
    {
        Engine.Frame();
        // Requests are held unanswered, so the dialog is destroyed while its fetch is still
        // running.
        CloudService.holdRequests = true;
        dialog.refreshRoomsButton.onClick.Invoke();
        DialogTests.Console(() => UnityEngine.Object.Destroy(dialog.gameObject));
        CloudService.AnswerHeldRequests();
        DialogTests.Console(() => Engine.Frame());
        // The answer arrives after the destroy and is not applied, so the list stays empty.
        Assert.Empty(dialog.Rooms);
    }
}
