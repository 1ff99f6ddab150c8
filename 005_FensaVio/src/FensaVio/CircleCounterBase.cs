/*
 * Builds a flat world-space HUD widget out of stacked images and texts under the game's HUD
 * container. The stack is a grey background ring, a white fill ring, a narrow cursor wedge, a
 * horizontal bar, and two pairs of texts above and below the bar. Start creates the layers in a
 * fixed order, because every later layer is parented to the canvas object made first. After a
 * real-time delay the first text pair fades out while the second pair fades in at the same
 * positions, and a shared counter records when all fades have ended. Subclasses fill in the texts
 * and drive the rings through SetPosition and the color setters.
 */
using System;
using System.Collections;
using System.Linq;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0709
#pragma warning disable CS0649

namespace FensaVio
{
    public class CircleCounterBase : MonoBehaviour
    {
        // layers start from left to right

        // layer 0, parent gameobject;
        protected GameObject _parent;
        /// <summary>
        /// Name of a HUD object to place the widget relative to. CreateParent searches for it
        /// anywhere under the HUD controller, so it must be set before Start runs.
        /// </summary>
        public string anchor { get { return _anchor; } set { _anchor = value; } }
        private string _anchor = string.Empty;
        /// <summary>
        /// Read only once, in CreateParent, where it is either the absolute world position or a
        /// displacement from the anchor's position, so changing it later has no effect.
        /// </summary>
        public Vector3 offset { get; set; } = Vector3.zero;

        // layer 1, background circle
        protected ImageView _bgCircle;

        // layer 2, foreground circle
        protected ImageView _fgCircle;

        // layer 3, cursor

        protected ImageView _cursor;
        /// <summary>
        /// Cached cursor transform, rotated by SetCursorPosition.
        /// </summary>
        protected Transform _cursorTransform;

        // layer 4, horizontal line
        protected ImageView _bar;

        // layer 5, initial text
        protected TextMeshProUGUI _initialText1;
        protected TextMeshProUGUI _initialText2;

        // layer 6, text
        protected TextMeshProUGUI _text1;
        protected TextMeshProUGUI _text2;

        // colors
        protected static readonly Color fgColor = Color.white.ColorWithAlpha(1f);
        protected static readonly Color bgColor = Color.gray.ColorWithAlpha(0.5f);
        protected static readonly float glowAlpha = 0.75f;
        /// <summary>
        /// Width of the cursor wedge in degrees. CreateCursor turns it into a fill fraction, and
        /// SetCursorPosition uses half of it to center the wedge.
        /// </summary>
        protected static readonly float cursorWidth = 4;

        // text constants
        protected static readonly float TextScale = 0.008f;
        /// <summary>
        /// Applied on top of TextScale for the initial texts, giving 0.008 × 0.9 = 0.0072.
        /// </summary>
        protected static readonly float InitialTextScale = 0.9f;
        protected static readonly float TextUpOffset = 0.15f;
        protected static readonly float TextDownOffset = 0.19f;
        /// <summary>
        /// Seconds of real time before the initial texts fade out and the value texts fade in; each
        /// fade then lasts TextCrossFadeAlphaDuration.
        /// </summary>
        protected static readonly float TextCrossFadeAlphaDelay = 2f;
        protected static readonly float TextCrossFadeAlphaDuration = 0.5f;

        /// <summary>
        /// Number of cross-fade coroutines still waiting or fading; _crossFadeFinished becomes true
        /// when a coroutine ends with this at zero.
        /// </summary>
        protected int _crossFadeCount;
        protected bool _crossFadeFinished;

        // several classes derived for this
        protected virtual void Start()
        {
            // With this setting on, nothing is built and every layer field stays null.
            if (!BeatSaberSettings.noTextsAndHuds)
            {
                // The parent must come first because every later Create method attaches to
                // _parent.transform; sibling order also sets UI drawing order, so later layers
                // draw over earlier ones.
                CreateParent();
                CreateBgImage();
                CreateFgImage();
                CreateCursor();
                CreateBar();
                CreateInitialText1();
                CreateInitialText2();
                CreateText1();
                CreateText2();
            }
        }


