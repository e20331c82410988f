/*
 * Tests the NetworkDialog behavior on the disconnect dialog: hiding and showing with the
 * connection state and the events that go with it, red error lines, the trimmed status log, moving
 * to a new bridge on reload, dragging, default selection, finding the hub again on Reset, and the
 * labels and texture of StatsObject. Console captures standard output for the length of an action
 * and returns it; the rooms tests reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Coherence.Common;
using Coherence.Connection;
using Coherence.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The engine stand-in is one player: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DialogTests
{
    /// <summary>
    /// Console.Out is restored in the finally block even when the action throws, so later tests
    /// print normally.
    /// </summary>
    internal static string Console(Action action)
    {
        var output = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(console);
        }

        return output.ToString();
    }

    [Fact]
    public void NetworkDialog_HidesOnConnect_ShowsOnDisconnect_AndLogsErrorsInRed()
    {
        var scene = new DemoScene();
        var dialog = scene.AddDisconnectDialog();
        var events = new List<string>();
        dialog.onConnect.AddListener(() => events.Add("connect"));
        dialog.onDisconnect.AddListener(() => events.Add("disconnect"));
        dialog.onDisconnectWithReason.AddListener(reason => events.Add(reason.ToString()));
        // After the first frame, with no connection yet, the dialog is expected to be hidden at
        // alpha 0.
        Engine.Frame();
        Assert.Equal(0f, dialog.canvasGroup.alpha);

        scene.Bridge.Connect(EndpointData.AsRegion("eu"));
        Assert.False(dialog.canvasGroup.blocksRaycasts);
        scene.Bridge.clientConnection.Disconnect();
        Assert.Equal(1f, dialog.canvasGroup.alpha);
        // A disconnect raises the plain event first and then the event with the reason, which is
        // GracefulClose here.
        Assert.Equal(new[] { "connect", "disconnect", "GracefulClose" }, events);

        // With the service down the connect fails, and the status line is the error code, a dash
        // and the message, wrapped in red color tags.
        CloudService.isUp = false;
        scene.Bridge.Connect(EndpointData.AsRegion("eu"));
        Assert.Equal("<color=\"red\">ServerUnavailable - The service is down</color>\n", dialog.statusText.text);
    }

    [Fact]
    public void StatusLog_KeepsTheNewestLogLengthLines_AllWithZero_AndOnlyWarnsWithoutAField()
    {
        var scene = new DemoScene();
        var dialog = scene.AddDisconnectDialog();
        dialog.logLength = 2;
        dialog.AddStatusLog("one");
        dialog.AddStatusLog("two");
        dialog.AddStatusLog("three");
        // With logLength 2, "one" is dropped when "three" arrives, so only the newest two lines
        // remain.
        Assert.Equal("two\nthree\n", dialog.statusText.text);

        // Zero means no limit, so all three lines remain.
        dialog.logLength = 0;
        dialog.AddStatusLog("four");
        Assert.Equal("two\nthree\nfour\n", dialog.statusText.text);

        // Without a status field the line is not stored; a warning goes to the console instead.
        dialog.statusText = null;
        Assert.Contains("Warning: Tried to set status log", Console(() => dialog.AddStatusLog("five")));
    }

    [Fact]
    public void Reload_MovesTheDialogsToTheNewBridge_AndADestroyedDialogHearsNothing()
    {
        var scene = new DemoScene();
        var dialog = scene.AddDisconnectDialog();
        var connects = 0;
        dialog.onConnect.AddListener(() => connects++);
        Engine.Frame();
        var old = scene.Bridge;

        scene.loader.Reload();
        // On reload the dialog logs the unloading of the old bridge, with the bridge's name in
        // bold red.
        Assert.Contains("[<color=\"red\"><b>CoherenceBridge (Coherence.Toolkit.CoherenceMonoBridge)</b></color>] Unloading..", dialog.statusText.text);
        Assert.NotSame(old, scene.Bridge);
        // Events from the old bridge are expected to reach nobody, and events from the new bridge
        // to reach the dialog.
        old.onConnected.Invoke(default);
        Assert.Equal(0, connects);
        scene.Bridge.Connect(EndpointData.AsRegion("eu"));
        Assert.Equal(1, connects);

        UnityEngine.Object.Destroy(dialog.gameObject);
        // Unity's == reports a destroyed object as null even though the C# reference still exists.
        Assert.True(dialog == null);
        scene.Bridge.onConnected.Invoke(default);
        Assert.Equal(1, connects);
    }

    [Fact]
    public void Dialog_DragsByDeltaOverSmooth_TakesNoClicksMeanwhile_SelectsDefault_AndFindsTheHub()
    {
        var scene = new DemoScene();
        var dialog = scene.AddDisconnectDialog();
        dialog.dragSmooth = 4f;
        // A delta of (8, -4) divided by dragSmooth 4 moves the dialog by (2, -1).
        var pointer = new PointerEventData(EventSystem.current) { delta = new Vector2(8, -4) };
        ((IBeginDragHandler)dialog).OnBeginDrag(pointer);
        // Clicks are blocked while the drag lasts and restored when it ends.
        Assert.False(dialog.canvasGroup.blocksRaycasts);
        ((IDragHandler)dialog).OnDrag(pointer);
        Assert.Equal(new Vector3(2, -1, 0), dialog.transform.position);
        ((IEndDragHandler)dialog).OnEndDrag(pointer);
        Assert.True(dialog.canvasGroup.blocksRaycasts);

        dialog.defaultSelection = dialog.disconnectButton.gameObject;
        // Turning the dialog off and on again enables it once more, and the test expects
        // defaultSelection to become the selected object.
        dialog.gameObject.SetActive(false);
        dialog.gameObject.SetActive(true);
        Assert.Same(dialog.disconnectButton.gameObject, EventSystem.current.currentSelectedGameObject);

        dialog.ui = null;
        // SendMessage calls the dialog's Reset, which is expected to find the hub again after ui
        // was cleared.
        dialog.gameObject.SendMessage("Reset");
        Assert.Same(scene.ui, dialog.ui);
    }

    [Fact]
    public void StatsObject_LabelsMinMaxAverage_AndDrawsOneRow_IgnoringEmptyData_DestroyingTheOldRow()
    {
        new DemoScene();
        var stats = new GameObject("Stats").AddComponent<StatsObject>();
        stats.minValue = new GameObject().AddComponent<Text>();
        stats.maxValue = new GameObject().AddComponent<Text>();
        stats.averageValue = new GameObject().AddComponent<Text>();
        stats.material = new Material();
        // "N1" gives one decimal: 2 and 6 print as 2.0 and 6.0, and the average (2+6+4)/3 = 4
        // prints as 4.0.
        stats.formatString = "N1";

        stats.SetData(new List<float> { 2, 6, 4 });
        Assert.Equal(("2.0", "6.0", "4.0"), (stats.minValue.text, stats.maxValue.text, stats.averageValue.text));
        var texture = (Texture2D)stats.material.mainTexture;
        // Three values give a texture three pixels wide and one pixel high.
        Assert.Equal((3, 1), (texture.width, texture.height));
        // Pixel 2 holds the value 4, halfway between the minimum 2 and the maximum 6, and is
        // expected to be gray at 0.5.
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), texture.GetPixel(2, 0));

        // Empty data changes nothing and the old texture stays; the next non-empty data destroys
        // it, so it compares equal to null.
        stats.SetData(new List<float>());
        Assert.Same(texture, stats.material.mainTexture);
        stats.SetData(new List<float> { 1 });
        Assert.True(texture == null);
    }
}
