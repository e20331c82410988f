/*
 * A network dialog with a button that disconnects the loaded bridge's client connection and hides
 * the dialog. When the connection is null, the click does nothing.
 */
using System;
using Coherence.Connection;
using Object = UnityEngine.Object;
using Coherence.Simulator;
using UnityEngine;
using UnityEngine.UI;

namespace Coherence.UI
{
    public class DisconnectDialog : NetworkDialog
    {
        public Button disconnectButton;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            // Hooked up after base.Start, which is where loadedBridge is assigned.
            disconnectButton.onClick.AddListener(Disconnect);
        }

        void Disconnect()
        {
            if (loadedBridge.clientConnection != null)
            {
                loadedBridge.clientConnection.Disconnect();
                Hide();
            }
        }
    }
}