        /// <summary>
        /// Depth-first search that tests each child and then its whole subtree before moving to the
        /// next sibling, so the first match in that order wins. It returns null for a null parent,
        /// an empty name or no match, and never tests the parent itself.
        /// </summary>
        protected static Transform FindGameObject(Transform parent, string name)
        {
            if (parent == null || name == string.Empty)
            {
                return null;
            }
            foreach (Transform child in parent)
            {
                if (child.name == name)
                {
                    return child;
                }
                Transform result = FindGameObject(child, name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        protected virtual GameObject CreateParent()
        {
            // Named after the runtime type, so each subclass gets its own distinctly named canvas.
            _parent = CreateCanvasGO(GetType().Name);
            // Prefers the HUD's Container child and keeps the world position. Otherwise it
            // attaches straight to the HUD controller without keeping it, or to the scene root if
            // the controller is null.
            Transform parent = BeatSaberObjects.coreGameHUDController?.transform.Find("Container");
            if (parent != null)
            {
                _parent.transform.SetParent(parent, true);
            }
            else
            {
                _parent.transform.SetParent(BeatSaberObjects.coreGameHUDController ?.transform, false);
            }

            // With no anchor, or "(ROOT)", the offset is used as an absolute world position.
            if (anchor == string.Empty || anchor == "(ROOT)")
            {
                _parent.transform.position = offset;
            }
            else
            {
                Transform anchorGO = FindGameObject(BeatSaberObjects.coreGameHUDController?.transform, anchor);
                if (anchorGO != null)
                {
                    _parent.transform.position = anchorGO.position + offset;
                }
                else
                {
                    Plugin.LogDebug($"{anchor} not found");
                    // An unknown anchor hides the whole widget; the layers below are still created
                    // under the inactive parent.
                    _parent.SetActive(false);
                }
            }
            return _parent;
        }

        protected virtual ImageView CreateBgImage()
        {
            _bgCircle = CreateCircle("BG", _parent.transform);
            _bgCircle.color = bgColor;
            return _bgCircle;
        }

        protected virtual ImageView CreateFgImage()
        {
            _fgCircle = CreateCircle("FG", _parent.transform);
            _fgCircle.color = fgColor;
            // Starts half full until a subclass calls SetFillPosition.
            _fgCircle.fillAmount = 0.5f;
            return _fgCircle;
        }

        protected virtual ImageView CreateCursor()
        {
            _cursor = CreateCircle("Cursor", _parent.transform);
            _cursorTransform = _cursor.transform;
            _cursor.color = fgColor;
            // 4 / 360 ≈ 0.011 of the ring, a 4-degree wedge that stays hidden until a subclass
            // enables it.
            _cursor.fillAmount = cursorWidth / 360;
            _cursor.material = BeatSaberObjects.uiGlow;
            _cursor.enabled = false;
            return _cursor;
        }

        protected virtual ImageView CreateBar()
        {
            _bar = CreateLine("Bar", _parent.transform);
            _bar.color = fgColor;
            return _bar;
        }

        protected static GameObject CreateCanvasGO(string name)
        {
            GameObject newGO = new GameObject(name);
            newGO.layer = PluginConfig.instance.uiLayer;

            Canvas canvas = newGO.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;

            CurvedCanvasSettings canvasSettings = newGO.AddComponent<CurvedCanvasSettings>();
            canvasSettings.SetRadius(0);

            return newGO;
        }

        /// <summary>
        /// Makes a 1×1 unit filled image whose radial fill starts at the top, so a fillAmount of
        /// 0.25 shows a quarter ring starting from twelve o'clock.
        /// </summary>
        protected static ImageView CreateCircle(string name, Transform parent)
        {
            GameObject circleGO = new GameObject(name);
            circleGO.layer = PluginConfig.instance.uiLayer;
            circleGO.transform.SetParent(parent, false);

            ImageView circleImage = circleGO.AddComponent<ImageView>();
            circleImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1);
            circleImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1);
            circleImage.material = BeatSaberObjects.uiNoGlow;
            circleImage.sprite = BeatSaberObjects.multiplierProgressImageSprite;
            circleImage.type = Image.Type.Filled;
            circleImage.fillMethod = Image.FillMethod.Radial360;
            circleImage.fillOrigin = 2; // top
            circleImage.color = Color.white;
            circleImage.fillAmount = 1;

            return circleImage;
        }

        /// <summary>
        /// Makes a 0.7 × 0.02 unit strip that fills horizontally and uses the same non-glowing
        /// material as the circles.
        /// </summary>
        protected static ImageView CreateLine(string name, Transform parent)
        {
            GameObject lineGO = new GameObject(name);
            lineGO.layer = PluginConfig.instance.uiLayer;
            lineGO.transform.SetParent(parent, false);

            ImageView lineImage = lineGO.AddComponent<ImageView>();
            lineImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0.7f);
            lineImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.02f);
            lineImage.material = BeatSaberObjects.uiNoGlow;
            lineImage.sprite = BeatSaberObjects.energyBarSprite;
            lineImage.type = Image.Type.Filled;
            lineImage.fillMethod = Image.FillMethod.Horizontal;
            lineImage.color = Color.white;
            lineImage.fillAmount = 1;

            return lineImage;
        }

        /// <summary>
        /// The object is kept inactive while the text component is added and laid out, and
        /// activated at the end. Anchoring at the parent's center makes anchoredPosition an offset
        /// from the ring's middle; the Vector3 values callers pass are converted to Vector2, which
        /// drops z.
        /// </summary>
        protected static TextMeshProUGUI CreateText(string name, RectTransform parent, Vector2 anchoredPosition)
        {
            GameObject go = new GameObject(name);
            go.layer = PluginConfig.instance.uiLayer;
            go.SetActive(false);
            go.transform.localScale = Vector3.one * TextScale;

            CurvedTextMeshPro text = go.AddComponent<CurvedTextMeshPro>();
            text.rectTransform.SetParent(parent, false);

            text.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            text.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            text.rectTransform.sizeDelta = new Vector2(1f, 1f);
            text.rectTransform.anchoredPosition = anchoredPosition;

            text.alignment = TextAlignmentOptions.Center;
            text.fontSize = 36;
            text.color = Color.white;
            go.SetActive(true);
            return text;
        }

