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
            disconnectButton.onClick.AddListener(ButtonLogic);
        }

        /// <summary>
        /// Does nothing while the bridge has no client connection; the dialog only hides after a
        /// disconnect has been requested.
        /// </summary>
        void ButtonLogic()
        {
            bool hasReferenceHeld = loadedBridge.clientConnection != null;

            if (hasReferenceHeld)
            {
                loadedBridge.clientConnection.Disconnect();
                Hide();
            }
        }
    }
}
