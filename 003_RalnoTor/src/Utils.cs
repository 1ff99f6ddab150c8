/*
 * Builds UI elements inside view controllers, either by cloning an existing component of the
 * parent (an image, a text or a named button template) or by creating fresh GameObjects that
 * borrow the parent's image sprite. Methods that need a template from the parent return null when
 * it has none, while the button builder throws if no template button is loaded. Clones are renamed
 * and have their layout, skew or listeners reset, so the caller's position and size take effect.
 */
using BeatSaberMarkupLanguage;
using static BeatSaberMarkupLanguage.Utilities;
using HMUI;
using IPA.Utilities;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalnoTor
{
    public static class Utils
    {
        public static ImageView CreateImage(ViewController parent, float x, float y, float width, float height)
        {
            // The first ImageView in the parent's hierarchy serves as the template; with none,
            // nothing is created.
            ImageView original = parent.GetComponentInChildren<ImageView>();
            if (original == null)
            {
                return null;
            }

            GameObject gameObject = UnityEngine.Object.Instantiate(original.gameObject);
            gameObject.name = "RalnoTorSongCover";
            // SetParent keeps the world transform here, so the scale is reset and the local
            // position overwritten afterwards.
            gameObject.transform.SetParent(parent.transform);
            gameObject.transform.localPosition = new Vector3(x, y, 0);
            gameObject.transform.localScale = Vector3.one;
            ImageView image = gameObject.GetComponent<ImageView>();
            image.color = Color.white;
            // The private _skew and _gradient fields are reset through IPA's SetField so the copy
            // draws as a plain, unskewed image.
            image.SetField("_skew", 0f);
            image.SetField("_gradient", false);
            image.rectTransform.sizeDelta = new Vector2(width, height);
            return image;
        }

        public static TextMeshProUGUI CreateText(string text, ViewController parent, float x, float y, float width, float height, float fontSize, Color color)
        {
            TextMeshProUGUI original = parent.GetComponentInChildren<TextMeshProUGUI>();
            if (original == null)
            {
                return null;
            }

            GameObject gameObject = UnityEngine.Object.Instantiate(original.gameObject);
            gameObject.name = "RalnoTorText";
            gameObject.layer = 5;
            // Placed beside the template under the template's parent, not directly under the view
            // controller.
            gameObject.transform.SetParent(original.gameObject.transform.parent);
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;
            TextMeshProUGUI tmp = gameObject.GetComponent<TextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.fontStyle = FontStyles.Italic;
            tmp.color = color;
            tmp.alignment = TextAlignmentOptions.Left;
            // Centre anchors make anchoredPosition (x, y) an offset from the parent's centre.
            tmp.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            tmp.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            tmp.rectTransform.sizeDelta = new Vector2(width, height);
            tmp.rectTransform.anchoredPosition = new Vector2(x, y);
            // Activated explicitly in case the cloned template was inactive.
            gameObject.SetActive(true);
            return tmp;
        }

        /// <summary>
        /// Creates a TextMeshPro from scratch rather than cloning one, so no template is needed and
        /// null is never returned.
        /// </summary>
        public static TextMeshPro CreatePrompt(Transform parent, Vector2 sizeDelta, string text)
        {
            GameObject gameObject = new GameObject("RalnoTorText") { layer = 5 };
            TextMeshPro textMesh = gameObject.AddComponent<TextMeshPro>();
            // Passing false keeps the new object's local values instead of preserving its world
            // position.
            textMesh.rectTransform.SetParent(parent, false);
            textMesh.text = text;
            textMesh.fontSize = 4;
            textMesh.color = Color.white;
            // Zero anchors and offsets pin the rect's anchor point to the parent's lower-left
            // corner; sizeDelta alone then sets its size.
            textMesh.rectTransform.anchorMin = Vector2.zero;
            textMesh.rectTransform.anchorMax = Vector2.zero;
            textMesh.rectTransform.offsetMin = Vector2.zero;
            textMesh.rectTransform.offsetMax = Vector2.zero;
            textMesh.rectTransform.sizeDelta = sizeDelta;
            textMesh.alignment = TextAlignmentOptions.Center;
            return textMesh;
        }

        private static void DestroyComponent<T>(GameObject gameObject) where T : Component
        {
            // Only the first component of type T is removed, and Object.Destroy takes effect at
            // the end of the frame.
            Component component = gameObject.GetComponent<T>();
            if (component != null)
            {
                UnityEngine.Object.Destroy(component);
            }
        }

        private static Button CreateButtonInternal(string name, string buttonText, ViewController parent, Vector2 anchoredPosition, Vector2 sizeDelta, UnityAction onClick, Sprite icon = null)
        {
            // Searches all loaded Buttons, inactive ones included, and takes the last one with
            // that name; Last throws when there is none.
            var buttonTemplate = Resources.FindObjectsOfTypeAll<Button>().Last(x => x.name == "PracticeButton");
            var button = UnityEngine.Object.Instantiate<Button>(buttonTemplate, parent.transform, false);
            var gameObject = button.gameObject;
            gameObject.layer = 5;
            // Removing the LayoutElement from the button and from its Content child stops layout
            // groups from applying the template's preferred sizes over the size set below.
            DestroyComponent<LayoutElement>(gameObject);
            DestroyComponent<UnityEngine.Animation>(gameObject);
            var content = button.gameObject.transform.Find("Content").gameObject;
            DestroyComponent<LayoutElement>(content);
            // RemoveAllListeners drops only the listeners added at runtime; the caller's action is
            // then attached when one is given.
            button.onClick.RemoveAllListeners();
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }

            RectTransform rect = button.transform as RectTransform;
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = anchoredPosition;
            rect.sizeDelta = sizeDelta;
            button.name = name;
            button.interactable = true;
            // Word wrapping is off, so long labels stay on one line.
            button.ToggleWordWrapping(false);
            button.SetButtonTextSize(2f);
            button.SetButtonText(buttonText);
            button.GetComponentInChildren<TextMeshProUGUI>().richText = true;
            return button;
        }

        public static ImageView CreateLevelMeter(ViewController parent, float x, float y)
        {
            ImageView original = parent.GetComponentInChildren<ImageView>();
            if (original == null)
            {
                return null;
            }

            GameObject holder = new GameObject("RalnoTorLevelMeter") { layer = 5 };
            holder.transform.SetParent(parent.transform);
            // The holder is scaled by 0.02, so its 500 by 250 rect measures 10 by 5 in the
            // parent's local units.
            holder.transform.localScale = Vector3.one * 0.02f;
            holder.transform.localPosition = new Vector3(x, y, 0);
            holder.AddComponent<RectTransform>().sizeDelta = new Vector2(500f, 250.0f);
            GameObject gameObject = new GameObject("RalnoTorLevelMeterImage") { layer = 5 };
            gameObject.transform.SetParent(holder.transform, false);
            ImageView image = gameObject.AddComponent<ImageView>();
            image.type = Image.Type.Sliced;
            image.sprite = original.sprite;
            image.material = ImageResources.NoGlowMat;
            // Halfway between white and gray at 0.9 alpha; of the template, only the sprite is
            // used.
            image.color = Color.Lerp(Color.white, Color.gray, 0.5f).ColorWithAlpha(0.9f);
            image.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
            // A zero sizeDelta makes the image fill its anchor box: 0.041 of 500 gives 20.5 wide
            // and the full 250 tall in holder units, about 0.41 by 5 in the parent.
            image.rectTransform.anchorMax = new Vector2(0.041f, 1f);
            image.rectTransform.sizeDelta = new Vector2(0f, 0f);
            return image;
        }

        public static ImageView CreateProgress(ViewController parent, float x, float y)
        {
            ImageView original = parent.GetComponentInChildren<ImageView>();
            if (original == null)
            {
                return null;
            }

            GameObject holder = new GameObject("RalnoTorSongProgress") { layer = 5 };
            holder.transform.SetParent(parent.transform);
            // At 0.1 scale the 80.2 by 100.2 holder spans 8.02 by 10.02 in the parent's units.
            holder.transform.localScale = Vector3.one * 0.1f;
            holder.transform.localPosition = new Vector3(x, y, 0);
            holder.AddComponent<RectTransform>().sizeDelta = new Vector2(80.2f, 100.2f);
            GameObject gameObject = new GameObject("RalnoTorSongProgressImage") { layer = 5 };
            gameObject.transform.SetParent(holder.transform, false);
            ImageView image = gameObject.AddComponent<ImageView>();
            image.type = Image.Type.Sliced;
            image.sprite = original.sprite;
            image.material = ImageResources.NoGlowMat;
            image.color = Color.white;
            image.rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
            // An anchorMax x of 0 gives the bar zero width until its anchors are changed; its
            // height is 3% of 100.2, about 3.0 holder units.
            image.rectTransform.anchorMax = new Vector2(0.0f, 0.03f);
            image.rectTransform.sizeDelta = new Vector2(0f, 0f);
            return image;
        }

        public delegate void OnButtonClick();
        public static Button CreateButton(string buttonText, ViewController parent, float x, float y, float width, float height, OnButtonClick onButtonClick)
        {
            // Declared before the call so the click delegate can capture it; the delegate runs
            // only on a click, after the assignment has completed.
            Button button = null;
            button = CreateButtonInternal("RalnoTorButton", buttonText, parent, new Vector2(x, y), new Vector2(width, height), delegate ()
            {
                // Disabling around the synchronous handler keeps the button non-interactable
                // exactly while the call runs.
                button.interactable = false;
                onButtonClick();
                button.interactable = true;
            });
            return button;
        }
    }
}
