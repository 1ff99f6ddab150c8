// Stand-in for the maker's SDK UI layer (CP_SDK.UI): view controllers with their modal host, modals, list
// cells and items, floating panels and the factories the mod calls. Nothing is drawn: each control keeps
// its values and callbacks, so setting a value or clicking runs the mod's own handler.
using System;
using System.Collections.Generic;
using System.Linq;
using CP_SDK.UI.Components;
using CP_SDK.UI.Data;
using CP_SDK.UI.Modals;
using UnityEngine;
using UnityEngine.UI;

namespace CP_SDK.UI
{
    public interface IScreen
    {
    }

    public static class ScreenSystem
    {
        /// <summary>The SDK's own screen (its settings) is shown or hidden; it is not opened here.</summary>
        public static event Action OnPresent;
        public static event Action OnDismiss;
    }

    /// <summary>A view that hosts modals.</summary>
    public abstract class IViewController : MonoBehaviour
    {
        public abstract RectTransform RTransform { get; }
        public abstract RectTransform ModalContainerRTransform { get; }
        public abstract CanvasGroup CGroup { get; }
        public abstract IScreen CurrentScreen { get; }

        public abstract void __Activate(IScreen p_Screen);
        public abstract void __Deactivate();

        public abstract void ShowModal(IModal p_Modal);
        public abstract void CloseModal(IModal p_Modal);
        public abstract void CloseAllModals();

        public abstract void ShowColorPickerModal(Color p_Value, bool p_Opacity, Action<Color> p_Callback, Action p_CancelCallback);
        public abstract void ShowConfirmationModal(string p_Message, Action<bool> p_Callback);
        public abstract void ShowDropdownModal(List<string> p_Options, string p_Selected, Action<string> p_Callback);
        public abstract void ShowKeyboardModal(string p_Value, Action<string> p_Callback, Action p_CancelCallback = null, List<(string, Action, string)> p_CustomKeys = null);
        public abstract void ShowLoadingModal(string p_Message = "", bool p_CancelButton = false, Action p_CancelCallback = null);
        public abstract void ShowMessageModal(string p_Message, Action p_Callback = null);

        public abstract string KeyboardModal_GetValue();
        public abstract void KeyboardModal_SetValue(string p_Value);
        public abstract void KeyboardModal_Append(string p_ToAppend);
        public abstract void LoadingModal_SetMessage(string p_Message);

        public abstract void CloseColorPickerModal();
        public abstract void CloseConfirmationModal();
        public abstract void CloseDropdownModal();
        public abstract void CloseKeyboardModal();
        public abstract void CloseLoadingModal();
        public abstract void CloseMessageModal();

        public abstract void ShowTooltip(Vector3 p_Position, string p_Text);
        public abstract void HideTooltip();
    }

    /// <summary>A view's modal host: keeps the view's modals in a container and shows one of each kind on demand.</summary>
    public class ModalHost : IViewController
    {
        private RectTransform m_ModalContainer;
        private readonly Dictionary<Type, IModal> m_Modals = new Dictionary<Type, IModal>();

        public string Tooltip { get; private set; }

        public override RectTransform RTransform => transform as RectTransform;
        public override CanvasGroup CGroup => GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
        public override IScreen CurrentScreen => null;

        public override RectTransform ModalContainerRTransform
        {
            get
            {
                if (m_ModalContainer == null)
                {
                    m_ModalContainer = new GameObject("ModalContainer", typeof(RectTransform)).transform as RectTransform;
                    m_ModalContainer.SetParent(transform, false);
                }
                return m_ModalContainer;
            }
        }

        public override void __Activate(IScreen p_Screen) => gameObject.SetActive(true);

        public override void __Deactivate()
        {
            CloseAllModals();
            gameObject.SetActive(false);
        }

        public t_ModalType CreateModal<t_ModalType>() where t_ModalType : IModal
        {
            var l_Modal = new GameObject(typeof(t_ModalType).FullName, typeof(RectTransform)).AddComponent<t_ModalType>();
            l_Modal.RTransform.SetParent(ModalContainerRTransform, false);
            l_Modal.gameObject.SetActive(false);
            return l_Modal;
        }

        public override void ShowModal(IModal p_Modal)
        {
            if (!p_Modal || p_Modal.gameObject.activeSelf)
                return;
            p_Modal.VController = this;
            p_Modal.gameObject.SetActive(true);
            p_Modal.OnShow();
        }

