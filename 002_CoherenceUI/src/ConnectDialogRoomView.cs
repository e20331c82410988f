/*
 * A room list entry that exposes its name text, player count text, select button and background
 * image, together with its selected and default colours and the RoomData it shows.
 */
using Coherence.Runtime;
using Coherence.Simulator;
using UnityEngine;
using UnityEngine.UI;

namespace Coherence.UI
{
    public partial class ConnectDialogRoomView : MonoBehaviour
    {
        public UnityEngine.UI.Text RoomName => roomName;
        public UnityEngine.UI.Text PlayersNumberText => playersNumberText;
        public UnityEngine.UI.Button SelectButton => selectButton;
        public UnityEngine.UI.Image BackgroundImage => backgroundImage;

        public Color SelectedColor;
        public Color DefaultColor;
        public RoomData RoomData;
    }
}
