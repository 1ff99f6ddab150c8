/*
 * Hooks the level detail view's content refresh to create one hidden GameObject hosting UIPatch,
 * an IViewController that lets CP_SDK UI show modals and tooltips over the game's level detail
 * screen. UIPatch.Start finds the ViewController three parents above the detail view, uses its
 * RectTransform and CanvasGroup, and builds a hidden modal container under it plus a tooltip. Each
 * modal type is created on its first Show and then reused. ShowModal and CloseModal keep a count
 * of open modals: the first show reveals the container and turns off raycast blocking on the view,
 * and reaching zero restores both. Instance exposes the live UIPatch until it is destroyed.
 */
using BeatSaberMarkupLanguage;
using CP_SDK;
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.UI.Modals;
using static CP_SDK.UI.UISystem;
using CP_SDK.Unity.Extensions;
using CP_SDK.UI.Components.Settings;
using HMUI;
using HarmonyLib;
using UnityEngine;
using System;
using System.Collections.Generic;
using Image = UnityEngine.UI.Image;

namespace BeatSaberPlus_Multiplayer.Patches
{
    [HarmonyPatch(typeof(StandardLevelDetailView))]
    [HarmonyPatch("RefreshContent")]
    class PStandardLevelDetailView : StandardLevelDetailView
    {
        static UIPatch? m_Patch = null;

        static internal void Postfix(ref StandardLevelDetailView __instance)
        {
            // Unity's bool conversion is false for a destroyed object, so a new host is created
            // when the previous one was destroyed; otherwise later refreshes reuse it and keep the
            // detail view it was given at creation.
            if (m_Patch == null || !m_Patch)
            {
                m_Patch = new GameObject("BeatSaberPlus_MultiplayerModals").AddComponent<UIPatch>();
                // Must be assigned here, before Unity runs Start, because Start dereferences it.
                m_Patch.standardLevelDetailView = __instance;
            }
        }

        // UIPatch
        internal class UIPatch : IViewController
        {
            RectTransform? m_RTransform;
            CanvasGroup? m_CGroup;

            /// <summary>
            /// Number of modals currently shown; it drives when the container is revealed and
            /// hidden.
            /// </summary>
            int m_ModalShowCount = 0;
            CHLayout? m_ModalContainer;

            ColorPicker? m_ColorPickerModal;
            Confirmation? m_ConfirmationModal;
            Dropdown? m_DropdownModal;
            Keyboard? m_KeyboardModal;
            Loading? m_LoadingModal;
            Message? m_MessageModal;

            Tooltip? m_Tooltip;

            public override RectTransform? RTransform => m_RTransform;

            /// <summary>
            /// These members dereference fields that are set in Start, so they need Start to have
            /// run.
            /// </summary>
            public override RectTransform ModalContainerRTransform => m_ModalContainer!.RTransform;
            public override CanvasGroup CGroup                     => m_CGroup!;
            public override IScreen? CurrentScreen                 => null;

            internal StandardLevelDetailView? standardLevelDetailView;
            internal static UIPatch? Instance;

            private void Start()
            {
                Instance = this;

                // Relies on the game's hierarchy placing the ViewController exactly three parents
                // above the detail view.
                var viewController = standardLevelDetailView!.transform.parent.parent.parent.GetComponent<ViewController>();
                m_RTransform = viewController.GetComponent<RectTransform>();
                m_CGroup     = viewController.GetComponent<CanvasGroup>();

                // Modal container
                m_ModalContainer = HLayoutFactory.Create("ModalContainer", viewController.transform);
                // Layout group and size fitter are disabled so the modals, which stretch to fill
                // the container, are not rearranged.
                m_ModalContainer.HOrVLayoutGroup!.enabled = false;
                m_ModalContainer.CSizeFitter!.enabled = false;
                m_ModalContainer.RTransform.anchoredPosition = new Vector2(5f, 0f);
                // Hidden until the first modal is shown.
                m_ModalContainer.gameObject.SetActive(false);
                // ignoreParentGroups keeps the container clickable after ShowModal sets
                // blocksRaycasts to false on the view's CanvasGroup.
                m_ModalContainer.gameObject.AddComponent<CanvasGroup>().ignoreParentGroups = true;

                // Tooltip
                m_Tooltip = Tooltip.Create(base.transform as RectTransform);
            }

            private void OnDestroy()
            {
                Instance = null;
            }

            // Activation event forwarders
            public override void __Activate(IScreen p_Screen) { }
            public override void __Deactivate() { }

