/*
 * The base for connection dialogs. It subscribes to the loaded bridge's connect, error and
 * disconnect events, hides itself on connect and shows itself on disconnect. When the scene loader
 * loads a new bridge it moves its subscriptions over. Errors and loader events are added to a
 * status log kept in an InputField and trimmed to logLength lines. Start reads ui.loader.Loaded,
 * so ui must be assigned before Start runs.
 */
using System;
using Coherence.Connection;
using Coherence.Simulator;
using Coherence.Toolkit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Coherence.UI
{
    public partial class NetworkDialog : Dialog
    {
        public UnityEvent onConnect;
        public UnityEvent onDisconnect;
        public UnityEvent<ConnectionCloseReason> onDisconnectWithReason;

        public InputField nameInput;
        public InputField statusText;
        public GameObject screenFade;
        public CoherenceMonoBridge monoBridge;

        [Tooltip("set logLength to 0 to make all logs persist.")]
        public int logLength;

        /// <summary>
        /// The bridge whose events are currently subscribed. It is replaced in OnLoaded.
        /// </summary>
        protected CoherenceMonoBridge loadedBridge;

        protected readonly Coherence.Log.Logger logger = Log.Debug.CreateLogger<NetworkDialog>();

        protected virtual void Start()
        {
            loadedBridge = ui.loader.Loaded.monoBridge;
            // Overwrites any monoBridge set in the inspector with the loaded bridge.
            monoBridge = loadedBridge; 

            loadedBridge.onConnected.AddListener(OnConnect);
            loadedBridge.onConnectionError.AddListener(OnConnectionError);
            loadedBridge.onDisconnected.AddListener(OnDisconnect);

            // add callbacks
            ui.loader.onLoaded.AddListener(OnLoaded);
            ui.loader.onBeforeUnload.AddListener(OnBeforeUnload);

            // Starts hidden. The dialog appears only when a disconnect happens or when a subclass
            // shows it.
            Hide();
        }

        protected void OnConnect(ClientID _)
        {
            Hide();
            onConnect?.Invoke();
        }

        protected void OnDisconnect(ConnectionCloseReason reason)
        {
            Debug.LogWarning($"Disconnected. Reason: {reason}");
            // Shown on disconnect so the user can connect again from the dialog.
            Show();
            onDisconnect?.Invoke();
            onDisconnectWithReason?.Invoke(reason);
        }

        protected virtual void PrintError(string message, Exception exception = null)
        {
            Debug.LogError($"Connection Error: {message}");

            if (exception != null)
            {
                Debug.LogException(exception);
            }

            // The message is wrapped in rich-text colour tags, so it shows red only if the field
            // renders rich text.
            AddStatusLog($"<color=\"red\">{message}</color>");
        }

        protected virtual void OnConnectionError(ConnectionException exception)
        {
            PrintError($"{exception.Code} - {exception.Reason}", exception);
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribes only from the bridge held at this moment.
            if (loadedBridge != null)
            {
                loadedBridge.onConnected.RemoveListener(OnConnect);
                loadedBridge.onConnectionError.RemoveListener(OnConnectionError);
                loadedBridge.onDisconnected.RemoveListener(OnDisconnect);
            }
        }

        protected void OnLoaded(CoherenceMonoBridge bridge)
        {
            loadedBridge = bridge;
            loadedBridge.onConnected.AddListener(OnConnect);
            loadedBridge.onConnectionError.AddListener(OnConnectionError);
            loadedBridge.onDisconnected.AddListener(OnDisconnect);
        }

        protected void OnBeforeUnload(CoherenceMonoBridge bridge)
        {
            // Removes listeners from loadedBridge, not from the bridge parameter. The parameter
            // appears only in the log text.
            loadedBridge.onConnected.RemoveListener(OnConnect);
            loadedBridge.onConnectionError.RemoveListener(OnConnectionError);
            loadedBridge.onDisconnected.RemoveListener(OnDisconnect);
            AddStatusLog($"[<color=\"red\"><b>{bridge}</b></color>] Unloading..");
        }

        public void AddStatusLog(string log)
        {
            if (statusText == null)
            {
                Debug.LogWarning("Tried to set status log, but status text field was not assigned.", this);
                return;
            }

            // Every entry ends with a newline, so Split returns one trailing empty piece. That is
            // why the count below subtracts 1.
            statusText.text += $"{log}\n";

            if (logLength == 0)
            {
                return;
            }

            // Drops the oldest line, up to and including its first newline, until the log's line
            // count fits logLength.
            while (statusText.text.Split('\n').Length - 1 > logLength)
            {
                // With logLength 2, the text "a\nb\nc\n" splits into 4 pieces, which is 3 lines.
                // Removing through the first newline leaves "b\nc\n".
                statusText.text = statusText.text.Remove(0, statusText.text.IndexOf('\n') + 1);
            }
        }
    }
}
