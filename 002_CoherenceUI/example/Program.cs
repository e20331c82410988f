/*
 * Runs the demo from start to end. With region "eu" registered, it builds the scene, adds the
 * rooms and disconnect dialogs, and prints the rooms dialog's events. It then creates and joins a
 * room, disconnects, refreshes the list, selects the listed room and joins it. Along the way it
 * prints the connection state and finally the status log. Engine.Frame after each step lets the
 * work driven by frames run.
 */
using System;
using System.Linq;
using Coherence.Common;
using UnityEngine;

// Plays the scene as the engine would: frames, and a player's clicks on the dialogs' buttons.
CloudService.regions.Add("eu");
var scene = new DemoScene();
var rooms = scene.AddRoomsDialog();
var disconnect = scene.AddDisconnectDialog();
rooms.onConnect.AddListener(() => Console.WriteLine("event: onConnect"));
rooms.onDisconnectWithReason.AddListener(reason => Console.WriteLine($"event: onDisconnect ({reason})"));
rooms.onAttemptConnection.AddListener(room => Console.WriteLine($"event: onAttemptConnection ({room?.Name ?? "new room"})"));
Engine.Frame();

rooms.nameInput.text = "Ada";
rooms.roomNameInputField.text = "Lobby";
rooms.roomLimitInputField.text = "4";
rooms.createAndJoinRoomButton.onClick.Invoke();
Engine.Frame();
Console.WriteLine($"connected: {scene.Bridge.clientConnection.IsConnected}");

disconnect.disconnectButton.onClick.Invoke();
rooms.refreshRoomsButton.onClick.Invoke();
Engine.Frame();
Console.WriteLine("rooms listed: " + string.Join(", ", rooms.Rooms.Select(r => $"{r.Name} ({r.ConnectedPlayers}/{r.PlayerLimit})")));

// GetComponentInChildren skips inactive objects by default, so the inactive template is passed
// over and a listed room's view is found.
var view = rooms.templateRoomView.transform.parent.GetComponentInChildren<Coherence.UI.ConnectDialogRoomView>();
view.SelectButton.onClick.Invoke();
rooms.joinRoomButton.onClick.Invoke();
Engine.Frame();
Console.WriteLine($"connected: {scene.Bridge.clientConnection.IsConnected}");
Console.WriteLine("status log:");
Console.Write(rooms.statusText.text);