            // Modals
            public t_ModalType CreateModal<t_ModalType>() where t_ModalType : IModal
            {
                // The GameObject is built with a RectTransform, the modal component and the image
                // component type given by Override_UnityComponent_Image.
                var modalObject = new GameObject(typeof(t_ModalType).FullName, typeof(RectTransform), typeof(t_ModalType), Override_UnityComponent_Image);
                var modal = modalObject.GetComponent<t_ModalType>();

                modal.RTransform.SetParent(m_ModalContainer!.RTransform, false);

                // Anchors span the full container with zero offset and size, so the modal covers
                // the whole view.
                modal.RTransform.anchorMin = new Vector2(0f, 0f);
                modal.RTransform.anchorMax = new Vector2(1f, 1f);
                modal.RTransform.pivot = new Vector2(0.5f, 0.5f);
                modal.RTransform.anchoredPosition = new Vector2(0f, 0f);
                modal.RTransform.sizeDelta = new Vector2(0f, 0f);

                var image = modalObject.GetComponent(Override_UnityComponent_Image) as Image;
                image!.material = Override_GetUIMaterial!.Invoke();
                image.raycastTarget = true;
                image.pixelsPerUnitMultiplier = 1f;
                image.type = Image.Type.Sliced;
                image.sprite = GetUIRoundBGSprite!.Invoke();
                // Backdrop is a sliced, rounded sprite in black at 80% opacity that takes
                // raycasts.
                image.color = ColorU.WithAlpha(Color.black, 0.8f);

                // Created hidden; ShowModal activates it.
                modal.gameObject.SetActive(false);
                return modal;
            }
            public override void ShowModal(IModal p_Modal)
            {
                // Only modals parented to this container, as CreateModal does, are accepted; a
                // destroyed modal also counts as null here.
                if (!p_Modal || p_Modal.RTransform.parent != m_ModalContainer!.RTransform)
                {
                    ChatPlexSDK.Logger.Error("[Patches][PStandardLevelDetailView.UIPatchShowModal] Null or invalid parented modal, not showing!");
                    return;
                }

                // Showing a modal that is already active does nothing, so the count is not
                // incremented twice.
                if (!p_Modal.gameObject.activeSelf)
                {
                    m_ModalShowCount ++;
                    // Only the first open modal brings the container to the top, shows it and
                    // stops the view's own UI from taking clicks.
                    if (m_ModalShowCount == 1)
                    {
                        m_ModalContainer!.RTransform.SetAsLastSibling();
                        m_ModalContainer!.gameObject.SetActive(true);

                        CGroup.enabled = true;
                        CGroup.blocksRaycasts = false;
                    }

                    // The newest modal is drawn above any others already open.
                    p_Modal.transform.SetAsLastSibling();
                    p_Modal.VController = this;

                    p_Modal.gameObject.SetActive(true);
                    try
                    {
                        // If OnShow throws, the error is logged and the modal stays active and
                        // counted.
                        p_Modal.OnShow();
                    }
                    catch (Exception e)
                    {
                        ChatPlexSDK.Logger.Error("[Patches][PStandardLevelDetailView.UIPatchShowModal] Error:");
                        ChatPlexSDK.Logger.Error(e);
                    }
                }
            }
            public override void CloseModal(IModal p_Modal)
            {
                if (!p_Modal || p_Modal.RTransform.parent != m_ModalContainer!.RTransform)
                {
                    ChatPlexSDK.Logger.Error("[Patches][PStandardLevelDetailView.UIPatchCloseModal] Null or invalid parented modal, not closing!");
                    return;
                }

                // Closing a modal that is already hidden does nothing.
                if (p_Modal.gameObject.activeSelf)
                {
                    try
                    {
                        p_Modal.OnClose();
                    }
                    catch (Exception e)
                    {
                        ChatPlexSDK.Logger.Error("[Patches][PStandardLevelDetailView.UIPatchCloseModal] Error:");
                        ChatPlexSDK.Logger.Error(e);
                    }
                    p_Modal.gameObject.SetActive(false);

                    m_ModalShowCount --;
                    // E.g. with two open modals the first close leaves 1, and the second reaches 0
                    // and calls CloseAllModals, which hides the container and restores raycast
                    // blocking.
                    if (m_ModalShowCount <= 0)
                        CloseAllModals();
                }
            }
            public override void CloseAllModals()
            {
                // Unlike CloseModal, OnClose here is not wrapped in a try block.
                foreach (Transform tmpModal in m_ModalContainer!.RTransform)
                {
                    var modal = tmpModal.GetComponent<IModal>();
                    // Children without an IModal component give null and are skipped.
                    if (modal && modal.gameObject.activeSelf)
                    {
                        modal.OnClose();
                        modal.gameObject.SetActive(false);
                    }
                }
                // The count is reset to zero regardless of how many modals were actually open.
                m_ModalShowCount = 0;

                m_ModalContainer!.gameObject.SetActive(false);
                CGroup.blocksRaycasts = true;
            }

