// Stand-in for the maker's SDK UI components (CP_SDK.UI.Components): texts, buttons, toggles, sliders, text
// inputs, segmented controls, tab controls, lists, layouts and floating panels. Each keeps its value and
// calls its handlers when a value is set or it is clicked, as a player would.
using System;
using System.Collections.Generic;
using CP_SDK.UI.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CP_SDK.UI.Components
{
    public class CText : MonoBehaviour
    {
        public RectTransform RTransform => transform as RectTransform;
        public TextMeshProUGUI TMProUGUI { get; private set; }

        private void Awake() => TMProUGUI = gameObject.AddComponent<TextMeshProUGUI>();

        public CText SetText(string p_Text) { TMProUGUI.text = p_Text; return this; }
        public CText SetColor(Color p_Color) { TMProUGUI.color = p_Color; return this; }
        public CText SetAlign(TextAlignmentOptions p_Align) { TMProUGUI.alignment = p_Align; return this; }
        public CText SetFontSize(float p_Size) { TMProUGUI.fontSize = p_Size; return this; }
        public CText SetFontSizes(float p_Max, float p_Min) { TMProUGUI.fontSize = p_Max; return this; }
        public CText SetStyle(FontStyles p_Style) { TMProUGUI.fontStyle = p_Style; return this; }
        public CText SetOverflowMode(TextOverflowModes p_Mode) { TMProUGUI.overflowMode = p_Mode; return this; }
        public CText SetMargins(float p_Left, float p_Top, float p_Right, float p_Bottom) { TMProUGUI.margin = new Vector4(p_Left, p_Top, p_Right, p_Bottom); return this; }
    }

    public class CButton : MonoBehaviour
    {
        private Action m_OnClick;

        public RectTransform RTransform => transform as RectTransform;
        public Button ButtonC { get; private set; }
        public CText TextC { get; private set; }
        public ContentSizeFitter CSizeFitter { get; private set; }
        public string Tooltip { get; private set; }

        private void Awake()
        {
            ButtonC = gameObject.AddComponent<Button>();
            CSizeFitter = gameObject.AddComponent<ContentSizeFitter>();
            TextC = UISystem.TextFactory.Create("Text", transform);
            ButtonC.onClick.AddListener(() => m_OnClick?.Invoke());
        }

        public CButton SetText(string p_Text) { TextC.SetText(p_Text); return this; }
        public CButton SetOverflowMode(TextOverflowModes p_Mode) { TextC.SetOverflowMode(p_Mode); return this; }
        public CButton SetInteractable(bool p_Interactable) { ButtonC.interactable = p_Interactable; return this; }
        /// <summary>
        /// Only stores the text here; the SDK's button shows it as a tooltip when the pointer
        /// hovers over it.
        /// </summary>
        public CButton SetTooltip(string p_Tooltip) { Tooltip = p_Tooltip; return this; }

        public CButton OnClick(Action p_Action, bool p_Add = true)
        {
            if (p_Add) m_OnClick += p_Action; else m_OnClick -= p_Action;
            return this;
        }

        /// <summary>A player's click: runs the handlers while the button can be pressed.</summary>
        public void Click()
        {
            if (ButtonC.interactable && gameObject.activeInHierarchy)
                ButtonC.onClick.Invoke();
        }
    }

    public class CPrimaryButton : CButton { }

    public class CSecondaryButton : CButton { }

    /// <summary>A control holding one value: setting it (when told to) calls the value handlers.</summary>
    public abstract class CValueControl<T> : MonoBehaviour
    {
        private T m_Value;
        private Action<T> m_OnValueChanged;

        public RectTransform RTransform => transform as RectTransform;
        public bool Interactable { get; private set; } = true;

        public T GetValue() => m_Value;

        public void SetValue(T p_Value, bool p_Notify = true)
        {
            m_Value = Clamp(p_Value);
            if (p_Notify)
                m_OnValueChanged?.Invoke(m_Value);
        }

        protected virtual T Clamp(T p_Value) => p_Value;

        public void OnValueChanged(Action<T> p_Action, bool p_Add = true)
        {
            if (p_Add) m_OnValueChanged += p_Action; else m_OnValueChanged -= p_Action;
        }

        public void SetInteractable(bool p_Interactable) => Interactable = p_Interactable;

        /// <summary>A player's change of the value: only while the control can be used.</summary>
        public void Change(T p_Value)
        {
            if (Interactable && gameObject.activeInHierarchy)
                SetValue(p_Value, true);
        }
    }

    public class CToggle : CValueControl<bool> { }

    public class CTextInput : CValueControl<string>
    {
        public string PlaceHolder { get; set; }
    }

    public class CSlider : CValueControl<float>
    {
        public float MinValue { get; set; }
        public float MaxValue { get; set; } = 1f;
        public float Increments { get; set; }
        public bool Integer { get; set; }

        protected override float Clamp(float p_Value)
        {
            float l_Value = Math.Clamp(p_Value, MinValue, MaxValue);
            return Integer ? (float)Math.Round(l_Value) : l_Value;
        }
    }

    public class CTextSegmentedControl : MonoBehaviour
    {
        private readonly List<string> m_Texts = new List<string>();
        private int m_Active;
        private Action<int> m_OnActiveChanged;

        public void SetTexts(params string[] p_Texts)
        {
            m_Texts.Clear();
            m_Texts.AddRange(p_Texts);
            m_Active = 0;
        }

        public int GetTextCount() => m_Texts.Count;

        public int GetActiveText() => m_Active;

        public void SetActiveText(int p_Index, bool p_Notify = true)
        {
            m_Active = p_Index;
            if (p_Notify)
                m_OnActiveChanged?.Invoke(p_Index);
        }

        public void OnActiveChanged(Action<int> p_Action, bool p_Add = true)
        {
            if (p_Add) m_OnActiveChanged += p_Action; else m_OnActiveChanged -= p_Action;
        }
    }

    public class CTabControl : MonoBehaviour
    {
        private readonly List<(string Title, GameObject Content)> m_Tabs = new List<(string, GameObject)>();

        public void SetTabs(params (string, GameObject)[] p_Tabs)
        {
            m_Tabs.Clear();
            m_Tabs.AddRange(p_Tabs);
            SwitchTo(0);
        }

        /// <summary>A player's click on a tab.</summary>
        public void SwitchTo(int p_Index)
        {
            for (int l_I = 0; l_I < m_Tabs.Count; l_I++)
                m_Tabs[l_I].Content.SetActive(l_I == p_Index);
        }
    }

    public class CHOrVLayout : MonoBehaviour
    {
        public RectTransform RTransform => transform as RectTransform;
        public ContentSizeFitter CSizeFitter { get; private set; }
        public HorizontalOrVerticalLayoutGroup HOrVLayoutGroup { get; private set; }

        protected virtual void Awake()
        {
            CSizeFitter = gameObject.AddComponent<ContentSizeFitter>();
            HOrVLayoutGroup = this is CHLayout ? gameObject.AddComponent<HorizontalLayoutGroup>() : gameObject.AddComponent<VerticalLayoutGroup>();
        }
    }

    public class CHLayout : CHOrVLayout { }

    public class CVLayout : CHOrVLayout { }

    /// <summary>A list that shows each of its items through a copy of its cell prefab.</summary>
    public class CVVList : MonoBehaviour
    {
        private readonly List<IListItem> m_Items = new List<IListItem>();
        private IListCell m_Prefab;
        private IListItem m_Selected;
        private Action<IListItem> m_OnSelected;

        public IReadOnlyList<IListItem> Items => m_Items;

        public void SetListCellPrefab(IListCell p_Prefab) => m_Prefab = p_Prefab;

        public void SetListItems(IEnumerable<IListItem> p_Items)
        {
            foreach (IListItem l_Item in m_Items.ToArray())
                RemoveListItem(l_Item);
            foreach (IListItem l_Item in p_Items ?? new List<IListItem>())
                AddListItem(l_Item);
        }

        public void AddListItem(IListItem p_Item)
        {
            m_Items.Add(p_Item);
            IListCell l_Cell = m_Prefab.Instantiate(transform);
            l_Cell.ListItem = p_Item;
            p_Item.SetCell(l_Cell);
        }

        public void RemoveListItem(IListItem p_Item)
        {
            if (!m_Items.Remove(p_Item))
                return;
            if (p_Item.Cell)
                Destroy(p_Item.Cell.gameObject);
            p_Item.SetCell(null);
            if (m_Selected == p_Item)
                m_Selected = null;
        }

        public void SortListItems(Comparison<IListItem> p_Comparison) => m_Items.Sort(p_Comparison);

        public IListItem GetSelectedItem() => m_Selected;

        public void OnListItemSelected(Action<IListItem> p_Action, bool p_Add = true)
        {
            if (p_Add) m_OnSelected += p_Action; else m_OnSelected -= p_Action;
        }

        /// <summary>A player's click on an item.</summary>
        public void Select(IListItem p_Item)
        {
            m_Selected = p_Item;
            p_Item?.OnSelect();
            m_OnSelected?.Invoke(p_Item);
        }
    }

    /// <summary>A panel floating in the menu that shows one view.</summary>
    public class CFloatingPanel : MonoBehaviour
    {
        public RectTransform RTransform => transform as RectTransform;
        public IViewController ViewController { get; private set; }

        public CFloatingPanel SetSize(Vector2 p_Size) { RTransform.sizeDelta = p_Size; return this; }

        public CFloatingPanel SetTransformDirect(Vector3 p_LocalPosition, Vector3 p_LocalEulerAngles)
        {
            transform.localPosition = p_LocalPosition;
            transform.localEulerAngles = p_LocalEulerAngles;
            return this;
        }

        /// <summary>
        /// Changes nothing here and ignores both arguments; the SDK's panel turns its background
        /// image on or off and tints it with the given colour.
        /// </summary>
        public CFloatingPanel SetBackground(bool p_Enabled, Color? p_Color = null) => this;

        public CFloatingPanel SetViewController(IViewController p_ViewController)
        {
            ViewController = p_ViewController;
            p_ViewController.transform.SetParent(transform, false);
            p_ViewController.__Activate(null);
            return this;
        }
    }
}
