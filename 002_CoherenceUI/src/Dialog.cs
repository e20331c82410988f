/*
 * A base class for draggable dialogs. Awake caches the RectTransform, OnEnable gives focus to
 * defaultSelection, and dragging moves the transform by the pointer delta divided by dragSmooth.
 * Raycasts are blocked off for the whole drag. Reset fills in ui from a root canvas among the
 * dialog's ancestors. Show, Hide, Update and OnDisable are empty hooks for subclasses.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Coherence.UI
{
    public class Dialog : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public UI ui;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Divides the pointer delta before it moves the dialog. With 100, a delta of (200, 100)
        /// moves the dialog by (2, 1).
        /// </summary>
        public float dragSmooth = 100f;

        protected bool isDestroyed
        {
            // Depends on Unity's overloaded equality, which reports a destroyed object as null.
            get { return gameObject == null; }
        }

        protected RectTransform rectTransform;

        public GameObject defaultSelection;

        protected virtual void Awake()
        {
            rectTransform = transform as RectTransform;
        }

        protected virtual void OnEnable()
        {
            if (defaultSelection != null)
            {
                // Needs an active EventSystem in the scene, since EventSystem.current is used
                // without a check.
                EventSystem.current.SetSelectedGameObject(defaultSelection);
            }
        }

        protected virtual void OnDisable()
        {

        }

        protected virtual void Update()
        {

        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // disable user interactivity while dragging
            canvasGroup.blocksRaycasts = false;
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            Vector2 delta = eventData.delta;
            delta /= dragSmooth;
            transform.position += (Vector3)delta;
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            canvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. If no matching
        /// canvas is found, ui keeps its previous value.
        /// </summary>
        protected virtual void Reset()
        {
            // 1) find toplevel canvas
            Transform parentTransform = transform.parent;

            while (parentTransform)
            {
                var canvas = parentTransform.GetComponent<Canvas>();
                // Non-root canvases are skipped, and the walk carries on toward the top of the
                // hierarchy.
                if (canvas && canvas.isRootCanvas)
                {
                    // 2) find UI script
                    var manager = canvas.GetComponentInChildren<UI>();
                    if (manager)
                    {
                        // 3) set reference to UI script
                        ui = manager;
                        break;
                    }
                }
                parentTransform = parentTransform.parent;
            }
        }

        public virtual void Show()
        {

        }

        public virtual void Hide()
        {

        }
    }
}