        public override void CloseModal(IModal p_Modal)
        {
            if (!p_Modal || !p_Modal.gameObject.activeSelf)
                return;
            p_Modal.OnClose();
            p_Modal.gameObject.SetActive(false);
        }

        public override void CloseAllModals()
        {
            foreach (IModal l_Modal in ModalContainerRTransform.GetComponentsInChildren<IModal>(true))
                CloseModal(l_Modal);
        }

        /// <summary>The modal of the kind shown now, if one is.</summary>
        public t_ModalType ShownModal<t_ModalType>() where t_ModalType : IModal => ModalContainerRTransform.GetComponentsInChildren<t_ModalType>(true).FirstOrDefault(x => x.gameObject.activeSelf);

        private t_ModalType Modal<t_ModalType>() where t_ModalType : IModal
        {
            if (!m_Modals.TryGetValue(typeof(t_ModalType), out IModal l_Modal) || !l_Modal)
                m_Modals[typeof(t_ModalType)] = l_Modal = CreateModal<t_ModalType>();
            return (t_ModalType)l_Modal;
        }

        private void Show<t_ModalType>(Action<t_ModalType> p_Init) where t_ModalType : IModal
        {
            var l_Modal = Modal<t_ModalType>();
            ShowModal(l_Modal);
            p_Init(l_Modal);
        }

        public override void ShowColorPickerModal(Color p_Value, bool p_Opacity, Action<Color> p_Callback, Action p_CancelCallback) => Show<ColorPicker>(x => x.Init(p_Value, p_Opacity, p_Callback, p_CancelCallback));
        public override void ShowConfirmationModal(string p_Message, Action<bool> p_Callback) => Show<Confirmation>(x => x.Init(p_Message, p_Callback));
        public override void ShowDropdownModal(List<string> p_Options, string p_Selected, Action<string> p_Callback) => Show<Dropdown>(x => x.Init(p_Options, p_Selected, p_Callback));
        public override void ShowKeyboardModal(string p_Value, Action<string> p_Callback, Action p_CancelCallback = null, List<(string, Action, string)> p_CustomKeys = null) => Show<Keyboard>(x => x.Init(p_Value, p_Callback, p_CancelCallback, p_CustomKeys));
        public override void ShowLoadingModal(string p_Message = "", bool p_CancelButton = false, Action p_CancelCallback = null) => Show<Loading>(x => x.Init(p_Message, p_CancelButton, p_CancelCallback));
        public override void ShowMessageModal(string p_Message, Action p_Callback = null) => Show<Message>(x => x.Init(p_Message, p_Callback));

        public override string KeyboardModal_GetValue() => Modal<Keyboard>().GetValue();
        public override void KeyboardModal_SetValue(string p_Value) => Modal<Keyboard>().SetValue(p_Value);
        public override void KeyboardModal_Append(string p_ToAppend) => Modal<Keyboard>().Append(p_ToAppend);
        public override void LoadingModal_SetMessage(string p_Message) => Modal<Loading>().SetMessage(p_Message);

        public override void CloseColorPickerModal() => CloseModal(Modal<ColorPicker>());
        public override void CloseConfirmationModal() => CloseModal(Modal<Confirmation>());
        public override void CloseDropdownModal() => CloseModal(Modal<Dropdown>());
        public override void CloseKeyboardModal() => CloseModal(Modal<Keyboard>());
        public override void CloseLoadingModal() => CloseModal(Modal<Loading>());
        public override void CloseMessageModal() => CloseModal(Modal<Message>());

        public override void ShowTooltip(Vector3 p_Position, string p_Text) => Tooltip = p_Text;
        public override void HideTooltip() => Tooltip = null;
    }

    /// <summary>The SDK's view: builds itself on its first activation and hosts its modals.</summary>
    public abstract class ViewController<T> : ModalHost where T : ViewController<T>
    {
        public static T Instance { get; private set; }

        public bool UICreated { get; private set; }

        protected virtual void OnViewCreation() { }
        protected virtual void OnViewActivation() { }
        protected virtual void OnViewDeactivation() { }

        protected ViewController()
        {
            Instance = (T)this;
        }

        public override void __Activate(IScreen p_Screen)
        {
            base.__Activate(p_Screen);
            if (!UICreated)
            {
                UICreated = true;
                OnViewCreation();
            }
            OnViewActivation();
        }

