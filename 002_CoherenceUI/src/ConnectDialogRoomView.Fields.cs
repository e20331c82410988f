/*
 * The widgets of one room view, wired on the template by the scene.
 */
using UnityEngine.UI;

namespace Coherence.UI
{
    public partial class ConnectDialogRoomView
    {
        public Text roomName;
        public Text playersNumberText;
        public Button selectButton;
        public Image backgroundImage;
    }
}
