/*
 * Stand-in for Unity's UI module (Graphic, Image, Selectable, Button) and its EventSystem. A
 * Selectable works out its state from interactable and the EventSystem's selection and runs
 * DoStateTransition whenever either changes; the default transition tints the target graphic.
 * Explicit navigation is followed by FindSelectableOn*. Pointer hover and press are not modelled.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>
        /// The tint a Selectable's transition last applied, multiplied with color when drawn.
        /// </summary>
        public Color tint { get; private set; } = Color.white;

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            // The tint is stored at once, and duration, ignoreTimeScale and useAlpha are ignored;
            // Unity fades over the duration and keeps the current alpha when useAlpha is false.
            tint = targetColor;
        }
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool preserveAspect { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    public struct Navigation
    {
        public enum Mode
        {
            None,
            Horizontal,
            Vertical,
            Automatic,
            Explicit
        }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private bool interactableValue = true;
        private ColorBlock colorsValue = ColorBlock.defaultColorBlock;

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        public bool interactable
        {
            get => interactableValue;
            set { interactableValue = value; Refresh(); }
        }

        public ColorBlock colors
        {
            get => colorsValue;
            set { colorsValue = value; Refresh(); }
        }

        public Navigation navigation { get; set; }
        public Graphic targetGraphic { get; set; }

        protected SelectionState currentSelectionState => !IsInteractable() ? SelectionState.Disabled
            : EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject
                ? SelectionState.Selected : SelectionState.Normal;

        public bool IsInteractable()
        {
            // Only the own flag counts here, whereas Unity also makes a Selectable
            // non-interactable under a parent CanvasGroup whose interactable is off.
            return interactableValue;
        }

        public Selectable FindSelectableOnLeft() => Explicit(navigation.selectOnLeft);
        public Selectable FindSelectableOnRight() => Explicit(navigation.selectOnRight);
        public Selectable FindSelectableOnUp() => Explicit(navigation.selectOnUp);
        public Selectable FindSelectableOnDown() => Explicit(navigation.selectOnDown);

        private Selectable Explicit(Selectable target)
        {
            // Modes other than Explicit give null here, whereas Unity searches for the nearest
            // selectable in Automatic, Horizontal and Vertical modes.
            return navigation.mode == Navigation.Mode.Explicit ? target : null;
        }

        internal void Refresh()
        {
            DoStateTransition(currentSelectionState, true);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            Color tint = state == SelectionState.Disabled ? colorsValue.disabledColor
                : state == SelectionState.Selected ? colorsValue.selectedColor
                : state == SelectionState.Highlighted ? colorsValue.highlightedColor
                : state == SelectionState.Pressed ? colorsValue.pressedColor : colorsValue.normalColor;
            targetGraphic?.CrossFadeColor(tint * colorsValue.colorMultiplier, instant ? 0f : colorsValue.fadeDuration, true, true);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// A click or submit: runs onClick only while the button is active and interactable.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        /// <summary>
        /// Moves the selection and lets the old and new selectables update their state.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            GameObject previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            // The selectables are refreshed directly, with no OnDeselect or OnSelect events, and
            // selecting the object that is already selected still refreshes it; Unity does nothing
            // in that case.
            if (previous != null) previous.GetComponent<UI.Selectable>()?.Refresh();
            if (selected != null) selected.GetComponent<UI.Selectable>()?.Refresh();
        }

        private void Awake()
        {
            current = this;
        }

        private void OnDestroy()
        {
            if (current == this) current = null;
        }
    }
}