        public override void __Deactivate()
        {
            OnViewDeactivation();
            base.__Deactivate();
        }
    }

    public abstract class IModal : MonoBehaviour
    {
        public RectTransform RTransform => transform as RectTransform;

        public IViewController VController { get; set; }

        public abstract void OnShow();
        public abstract void OnClose();
    }

    /// <summary>A small text shown over a view.</summary>
    public class Tooltip : MonoBehaviour
    {
        public string Text { get; private set; }

        public static Tooltip Create(RectTransform p_Parent)
        {
            var l_Tooltip = new GameObject("Tooltip", typeof(RectTransform)).AddComponent<Tooltip>();
            l_Tooltip.transform.SetParent(p_Parent, false);
            l_Tooltip.gameObject.SetActive(false);
            return l_Tooltip;
        }

        public void Show(Vector3 p_Position, string p_Text)
        {
            Text = p_Text;
            gameObject.SetActive(true);
        }

        public void Hide() => gameObject.SetActive(false);
    }

    public static class UISystem
    {
        public static Type Override_UnityComponent_Image = typeof(Image);
        public static Func<Material> Override_GetUIMaterial = () => null;
        public static Func<Sprite> GetUIRoundBGSprite = () => null;
        public static Color ListBGColor = new Color(0f, 0f, 0f, 0.5f);
        public static int UILayer = LayerMask.NameToLayer("UI");

        public static readonly Factory<CText> TextFactory = new Factory<CText>();
        public static readonly Factory<CSecondaryButton> SecondaryButtonFactory = new Factory<CSecondaryButton>();
        public static readonly Factory<CHLayout> HLayoutFactory = new Factory<CHLayout>();
        public static readonly Factory<CFloatingPanel> FloatingPanelFactory = new Factory<CFloatingPanel>();

        public class Factory<t_Component> where t_Component : MonoBehaviour
        {
            public t_Component Create(string p_Name, Transform p_Parent)
            {
                var l_GameObject = new GameObject(p_Name, typeof(RectTransform));
                l_GameObject.transform.SetParent(p_Parent, false);
                return l_GameObject.AddComponent<t_Component>();
            }
        }

        public static T CreateViewController<T>() where T : IViewController
        {
            var l_GameObject = new GameObject(typeof(T).Name, typeof(RectTransform));
            UnityEngine.Object.DontDestroyOnLoad(l_GameObject);
            l_GameObject.SetActive(false);
            return l_GameObject.AddComponent<T>();
        }

        public static void DestroyUI<T>(ref T p_View) where T : IViewController
        {
            if (p_View)
                UnityEngine.Object.Destroy(p_View.gameObject);
            p_View = null;
        }
    }
}

namespace CP_SDK.UI.Modals
{
    public class ColorPicker : IModal
    {
        private Color m_Value;
        private Action<Color> m_Callback;
        private Action m_CancelCallback;

        public override void OnShow() { }
        public override void OnClose() { }

        public void Init(Color p_Value, bool p_Opacity, Action<Color> p_Callback, Action p_CancelCallback)
        {
            m_Value = p_Value;
            m_Callback = p_Callback;
            m_CancelCallback = p_CancelCallback;
        }
    }

    public class Confirmation : IModal
    {
        private Action<bool> m_Callback;

        public string Message { get; private set; }

        public override void OnShow() { }
        public override void OnClose() { }

        public void Init(string p_Message, Action<bool> p_Callback)
        {
            Message = p_Message;
            m_Callback = p_Callback;
        }

        /// <summary>The player presses Yes or No.</summary>
        public void Answer(bool p_Yes) { VController.CloseModal(this); m_Callback?.Invoke(p_Yes); }
    }

    public class Dropdown : IModal
    {
        private Action<string> m_Callback;

        public List<string> Options { get; private set; }

        public override void OnShow() { }
        public override void OnClose() { }

        public void Init(List<string> p_Options, string p_Selected, Action<string> p_Callback)
        {
            Options = p_Options;
            m_Callback = p_Callback;
        }
    }

    public class Keyboard : IModal
    {
        private string m_Value;
        private Action<string> m_Callback;
        private Action m_CancelCallback;

        public override void OnShow() { }
        public override void OnClose() { }

