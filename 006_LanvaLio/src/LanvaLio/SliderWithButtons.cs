/*
 * Adds a BSML tag named "LanvaLio.slider-setting" whose object is a game settings row with its
 * value picker swapped for a slider with increment and decrement buttons. Register adds both the
 * tag and the handler that applies the tag's attributes, and Plugin's constructor calls it.
 * CreateObject clones a found settings controller, swaps in the slider clone, attaches
 * SliderWithButtonsSetting pointing at the slider and its buttons, then removes the cloned
 * controller component.
 */
using BeatSaberMarkupLanguage.Tags;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Components;
using PelviVik;
using UnityEngine;
using BeatSaberMarkupLanguage.Components.Settings;
using HMUI;
using System.Linq;
using UnityEngine.UI;
using TMPro;

namespace LanvaLio
{
    public class SliderWithButtons : BSMLTag
    {
        /// <summary>
        /// Templates are looked up only on the first CreateObject call and reused after; they are
        /// per tag instance.
        /// </summary>
        private FormattedFloatListSettingsValueController valueControllerTemplate;
        private CustomFormatRangeValuesSlider sliderTemplate;
        public static void Register()
        {
            UI.RegisterTag(new SliderWithButtons());
            UI.RegisterTypeHandler(new SliderWithButtonsSettingHandler());
        }

        public override string[] Aliases => new[] { $"{Plugin.name}.slider-setting" };

        public override GameObject CreateObject(Transform parent)
        {
            if (valueControllerTemplate == null)
            {
                // First throws if no loaded object of this type is named VRRenderingScale.
                valueControllerTemplate = Resources.FindObjectsOfTypeAll<FormattedFloatListSettingsValueController>().First(x => x.name == "VRRenderingScale");
            }
            // Passing false keeps the template's local layout under the new parent.
            var component = GameObject.Instantiate(valueControllerTemplate, parent, false);
            component.name = "BSMLSliderSetting";
            var gameObject = component.gameObject;
            var sliderSetting = gameObject.AddComponent<SliderWithButtonsSetting>();
            // The setting component is added first; Destroy only takes effect later in the frame.
            GameObject.Destroy(gameObject.transform.Find("ValuePicker").gameObject);

            if (sliderTemplate == null)
            {
                // Matches only a slider whose parent object is named RotationX; First throws if
                // none is loaded.
                sliderTemplate = Resources.FindObjectsOfTypeAll<CustomFormatRangeValuesSlider>().First(x => x.transform.parent?.name == "RotationX");
            }
            var stepperSlider = GameObject.Instantiate(sliderTemplate, gameObject.transform, false);
            stepperSlider.name = "BSMLSlider";

            sliderSetting.slider = stepperSlider;
            // The anchors below stretch the slider vertically along the row's right edge, pivot on
            // that edge, 40 units wide; a slider-width attribute later replaces that width.
            stepperSlider.GetComponentInChildren<TextMeshProUGUI>().enableWordWrapping = false;
            (sliderSetting.slider.transform as RectTransform).anchorMin = new Vector2(1f, 0f);
            (sliderSetting.slider.transform as RectTransform).anchorMax = new Vector2(1f, 1f);
            (sliderSetting.slider.transform as RectTransform).sizeDelta = new Vector2(40, 0);
            (sliderSetting.slider.transform as RectTransform).pivot = new Vector2(1f, 0.5f);
            (sliderSetting.slider.transform as RectTransform).anchoredPosition = new Vector2(0f, 0f);

            // If a child is missing, Find gives null and the button field stays null, which
            // interactable checks for.
            sliderSetting.incButton = stepperSlider.transform.Find("IncButton")?.gameObject.GetComponent<Button>();
            sliderSetting.decButton = stepperSlider.transform.Find("DecButton")?.gameObject.GetComponent<Button>();

            // Removes only the cloned controller component, keeping its GameObject and children
            // such as NameText.
            GameObject.Destroy(component);

            var nameText = gameObject.transform.Find("NameText").gameObject;
            var localized = ConfigureLocalizedText(nameText);

            var text = nameText.GetComponent<TextMeshProUGUI>();
            text.text = "Default Text";
            // Shrinks the value area by 6 from the template's size.
            sliderSetting.slider.valueSize = sliderSetting.slider.valueSize - 6f;
            gameObject.SetActive(true);
            sliderSetting.slider.separatorSize = 1f;

            // Lists the label text and the localization component so BSML can apply the tag's
            // attributes to them too.
            var externalComponents = gameObject.AddComponent<ExternalComponents>().components;
            externalComponents.Add(text);
            externalComponents.Add(localized);

            gameObject.GetComponent<LayoutElement>().preferredWidth = 90;

            // Turns on the slider's private _enableDragging flag by name, so the string must match
            // that field.
            Reflection.SetField<TextSlider, bool>(sliderSetting.slider, "_enableDragging", true);

            return gameObject;
        }
    }
}
