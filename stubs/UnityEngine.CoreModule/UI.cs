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
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin { get; set; }

        public Vector2 offsetMax { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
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

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>Fades what is drawn to the alpha over the duration, on the real-time or the game clock.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.FadeTo(alpha, duration, ignoreTimeScale);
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

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public int fillOrigin { get; set; }

        public float fillAmount { get; set; } = 1f;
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

namespace UnityEngine
{
    /// <summary>What a graphic is drawn with: here only its alpha, which a cross-fade moves over time.</summary>
    /// <summary>What a UI object draws with; its alpha fades over time.</summary>
    public class CanvasRenderer : Component
    {
        private float _from = 1f, _to = 1f, _start, _duration;
        private bool _realTime;

        public void SetAlpha(float alpha) => FadeTo(alpha, 0f, true);

        public float GetAlpha()
        {
            float elapsed = (_realTime ? Time.unscaledTime : Time.time) - _start;
            return _duration <= 0f ? _to : Mathf.Lerp(_from, _to, elapsed / _duration);
        }

        internal void FadeTo(float alpha, float duration, bool realTime)
        {
            _from = GetAlpha();
            _to = alpha;
            _duration = duration;
            _realTime = realTime;
            _start = realTime ? Time.unscaledTime : Time.time;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        private UnityEngine.Material _fontMaterial;

        public string text { get; set; } = "";

        /// <summary>This text's own copy of the font's material.</summary>
        public UnityEngine.Material fontMaterial
        {
            get => _fontMaterial ??= new UnityEngine.Material(UnityEngine.Shader.Find("TextMeshPro/Mobile/Distance Field"));
            set => _fontMaterial = value;
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetCharArray(char[] sourceText, int start, int length) => text = new string(sourceText, start, length);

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
