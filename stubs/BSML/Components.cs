// Stand-in for the UI library's (BSML) controls, plain: each setting holds its value and label, tells its
// on-change action when the player changes it, and writes to or reads from the host's bound member. Setting
// Value is the player's change; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BeatSaberMarkupLanguage.Parser;
using UnityEngine;

namespace BeatSaberMarkupLanguage.Components
{
    public class Tab : MonoBehaviour
    {
        /// <summary>The tab bar that shows this tab.</summary>
        public TabSelector selector;

        public string TabName { get; set; }

        public string Tags { get; set; }

        public bool IsVisible
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }
    }

    /// <summary>The tab bar of the tabs tagged with its tab tag: a cell for each, and the selected tab shown alone.</summary>
    public class TabSelector : MonoBehaviour
    {
        public string tabTag;
        public HMUI.TextSegmentedControl textSegmentedControl;
        private List<Tab> _tabs = new List<Tab>();

        internal void Setup(IEnumerable<Tab> tabs)
        {
            _tabs = tabs.Where(t => (t.Tags ?? "").Split(',').Select(x => x.Trim()).Contains(tabTag)).ToList();
            textSegmentedControl = new GameObject("TextSegmentedControl").AddComponent<HMUI.TextSegmentedControl>();
            textSegmentedControl.transform.SetParent(transform, false);
            textSegmentedControl.SetTexts(_tabs.Select(t => t.TabName).ToList());
            textSegmentedControl.didSelectCellEvent += (_, number) => Show(number);
            foreach (Tab tab in _tabs)
            {
                tab.selector = this;
            }
            Show(0);
        }

        private void Show(int number)
        {
            for (int i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].IsVisible = i == number;
            }
        }
    }

    /// <summary>Components of a control that live on other objects, found by type as if they were its own.</summary>
    public class ExternalComponents : MonoBehaviour
    {
        public List<Component> components = new List<Component>();
    }
}

namespace BeatSaberMarkupLanguage.Components.Settings
{
    public abstract class GenericSetting : MonoBehaviour
    {
        public BSMLAction formatter;
        public BSMLAction onChange;
        public BSMLValue associatedValue;
        public bool updateOnChange;

        public string Text { get; set; }

        public abstract void Setup();

        public abstract void ApplyValue();

        public abstract void ReceiveValue();
    }

    public abstract class GenericInteractableSetting : GenericSetting
    {
        public virtual bool interactable { get; set; } = true;
    }

    /// <summary>A setting of one value: the player's change tells on-change, and is applied at once with apply-on-change.</summary>
    public abstract class GenericValueSetting<T> : GenericInteractableSetting
    {
        private T _value;

        public T Value
        {
            get => _value;
            set
            {
                _value = Accept(value);
                onChange?.Invoke(_value);
                if (updateOnChange)
                {
                    ApplyValue();
                }
            }
        }

        /// <summary>The value as the control shows it, through the formatter if one is bound.</summary>
        public string valueText => formatter != null ? (string)formatter.Invoke(_value) : Convert.ToString(_value, CultureInfo.InvariantCulture);

        public override void Setup() => ReceiveValue();

        public override void ApplyValue() => associatedValue?.SetValue(_value);

        public override void ReceiveValue()
        {
            if (associatedValue != null)
            {
                object value = associatedValue.GetValue();
                _value = value is T same ? same : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        protected virtual T Accept(T value) => value;
    }

    public class ToggleSetting : GenericValueSetting<bool>
    {
    }

    public class StringSetting : GenericValueSetting<string>
    {
    }

    /// <summary>A number the player steps or slides between a minimum and a maximum.</summary>
    public class IncrementSetting : GenericValueSetting<float>
    {
        public float minValue = float.MinValue;
        public float maxValue = float.MaxValue;
        public float increments = 1f;
        public bool isInt;

        protected override float Accept(float value)
        {
            value = Mathf.Clamp(value, minValue, maxValue);
            return isInt ? Mathf.Round(value) : value;
        }

        public void IncButtonPressed() => Value += increments;

        public void DecButtonPressed() => Value -= increments;
    }

    public class SliderSetting : IncrementSetting
    {
    }

    /// <summary>A choice among values.</summary>
    public class ListSetting : GenericValueSetting<object>
    {
        public List<object> values = new List<object>();
    }

    public class DropDownListSetting : ListSetting
    {
    }

    /// <summary>A setting shown as one of the game's sliders, with its value text; a tag that builds one sets it up.</summary>
    public abstract class GenericSliderSetting : GenericInteractableSetting
    {
        public HMUI.RangeValuesTextSlider slider;
        public TMPro.TextMeshProUGUI text;
    }
}