            public override void ShowColorPickerModal(Color p_Value, bool p_Opacity, Action<Color> p_Callback, Action? p_CancelCallback)
            {
                if (!m_ColorPickerModal)
                    m_ColorPickerModal = CreateModal<ColorPicker>();
            
                // ShowModal runs before Init, so OnShow sees the modal before it receives these
                // values; the other Show methods below follow the same order.
                ShowModal(m_ColorPickerModal!);
                m_ColorPickerModal!.Init(p_Value, p_Opacity, p_Callback, p_CancelCallback);
            }
            public override void ShowConfirmationModal(string p_Message, Action<bool> p_Callback)
            {
                if (!m_ConfirmationModal)
                    m_ConfirmationModal = CreateModal<Confirmation>();
            
                ShowModal(m_ConfirmationModal!);
                m_ConfirmationModal!.Init(p_Message, p_Callback);
            }
            public override void ShowDropdownModal(List<string> p_Options, string p_Selected, Action<string> p_Callback)
            {
                if (!m_DropdownModal)
                    m_DropdownModal = CreateModal<Dropdown>();
            
                ShowModal(m_DropdownModal!);
                m_DropdownModal!.Init(p_Options, p_Selected, p_Callback);
            }
            public override void ShowKeyboardModal(string p_Value, Action<string> p_Callback, Action? p_CancelCallback = null, List<(string, Action, string)>? p_CustomKeys = null)
            {
                if (!m_KeyboardModal)
                    m_KeyboardModal = CreateModal<Keyboard>();
            
                ShowModal(m_KeyboardModal!);
                m_KeyboardModal!.Init(p_Value, p_Callback, p_CancelCallback, p_CustomKeys);
            }
            public override void ShowLoadingModal(string p_Message = "", bool p_CancelButton = false, Action? p_CancelCallback = null)
            {
                if (!m_LoadingModal)
                    m_LoadingModal = CreateModal<Loading>();
            
                ShowModal(m_LoadingModal!);
                m_LoadingModal!.Init(p_Message, p_CancelButton, p_CancelCallback);
            }
            public override void ShowMessageModal(string p_Message, Action? p_Callback = null)
            {
                if (!m_MessageModal)
                    m_MessageModal = CreateModal<Message>();
            
                ShowModal(m_MessageModal!);
                m_MessageModal!.Init(p_Message, p_Callback);
            }

            /// <summary>
            /// These assume ShowKeyboardModal or ShowLoadingModal has already created the modal.
            /// </summary>
            public override string KeyboardModal_GetValue() => m_KeyboardModal!.GetValue();
            public override void KeyboardModal_SetValue(string p_Value) => m_KeyboardModal!.SetValue(p_Value);
            public override void KeyboardModal_Append(string p_ToAppend) => m_KeyboardModal!.Append(p_ToAppend);

            public override void LoadingModal_SetMessage(string p_Message) => m_LoadingModal!.SetMessage(p_Message);

            /// <summary>
            /// Closing a modal that was never created passes null, which CloseModal logs and
            /// ignores.
            /// </summary>
            public override void CloseColorPickerModal() => CloseModal(m_ColorPickerModal!);
            public override void CloseConfirmationModal() => CloseModal(m_ConfirmationModal!);
            public override void CloseDropdownModal() => CloseModal(m_DropdownModal!);
            public override void CloseKeyboardModal() => CloseModal(m_KeyboardModal!);
            public override void CloseLoadingModal() => CloseModal(m_LoadingModal!);
            public override void CloseMessageModal() => CloseModal(m_MessageModal!);

            // Tooltip
            public override void ShowTooltip(Vector3 p_Position, string p_Text)
            {
                // Brought in front of its siblings each time so the tooltip is not hidden behind
                // later UI.
                m_Tooltip!.transform.SetAsLastSibling();
                m_Tooltip!.Show(p_Position, p_Text);
            }
            public override void HideTooltip()
            {
                m_Tooltip!.Hide();
            }
        }
    }
}
