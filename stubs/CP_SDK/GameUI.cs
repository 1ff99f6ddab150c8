// Stand-in for the maker's SDK game UI layer (CP_SDK_BS.UI): views and flow coordinators on top of the game's
// HMUI, each view with the SDK's modal host; the level detail panel; the game's font.
using System;
using System.Collections.Generic;
using System.Linq;
using CP_SDK.UI;
using HMUI;
using TMPro;
using UnityEngine;

namespace CP_SDK_BS.UI
{
    /// <summary>A game view that builds itself on its first activation and hosts the SDK's modals.</summary>
    public abstract class ViewController<T> : HMUI.ViewController where T : ViewController<T>
    {
        public static T Instance { get; private set; }

        private ModalHost m_Host;

        public bool UICreated { get; private set; }

        /// <summary>Built and on screen.</summary>
        public bool CanBeUpdated => UICreated && isActivated;

        protected ViewController()
        {
            Instance = (T)this;
        }

        protected virtual void OnViewCreation() { }
        protected virtual void OnViewActivation() { }
        protected virtual void OnViewDeactivation() { }

        /// <summary>The SDK's modal host of this view.</summary>
        public ModalHost ModalHost => m_Host ?? (m_Host = gameObject.AddComponent<ModalHost>());

        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            if (!UICreated)
            {
                UICreated = true;
                OnViewCreation();
            }
            OnViewActivation();
        }

        protected override void DidDeactivate(bool removedFromHierarchy, bool screenSystemDisabling)
        {
            ModalHost.CloseAllModals();
            OnViewDeactivation();
        }

        public t_ModalType CreateModal<t_ModalType>() where t_ModalType : IModal => ModalHost.CreateModal<t_ModalType>();
        public void ShowModal(IModal p_Modal) => ModalHost.ShowModal(p_Modal);
        public void CloseModal(IModal p_Modal) => ModalHost.CloseModal(p_Modal);
        public void CloseAllModals() => ModalHost.CloseAllModals();
        public void ShowMessageModal(string p_Message, Action p_Callback = null) => ModalHost.ShowMessageModal(p_Message, p_Callback);
        public void ShowConfirmationModal(string p_Message, Action<bool> p_Callback) => ModalHost.ShowConfirmationModal(p_Message, p_Callback);
        public void ShowLoadingModal(string p_Message = "", bool p_CancelButton = false, Action p_CancelCallback = null) => ModalHost.ShowLoadingModal(p_Message, p_CancelButton, p_CancelCallback);
        public void CloseLoadingModal() => ModalHost.CloseLoadingModal();
        public void ShowKeyboardModal(string p_Value, Action<string> p_Callback, Action p_CancelCallback = null, List<(string, Action, string)> p_CustomKeys = null) => ModalHost.ShowKeyboardModal(p_Value, p_Callback, p_CancelCallback, p_CustomKeys);
    }

    /// <summary>A game flow coordinator made once and presented over the screen shown.</summary>
    public abstract class HMUIViewFlowCoordinator<T> : FlowCoordinator where T : HMUIViewFlowCoordinator<T>
    {
        private static T s_Instance;
        private FlowCoordinator m_Parent;

        public static T Instance()
        {
            if (!s_Instance)
            {
                GameObject l_GameObject = new GameObject(typeof(T).Name);
                UnityEngine.Object.DontDestroyOnLoad(l_GameObject);
                s_Instance = l_GameObject.AddComponent<T>();
            }
            return s_Instance;
        }

        public abstract string Title { get; }

        protected abstract (HMUI.ViewController initialScreen, HMUI.ViewController leftScreen, HMUI.ViewController rightScreen) GetInitialViewsController();

        protected virtual bool OnBackButtonPressed(HMUI.ViewController p_TopViewController) => false;

        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            if (!firstActivation)
                return;

            SetTitle(Title);
            showBackButton = true;
            var l_Views = GetInitialViewsController();
            ProvideInitialViewControllers(l_Views.initialScreen, l_Views.leftScreen, l_Views.rightScreen);
        }

        protected override void BackButtonWasPressed(HMUI.ViewController p_TopViewController)
        {
            if (!OnBackButtonPressed(p_TopViewController))
                Dismiss();
        }

        public virtual void Present(bool p_IgnoreBackuping = false)
        {
            m_Parent = Resources.FindObjectsOfTypeAll<MainFlowCoordinator>().First().shownFlowCoordinator;
            m_Parent.PresentFlowCoordinator(this);
        }

        public virtual void Dismiss()
        {
            m_Parent?.DismissFlowCoordinator(this);
            m_Parent = null;
        }

        public bool IsFlowCoordinatorInHierarchy(FlowCoordinator p_FlowCoordinator) => p_FlowCoordinator.isActivated;

        public t_View CreateViewController<t_View>() where t_View : HMUI.ViewController
        {
            GameObject l_GameObject = new GameObject(typeof(t_View).Name, typeof(RectTransform));
            UnityEngine.Object.DontDestroyOnLoad(l_GameObject);
            l_GameObject.SetActive(false);
            return l_GameObject.AddComponent<t_View>();
        }

        public void DestroyViewController<t_View>(ref t_View p_View) where t_View : HMUI.ViewController
        {
            if (p_View)
                UnityEngine.Object.Destroy(p_View.gameObject);
            p_View = null;
        }

        public void ChangeView(HMUI.ViewController p_Main, HMUI.ViewController p_Left = null, HMUI.ViewController p_Right = null)
        {
            ReplaceTopViewController(p_Main);
            SetLeftScreenViewController(p_Left, HMUI.ViewController.AnimationType.None);
            SetRightScreenViewController(p_Right, HMUI.ViewController.AnimationType.None);
        }
    }

    /// <summary>A level's details (name, cover, characteristic, difficulty) in a panel.</summary>
    public class LevelDetail
    {
        private readonly GameObject m_GameObject;
        private readonly TextMeshProUGUI m_Text;

        public Sprite Cover { get; private set; }

        public LevelDetail(Transform p_Parent)
        {
            m_GameObject = new GameObject("LevelDetail", typeof(RectTransform));
            m_GameObject.transform.SetParent(p_Parent, false);
            m_Text = m_GameObject.AddComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// These three do nothing in this stub, while the SDK's panel enables or disables its
        /// favourite toggle and its buttons.
        /// </summary>
        public void SetFavoriteToggleEnabled(bool p_Enabled) { }
        public void SetPrimaryButtonEnabled(bool p_Enabled) { }
        public void SetSecondaryButtonEnabled(bool p_Enabled) { }
        public void SetActive(bool p_Active) => m_GameObject.SetActive(p_Active);

        public void FromGame(BeatmapLevel p_Level, Sprite p_Cover, BeatmapCharacteristicSO p_Characteristic, BeatmapDifficulty p_Difficulty)
        {
            Cover = p_Cover;
            m_Text.text = $"{p_Level?.songName}\n{p_Characteristic?.serializedName} {p_Difficulty}";
        }
    }

    public static class GameFont
    {
        public static TMP_FontAsset GetGameFont() => Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();

        public static Material GetGameFontSharedMaterial() => GetGameFont()?.material;
    }
}
