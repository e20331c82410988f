/*
 * Keeps the list state of the rooms dialog: the fetched rooms, one view instantiated per room, and
 * the selected view. Assigning availableRooms destroys the old views, builds new ones from the
 * template and restores the selection by qualified name. A refresh therefore keeps the player's
 * choice as long as that room is still listed. InvalidConnectEvent carries the room, the endpoint
 * and the exception of a failed connect.
 */
using System.Collections.Generic;
using System.Threading;
using Coherence.Connection;
using Coherence.Runtime;
using UnityEngine.Events;

namespace Coherence.UI
{
    public class InvalidConnectEvent : UnityEvent<RoomData, EndpointData, ConnectionException>
    {
    }

    public partial class RoomsConnectDialog
    {
        private readonly List<ConnectDialogRoomView> roomViews = new List<ConnectDialogRoomView>();
        private List<RoomData> availableRoomList = new List<RoomData>();
        private ConnectDialogRoomView selectedRoomView;
        private float lastRefreshTime;
        private CancellationTokenSource roomLoopTokenSource = new CancellationTokenSource();

        private Coherence.Runtime.Rooms rooms => loadedBridge.clientConnection.Rooms;

        /// <summary>Setting the rooms lists them, one view each, and keeps the selected room selected.</summary>
        private List<RoomData> availableRooms
        {
            get => availableRoomList;
            set
            {
                // The name is captured before the old views are destroyed, because the selection
                // is matched again by QualifiedName afterwards.
                var selected = SelectedRoom?.QualifiedName;
                availableRoomList = value;
                roomViews.ForEach(view => Destroy(view.gameObject));
                roomViews.Clear();
                foreach (var room in value)
                {
                    var view = Instantiate(templateRoomView, templateRoomView.transform.parent);
                    view.gameObject.SetActive(true);
                    view.RoomData = room;
                    view.RoomName.text = room.Name;
                    view.PlayersNumberText.text = $"{room.ConnectedPlayers}/{room.PlayerLimit}";
                    // The lambda captures this iteration's view, so each button selects its own
                    // room.
                    view.SelectButton.onClick.AddListener(() => SelectRoomView(view));
                    roomViews.Add(view);
                }

                // If the room is no longer listed, Find returns null and the selection is cleared.
                // For example, a selected "eu/b" that is still listed gets its new view selected.
                SelectRoomView(selected == null ? null : roomViews.Find(view => view.RoomData.QualifiedName == selected));
            }
        }

        public bool IsAnyRoomSelected() => selectedRoomView != null;

        private void SelectRoomView(ConnectDialogRoomView selected)
        {
            selectedRoomView = selected;
            // The selected view gets SelectedColor and every other view gets DefaultColor; with
            // null, all views show the default color.
            roomViews.ForEach(view => view.BackgroundImage.color = view == selected ? view.SelectedColor : view.DefaultColor);
        }

        protected void OnInvalidConnect(RoomData room, EndpointData endpoint, ConnectionException exception)
        {
            onInvalidConnect?.Invoke(room, endpoint, exception);
        }
    }
}