        public void Init(string p_Value, Action<string> p_Callback, Action p_CancelCallback, List<(string, Action, string)> p_CustomKeys)
        {
            m_Value = p_Value;
            m_Callback = p_Callback;
            m_CancelCallback = p_CancelCallback;
        }

        public string GetValue() => m_Value;
        public void SetValue(string p_Value) => m_Value = p_Value;
        public void Append(string p_ToAppend) => m_Value += p_ToAppend;

        /// <summary>The player presses Enter.</summary>
        public void Enter() { VController.CloseModal(this); m_Callback?.Invoke(m_Value); }
    }

    public class Loading : IModal
    {
        private Action m_CancelCallback;

        public string Message { get; private set; }

        public override void OnShow() { }
        public override void OnClose() { }

        public void Init(string p_Message, bool p_CancelButton, Action p_CancelCallback)
        {
            Message = p_Message;
            m_CancelCallback = p_CancelCallback;
        }

        public void SetMessage(string p_Message) => Message = p_Message;
    }

    public class Message : IModal
    {
        private Action m_Callback;

        public string Text { get; private set; }

        public override void OnShow() { }
        public override void OnClose() { }

        public void Init(string p_Message, Action p_Callback)
        {
            Text = p_Message;
            m_Callback = p_Callback;
        }

        /// <summary>The player presses OK.</summary>
        public void Ok() { VController.CloseModal(this); m_Callback?.Invoke(); }
    }
}

namespace CP_SDK.UI.Data
{
    /// <summary>An entry of a list; shown through a cell while visible.</summary>
    public abstract class IListItem
    {
        public IListCell Cell { get; private set; }

        internal void SetCell(IListCell p_Cell)
        {
            Cell = p_Cell;
            if (p_Cell != null)
                OnShow();
            else
                OnHide();
        }

        public virtual void OnShow() { }
        public virtual void OnHide() { }
        public virtual void OnSelect() { }
    }

    /// <summary>The look of one list entry; a prefab is copied for each item shown.</summary>
    public abstract class IListCell : MonoBehaviour
    {
        public RectTransform RTransform { get; private set; }
        public IListItem ListItem { get; internal set; }
        public bool Selectable { get; private set; } = true;

        public virtual void Build()
        {
            RTransform = transform as RectTransform;
        }

        public void SetSelectable(bool p_Selectable) => Selectable = p_Selectable;

        public abstract float GetCellHeight();

        protected abstract IListCell AddSelfComponent(GameObject p_Target);

        internal IListCell Instantiate(Transform p_Parent)
        {
            var l_GameObject = new GameObject(GetType().Name, typeof(RectTransform));
            l_GameObject.transform.SetParent(p_Parent, false);
            var l_Cell = AddSelfComponent(l_GameObject);
            l_Cell.Build();
            return l_Cell;
        }
    }

    public static class ListCellPrefabs<T> where T : IListCell
    {
        private static T m_Prefab;

        public static T Get()
        {
            if (!m_Prefab)
            {
                var l_GameObject = new GameObject(typeof(T).Name + "Prefab", typeof(RectTransform));
                UnityEngine.Object.DontDestroyOnLoad(l_GameObject);
                l_GameObject.SetActive(false);
                m_Prefab = l_GameObject.AddComponent<T>();
            }
            return m_Prefab;
        }
    }

    public class TextListItem : IListItem
    {
        public string Text { get; private set; }

        public TextListItem(string p_Text) { Text = p_Text; }

        public void SetText(string p_Text)
        {
            Text = p_Text;
            if (Cell is TextListCell l_Cell)
                l_Cell.Text.SetText(p_Text);
        }

        public override void OnShow()
        {
            if (Cell is TextListCell l_Cell)
                l_Cell.Text.SetText(Text);
        }
    }

    public class TextListCell : IListCell
    {
        public CText Text { get; private set; }

        public override void Build()
        {
            base.Build();
            Text = UISystem.TextFactory.Create("Text", RTransform);
        }

        public override float GetCellHeight() => 5f;

        protected override IListCell AddSelfComponent(GameObject p_Target) => p_Target.GetComponent<TextListCell>() ?? p_Target.AddComponent<TextListCell>();
    }
}

namespace CP_SDK.UI.Components.Settings
{
    /// <summary>The SDK's settings controls; the mod imports the namespace and uses none.</summary>
    public abstract class CSettingBase : MonoBehaviour
    {
    }
}
