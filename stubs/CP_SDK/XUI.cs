// Stand-in for the maker's SDK UI builders (CP_SDK.XUI): each builder makes its component at once; building
// the tree parents the components under the view. Chained calls act on the component directly.
using System;
using System.Collections.Generic;
using System.Linq;
using CP_SDK.UI.Components;
using CP_SDK.UI.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CP_SDK.XUI
{
    public interface IXUIElement
    {
        void BuildUI(Transform p_Parent);
    }

    public abstract class IXUIElementReady<t_Base, t_Component> : IXUIElement
        where t_Base : IXUIElementReady<t_Base, t_Component>
        where t_Component : MonoBehaviour
    {
        public t_Component Element { get; }

        protected t_Base Self => (t_Base)this;

        protected IXUIElementReady(string p_Name)
        {
            Element = new GameObject(p_Name, typeof(RectTransform)).AddComponent<t_Component>();
        }

        void IXUIElement.BuildUI(Transform p_Parent) => BuildUI(p_Parent);

        public t_Base BuildUI(Transform p_Parent)
        {
            Build(p_Parent);
            return Self;
        }

        protected virtual void Build(Transform p_Parent) => Element.transform.SetParent(p_Parent, false);

        /// <summary>
        /// The component already exists when the builder is made, so the action runs at once,
        /// before BuildUI; in the SDK the component is made by BuildUI, and OnReady actions wait
        /// until then.
        /// </summary>
        public t_Base OnReady(Action<t_Component> p_Action) { p_Action(Element); return Self; }

        public t_Base Bind(ref t_Base p_Target) { p_Target = Self; return Self; }

        public t_Base SetActive(bool p_Active) { Element.gameObject.SetActive(p_Active); return Self; }

        public t_Base SetWidth(float p_Width) { ((RectTransform)Element.transform).sizeDelta = new Vector2(p_Width, ((RectTransform)Element.transform).sizeDelta.y); return Self; }

        public t_Base SetHeight(float p_Height) { ((RectTransform)Element.transform).sizeDelta = new Vector2(((RectTransform)Element.transform).sizeDelta.x, p_Height); return Self; }
    }

    public abstract class XUIHOrVLayout<t_Base, t_Component> : IXUIElementReady<t_Base, t_Component>
        where t_Base : XUIHOrVLayout<t_Base, t_Component>
        where t_Component : CHOrVLayout
    {
        private readonly IXUIElement[] m_Childs;

        protected XUIHOrVLayout(string p_Name, IXUIElement[] p_Childs) : base(p_Name) { m_Childs = p_Childs ?? Array.Empty<IXUIElement>(); }

        protected override void Build(Transform p_Parent)
        {
            base.Build(p_Parent);
            foreach (IXUIElement l_Child in m_Childs)
                l_Child.BuildUI(Element.transform);
        }

        public t_Base ForEachDirect<t_Element>(Action<t_Element> p_Action) where t_Element : IXUIElement
        {
            foreach (t_Element l_Child in m_Childs.OfType<t_Element>())
                p_Action(l_Child);
            return Self;
        }

        public t_Base SetSpacing(float p_Spacing) { Element.HOrVLayoutGroup.spacing = p_Spacing; return Self; }

        public t_Base SetPadding(int p_Padding) => SetPadding(p_Padding, p_Padding, p_Padding, p_Padding);

        public t_Base SetPadding(int p_Top, int p_Right, int p_Bottom, int p_Left) { Element.HOrVLayoutGroup.padding = new RectOffset(p_Left, p_Right, p_Top, p_Bottom); return Self; }

        /// <summary>
        /// In this stub all three arguments are ignored and no background is drawn, while the SDK's
        /// layouts show one when it is enabled.
        /// </summary>
        public t_Base SetBackground(bool p_Enabled = true, Color? p_Color = null, bool hideWhenTransparentColor = false) => Self;
    }

    public class XUIHLayout : XUIHOrVLayout<XUIHLayout, CHLayout>
    {
        private XUIHLayout(IXUIElement[] p_Childs) : base("XUIHLayout", p_Childs) { }

        public static XUIHLayout Make(params IXUIElement[] p_Childs) => new XUIHLayout(p_Childs);
    }

    public class XUIVLayout : XUIHOrVLayout<XUIVLayout, CVLayout>
    {
        private XUIVLayout(IXUIElement[] p_Childs) : base("XUIVLayout", p_Childs) { }

        public static XUIVLayout Make(params IXUIElement[] p_Childs) => new XUIVLayout(p_Childs);
    }

    public class XUIText : IXUIElementReady<XUIText, CText>
    {
        private XUIText(string p_Text) : base("XUIText") { Element.SetText(p_Text); }

        public static XUIText Make(string p_Text) => new XUIText(p_Text);

        public XUIText SetText(string p_Text) { Element.SetText(p_Text); return this; }
        public XUIText SetColor(Color p_Color) { Element.SetColor(p_Color); return this; }
        public XUIText SetAlign(TextAlignmentOptions p_Align) { Element.SetAlign(p_Align); return this; }
        public XUIText SetFontSize(float p_Size) { Element.SetFontSize(p_Size); return this; }
    }

    public abstract class XUIButton<t_Base, t_Component> : IXUIElementReady<t_Base, t_Component>
        where t_Base : XUIButton<t_Base, t_Component>
        where t_Component : CButton
    {
        protected XUIButton(string p_Name, string p_Label, Action p_OnClick) : base(p_Name)
        {
            Element.SetText(p_Label);
            if (p_OnClick != null)
                Element.OnClick(p_OnClick);
        }

        public t_Base SetText(string p_Text) { Element.SetText(p_Text); return Self; }
        public t_Base SetInteractable(bool p_Interactable) { Element.SetInteractable(p_Interactable); return Self; }
        public t_Base SetTooltip(string p_Tooltip) { Element.SetTooltip(p_Tooltip); return Self; }
        public t_Base OnClick(Action p_Action, bool p_Add = true) { Element.OnClick(p_Action, p_Add); return Self; }
    }

    public class XUIPrimaryButton : XUIButton<XUIPrimaryButton, CPrimaryButton>
    {
        private XUIPrimaryButton(string p_Label, Action p_OnClick) : base("XUIPrimaryButton", p_Label, p_OnClick) { }

        public static XUIPrimaryButton Make(string p_Label, Action p_OnClick = null) => new XUIPrimaryButton(p_Label, p_OnClick);
    }

    public class XUISecondaryButton : XUIButton<XUISecondaryButton, CSecondaryButton>
    {
        private XUISecondaryButton(string p_Label, Action p_OnClick) : base("XUISecondaryButton", p_Label, p_OnClick) { }

        public static XUISecondaryButton Make(string p_Label, Action p_OnClick = null) => new XUISecondaryButton(p_Label, p_OnClick);
    }

    public abstract class XUIValueControl<t_Base, t_Component, t_Value> : IXUIElementReady<t_Base, t_Component>
        where t_Base : XUIValueControl<t_Base, t_Component, t_Value>
        where t_Component : CValueControl<t_Value>
    {
        protected XUIValueControl(string p_Name) : base(p_Name) { }

        public t_Base SetValue(t_Value p_Value, bool p_Notify = true) { Element.SetValue(p_Value, p_Notify); return Self; }
        public t_Base SetInteractable(bool p_Interactable) { Element.SetInteractable(p_Interactable); return Self; }
        public t_Base OnValueChanged(Action<t_Value> p_Action, bool p_Add = true) { Element.OnValueChanged(p_Action, p_Add); return Self; }
    }

    public class XUIToggle : XUIValueControl<XUIToggle, CToggle, bool>
    {
        private XUIToggle() : base("XUIToggle") { }

        public static XUIToggle Make() => new XUIToggle();
    }

    public class XUITextInput : XUIValueControl<XUITextInput, CTextInput, string>
    {
        private XUITextInput(string p_PlaceHolder) : base("XUITextInput") { Element.PlaceHolder = p_PlaceHolder; Element.SetValue(string.Empty, false); }

        public static XUITextInput Make(string p_PlaceHolder) => new XUITextInput(p_PlaceHolder);
    }

    public class XUISlider : XUIValueControl<XUISlider, CSlider, float>
    {
        private XUISlider() : base("XUISlider") { }

        public static XUISlider Make() => new XUISlider();

        public XUISlider SetMinValue(float p_Value) { Element.MinValue = p_Value; return this; }
        public XUISlider SetMaxValue(float p_Value) { Element.MaxValue = p_Value; return this; }
        public XUISlider SetIncrements(float p_Value) { Element.Increments = p_Value; return this; }
        public XUISlider SetInteger(bool p_Value) { Element.Integer = p_Value; return this; }
    }

    public class XUITextSegmentedControl : IXUIElementReady<XUITextSegmentedControl, CTextSegmentedControl>
    {
        private XUITextSegmentedControl(string[] p_Texts) : base("XUITextSegmentedControl") { Element.SetTexts(p_Texts); }

        public static XUITextSegmentedControl Make(params string[] p_Texts) => new XUITextSegmentedControl(p_Texts);

        public XUITextSegmentedControl SetTexts(params string[] p_Texts) { Element.SetTexts(p_Texts); return this; }
        public XUITextSegmentedControl SetActiveText(int p_Index, bool p_Notify = true) { Element.SetActiveText(p_Index, p_Notify); return this; }
        public XUITextSegmentedControl OnActiveChanged(Action<int> p_Action, bool p_Add = true) { Element.OnActiveChanged(p_Action, p_Add); return this; }
    }

    public class XUITabControl : IXUIElementReady<XUITabControl, CTabControl>
    {
        private readonly (string Title, IXUIElement Content)[] m_Tabs;

        private XUITabControl((string, IXUIElement)[] p_Tabs) : base("XUITabControl") { m_Tabs = p_Tabs; }

        public static XUITabControl Make(params (string, IXUIElement)[] p_Tabs) => new XUITabControl(p_Tabs);

        protected override void Build(Transform p_Parent)
        {
            base.Build(p_Parent);
            var l_Tabs = new List<(string, GameObject)>();
            foreach ((string l_Title, IXUIElement l_Content) in m_Tabs)
            {
                var l_Container = new GameObject(l_Title, typeof(RectTransform));
                l_Container.transform.SetParent(Element.transform, false);
                l_Content.BuildUI(l_Container.transform);
                l_Tabs.Add((l_Title, l_Container));
            }
            Element.SetTabs(l_Tabs.ToArray());
        }
    }

    public class XUIVVList : IXUIElementReady<XUIVVList, CVVList>
    {
        private XUIVVList() : base("XUIVVList") { }

        public static XUIVVList Make() => new XUIVVList();

        public XUIVVList SetListCellPrefab(IListCell p_Prefab) { Element.SetListCellPrefab(p_Prefab); return this; }
        public XUIVVList SetListItems(IEnumerable<IListItem> p_Items) { Element.SetListItems(p_Items); return this; }
        public XUIVVList AddListItem(IListItem p_Item) { Element.AddListItem(p_Item); return this; }
        public XUIVVList RemoveListItem(IListItem p_Item) { Element.RemoveListItem(p_Item); return this; }
        public XUIVVList SortListItems(Comparison<IListItem> p_Comparison) { Element.SortListItems(p_Comparison); return this; }
        public XUIVVList OnListItemSelected(Action<IListItem> p_Action, bool p_Add = true) { Element.OnListItemSelected(p_Action, p_Add); return this; }
    }

    /// <summary>
    /// These templates only wrap their children in a bare vertical layout, and TitleBar gives a
    /// bare horizontal row holding one text, with no size, padding or styling of their own, unlike
    /// the SDK's templates, which shape and style the layout they return.
    /// </summary>
    public static class Templates
    {
        public static XUIVLayout FullRectLayoutMainView(params IXUIElement[] p_Childs) => XUIVLayout.Make(p_Childs);

        public static XUIVLayout FullRectLayout(params IXUIElement[] p_Childs) => XUIVLayout.Make(p_Childs);

        public static XUIVLayout ModalRectLayout(params IXUIElement[] p_Childs) => XUIVLayout.Make(p_Childs);

        public static XUIHLayout TitleBar(string p_Text) => XUIHLayout.Make(XUIText.Make(p_Text));
    }
}
