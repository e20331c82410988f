namespace Coherence.UI
{
    public partial class NetworkDialog
    {
        /// <summary>Shows the dialog to the player and lets it take clicks.</summary>
        public override void Show()
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = canvasGroup.blocksRaycasts = true;
        }

        /// <summary>Hides the dialog from the player; it keeps running.</summary>
        public override void Hide()
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
        }

        /// <summary>A silent loading shows no screen fade.</summary>
        public void ShowLoading(bool silent)
        {
            if (screenFade != null) screenFade.SetActive(!silent);
        }

        public void HideLoading()
        {
            if (screenFade != null) screenFade.SetActive(false);
        }

        /// <summary>Cancels the actions started with the hub's token source, which it renews.</summary>
        public void CancelCancellableActions() => ui.CancelCancellableActions();
    }
}