        protected virtual TextMeshProUGUI CreateInitialText1()
        {
            // Shown at full alpha, then faded to 0 once TextCrossFadeAlphaDelay has passed.
            _initialText1 = CreateText("InitialText1", (RectTransform)_parent.transform, Vector3.up * TextUpOffset);
            _initialText1.color = fgColor;
            _initialText1.transform.localScale *= InitialTextScale;
            StartCoroutine(DelayedCrossFadeAlphaCoroutine(_initialText1, 0f, TextCrossFadeAlphaDelay));
            return _initialText1;
        }

        protected virtual TextMeshProUGUI CreateInitialText2()
        {
            _initialText2 = CreateText("InitialText2", (RectTransform)_parent.transform, Vector3.down * TextDownOffset);
            _initialText2.color = fgColor;
            _initialText2.transform.localScale *= InitialTextScale;
            StartCoroutine(DelayedCrossFadeAlphaCoroutine(_initialText2, 0f, TextCrossFadeAlphaDelay));
            return _initialText2;
        }

        protected virtual TextMeshProUGUI CreateText1()
        {
            _text1 = CreateText("Text1", (RectTransform)_parent.transform, Vector3.up * TextUpOffset);
            _text1.color = fgColor;
            // Starts invisible and fades in at the spot the matching initial text vacates, so each
            // label is replaced by its value.
            _text1.canvasRenderer.SetAlpha(0f);
            StartCoroutine(DelayedCrossFadeAlphaCoroutine(_text1, 1f, TextCrossFadeAlphaDelay));
            return _text1;
        }

        protected virtual TextMeshProUGUI CreateText2()
        {
            _text2 = CreateText("Text2", (RectTransform)_parent.transform, Vector3.down * TextDownOffset);
            _text2.color = fgColor;
            _text2.canvasRenderer.SetAlpha(0f);
            StartCoroutine(DelayedCrossFadeAlphaCoroutine(_text2, 1f, TextCrossFadeAlphaDelay));
            return _text2;
        }

        /// <summary>
        /// Only an active text is counted and faded; an inactive one ends at once but still updates
        /// _crossFadeFinished. Waits use unscaled time and the fade ignores time scale, so pausing
        /// the game does not stall them. Example: four texts started together raise the count to 4,
        /// it returns to 0 about 2.5 s later, and the last coroutine to finish sets the flag to
        /// true.
        /// </summary>
        protected IEnumerator DelayedCrossFadeAlphaCoroutine(TMP_Text tmp, float alpha, float time)
        {
            if (tmp.isActiveAndEnabled)
            {
                _crossFadeCount++;
                yield return new WaitForSecondsRealtime(time);
                tmp.CrossFadeAlpha(alpha, TextCrossFadeAlphaDuration, true);
                yield return new WaitForSecondsRealtime(TextCrossFadeAlphaDuration);
                _crossFadeCount--;
            }
            _crossFadeFinished = _crossFadeCount == 0;
        }

        /// <summary>
        /// Same sequence for images, sharing the same counter and flag.
        /// </summary>
        protected IEnumerator DelayedCrossFadeAlphaCoroutine(ImageView image, float alpha, float time)
        {
            if (image.isActiveAndEnabled)
            {
                _crossFadeCount++;
                yield return new WaitForSecondsRealtime(time);
                image.CrossFadeAlpha(alpha, TextCrossFadeAlphaDuration, true);
                yield return new WaitForSecondsRealtime(TextCrossFadeAlphaDuration);
                _crossFadeCount--;
            }
            _crossFadeFinished = _crossFadeCount == 0;
        }

        public void SetCursorPosition(float position)
        {
            // Rotates clockwise by position × 360 degrees, plus half the wedge width so the
            // 4-degree wedge straddles the fill edge; for example, position 0.25 gives −90 + 2 =
            // −88 degrees.
            _cursorTransform.localEulerAngles = new Vector3(0, 0, position * -360 + cursorWidth / 2);
        }

        public void SetFillPosition(float position)
        {
            // Image clamps fillAmount to 0..1, so out-of-range positions show an empty or full
            // ring.
            if (_fgCircle.fillAmount != position)
            {
                _fgCircle.fillAmount = position;
            }
        }

        /// <summary>
        /// Moves the fill and the cursor together, so the cursor sits on the fill edge.
        /// </summary>
        public void SetPosition(float position)
        {
            SetFillPosition(position);
            SetCursorPosition(position);
        }

        public void SetCursorColor(Color color)
        {
            if (_cursor.color != color)
            {
                _cursor.color = color;
            }
        }

        public void SetFillColor(Color color)
        {
            if (_fgCircle.color != color)
            {
                _fgCircle.color = color;
            }
        }
    }
}
