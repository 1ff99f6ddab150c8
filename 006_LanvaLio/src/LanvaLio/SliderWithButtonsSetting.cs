/*
 * Binds a slider row from SliderWithButtons to a BSML value. ReceiveValue loads the bound value
 * into the slider; each later slider change refreshes the label, writes back through ApplyValue
 * and, if updateOnChange is set, raises onChange. With isInt, every write, event and label uses
 * the rounded integer. SliderWithButtonsSettingHandler fills range, step, isInt, digits and width
 * from tag attributes, and Setup builds the step count from those values, so they must be in place
 * before Setup runs.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components.Settings;
using HMUI;
using IPA.Utilities;
using System.Collections;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using BeatSaberMarkupLanguage.TypeHandlers;
using BeatSaberMarkupLanguage.Parser;
using BeatSaberMarkupLanguage;

namespace LanvaLio
{
    public class SliderWithButtonsSetting : GenericSliderSetting
    {
        /// <summary>
        /// Used as the "N" format precision when no formatter is set, e.g. 2 turns 1.5 into "1.50".
        /// </summary>
        public int decimalDigits = 2;
        /// <summary>
        /// Step size dividing the range in Setup.
        /// </summary>
        public float increments = 1f;
        public Button incButton;
        public Button decButton;
        public bool isInt = false;

        /// <summary>
        /// The setter updates slider and label directly and does not call ApplyValue itself.
        /// </summary>
        public float Value
        {
            get => slider.value;
            set
            {
                slider.value = value;
                text.text = TextForValue(value);
            }
        }

        public override void Setup()
        {
            text = slider.GetComponentInChildren<TextMeshProUGUI>();
            // Math.Round absorbs float error, e.g. range 0 to 2 with increments 0.2 gives 9.99...
            // rounded to 10, plus 1, so 11 steps.
            slider.numberOfSteps = (int)Math.Round((slider.maxValue - slider.minValue) / increments) + 1;

            ReceiveValue();
            // The coroutine starts here only on an active component; OnEnable starts it when the
            // object becomes active later.
            if (isActiveAndEnabled)
                StartCoroutine(waitFrame());
            // The handler is added after the first ReceiveValue, so it is not yet subscribed while
            // that value loads.
            slider.valueDidChangeEvent += SliderReceiveValue;
        }

        private void OnEnable()
        {
            StartCoroutine(waitFrame());
        }

        /// <summary>
        /// Waits 0.1 seconds and then a fixed update before rewriting the label from the slider's
        /// current value.
        /// </summary>
        private IEnumerator waitFrame()
        {
            yield return new WaitForSeconds(0.1f);
            yield return new WaitForFixedUpdate();
            text.text = TextForValue(slider.value);
        }

        /// <summary>
        /// Ignores the value argument and reads slider.value instead; onChange gets a boxed int
        /// when isInt, else a float.
        /// </summary>
        private void SliderReceiveValue(TextSlider sender, float value)
        {
            text.text = TextForValue(slider.value);
            ApplyValue();
            if (updateOnChange)
                onChange?.Invoke(isInt ? (object)(int)Math.Round(slider.value) : slider.value);
        }

        /// <summary>
        /// With isInt, 2.6 is stored as 3; nothing is written when no value is bound.
        /// </summary>
        public override void ApplyValue()
        {
            if (associatedValue != null)
            {
                if (isInt)
                    associatedValue.SetValue((int)Math.Round(slider.value));
                else
                    associatedValue.SetValue(slider.value);
            }
        }

        public override void ReceiveValue()
        {
            if (associatedValue != null)
            {
                // The casts unbox, so the bound value must be a boxed int when isInt and a boxed
                // float otherwise.
                slider.value = isInt ? (int)associatedValue.GetValue() : (float)associatedValue.GetValue();
            }
            text.text = TextForValue(slider.value);
        }

        /// <summary>
        /// With isInt, 2.6 shows "3"; otherwise, with 2 digits, "2.60". A formatter's result is
        /// cast with as, so one not returning a string gives null.
        /// </summary>
        protected string TextForValue(float value)
        {
            if (isInt)
            {
                var rounded = (int)Math.Round(value);
                return formatter != null ? formatter.Invoke(rounded) as string : rounded.ToString();
            }
            return formatter != null ? formatter.Invoke(value) as string : value.ToString($"N{decimalDigits}");
        }

        /// <summary>
        /// Reads false when there is no slider; setting it updates the slider and any buttons
        /// found.
        /// </summary>
        public override bool interactable {
            get => slider?.interactable ?? false;
            set {
                if (slider != null)
                    slider.interactable = value;
                if (incButton != null)
                    incButton.interactable = value;
                if (decButton != null)
                    decButton.interactable = value;
            }
        }
    }
    
    [ComponentHandler(typeof(SliderWithButtonsSetting))]
    public class SliderWithButtonsSettingHandler : TypeHandler
    {
        /// <summary>
        /// Maps handler keys to tag attributes, e.g. min="0" max="5" increment="0.5"
        /// integer-only="false".
        /// </summary>
        public override Dictionary<string, string[]> Props => new Dictionary<string, string[]>()
        {
            { "increment", new[] { "increment" } },
            { "minValue",   new[] { "min" } },
            { "maxValue",  new[] { "max" } },
            { "isInt",  new[] { "integer-only" } },
            { "sliderWidth",  new[] { "slider-width" } },
            { "decimalDigits",  new[] { "decimal-digits" } }
        };

        /// <summary>
        /// Each attribute is optional; absent ones keep the component's field defaults and the
        /// template's range.
        /// </summary>
        public override void HandleType(BSMLParser.ComponentTypeWithData componentType, BSMLParserParams parserParams)
        {
            // The component was already instantiated, so just set to the instance
            var sliderComponent = componentType.component as SliderWithButtonsSetting;
            if (componentType.data.TryGetValue("increment", out string increment))
                sliderComponent.increments = Parse.Float(increment);
            if (componentType.data.TryGetValue("minValue", out string minValue))
                sliderComponent.slider.minValue = Parse.Float(minValue);
            if (componentType.data.TryGetValue("maxValue", out string maxValue))
                sliderComponent.slider.maxValue = Parse.Float(maxValue);
            if (componentType.data.TryGetValue("isInt", out string integerOnly))
                sliderComponent.isInt = Parse.Bool(integerOnly);
            if (componentType.data.TryGetValue("decimalDigits", out string decimalDigits))
                sliderComponent.decimalDigits = Parse.Int(decimalDigits);
            if (componentType.data.TryGetValue("sliderWidth", out string sliderWidth))
                (sliderComponent.slider.transform as RectTransform).sizeDelta = new Vector2(Parse.Float(sliderWidth), 0);
        }
    }
}
