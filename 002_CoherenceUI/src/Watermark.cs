/*
 * Holds references to the UI, version info, a canvas group, an info label and labels for the
 * dialogs, with no behaviour here.
 */
using Coherence.Common;
using Coherence.Core;
using Coherence.Runtime;
using Coherence.Toolkit;
using UnityEngine;
using UnityEngine.UI;

namespace Coherence.UI
{
    public class Watermark : MonoBehaviour
    {
        public UI ui;
        public VersionInfo versionInfo;
        public CanvasGroup canvasGroup;
        public Text infoLabel;
        public Text[] dialogInfoLabels;
    }
}
