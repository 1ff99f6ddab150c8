// Stand-in for Unity's UI (RectTransform, UnityEngine.UI) and TextMeshPro (TMPro) components, plain: they hold what is shown
// (text, colour, sprite, material) so that the mods and the tests can read it; nothing is drawn. A button's
// onClick is what a press runs.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);

        public void RemoveListener(UnityAction call) => _calls.Remove(call);

        public void RemoveAllListeners() => _calls.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in _calls.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine
{
    /// <summary>The place and size of a UI object within its parent's rectangle; it takes the place of the object's Transform.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin { get; set; }

        public Vector2 offsetMax { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public virtual Material material { get; set; }

        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>The stand-in's own: the player presses the button, which only a shown, interactable button takes.</summary>
        public void Press()
        {
            if (interactable && isActiveAndEnabled)
            {
                onClick.Invoke();
            }
        }

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";

        public float fontSize { get; set; } = 4f;

        public bool enableWordWrapping { get; set; } = true;

        public bool richText { get; set; } = true;

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TextOverflowModes overflowMode { get; set; }

        public UnityEngine.Vector4 margin { get; set; }

        public TMP_FontAsset font { get; set; }

        public UnityEngine.Material fontSharedMaterial { get; set; }
    }

    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
        public UnityEngine.Material material { get; set; }
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A text in the world rather than on a screen.</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Left,
        Center,
        Capline,
        CaplineLeft,
        MidlineLeft
    }
}
