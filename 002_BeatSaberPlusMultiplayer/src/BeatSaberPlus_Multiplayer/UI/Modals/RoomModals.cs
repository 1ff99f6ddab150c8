/*
 * Two selection modals that hand their result to a callback set through Init. CreateRoomModal
 * builds its room-type buttons on first show; a click closes the modal and passes the chosen type
 * to the callback. RoomListModal asks the load balancer for rooms matching the search text and
 * lists them, enabling Join only while a room is selected; Join passes the selected room, or null
 * when none is selected. Each refresh and each close cancels the request still in flight. Replies
 * are applied on the Unity main thread and only while the modal is still active. If Init was never
 * called, a choice just closes the modal.
 */
using BeatSaberPlus_Multiplayer.Models.LoadBalancer;
using BeatSaberPlus_Multiplayer.Network.Packets;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.UI.Data;
using CP_SDK.Network;
using CP_SDK.Network.WebClientUnity;
using CP_SDK.Unity;
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.UI.Data;
using CP_SDK.XUI;
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace BeatSaberPlus_Multiplayer.UI.Modals
{
	/*
	 * Desc: Room type selection modal
	 */
	public sealed class CreateRoomModal : IModal
	{
		/// <summary>
		/// This guard lets OnShow reuse the same UI when the modal is shown again.
		/// </summary>
		private bool m_WasInit                                  = false;
		private Action<ERoomType> m_Callback                    = null;
		
		/*
		 * On show event, generate our elements
		 * 
		 */
		public override void OnShow()
		{
			if (m_WasInit == true)
				return;
			
			IXUIElement[] l_Buttons = new IXUIElement[]
			{
				XUIPrimaryButton.Make("Normal", () => OnXButton(ERoomType.Normal)),
				XUIPrimaryButton.Make("Fit Beat", () => OnXButton(ERoomType.FitBeat)),
				XUIPrimaryButton.Make("Tournament", () => OnXButton(ERoomType.Tournament)),
				
				XUISecondaryButton.Make("Close", OnCloseButton)
			};
			
			Templates.ModalRectLayout
				(
					Templates.TitleBar("Room Type"),
					
					XUIVLayout.Make
					(
						l_Buttons
					)
					.OnReady((x) =>
					{
						x.CSizeFitter.horizontalFit = x.CSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
					})
					.OnReady((x) =>
					{
						x.HOrVLayoutGroup.childForceExpandWidth = true;
					})
					.ForEachDirect<XUIPrimaryButton>((x) =>
					{
						// All three room-type buttons and Close get the same 40 by 8 size.
						x.SetWidth(40f).SetHeight(8f);
					})
					.ForEachDirect<XUISecondaryButton>((x) =>
					{
						x.SetWidth(40f).SetHeight(8f);
					})
				)
				.BuildUI(this.transform);

			m_WasInit = true;
		}

		/*
		 * On close event, nothing to do actually
		 * 
		 */
		public override void OnClose() {}

		/*
		 * Initialize modal
		 * 
		 * @param Action<ERoomType> p_Callback: Action invoked with final result
		 */
		internal void Init(Action<ERoomType> p_Callback)
		{
			m_Callback = p_Callback;
		}

		/*
		 * On close button clicked
		 *
		 */
		private void OnCloseButton()
		{
			VController.CloseModal(this);
		}

		/*
		 * On x button clicked
		 *
		 * @param ERoomType p_RoomType: Room type
		 */
		private void OnXButton(ERoomType p_RoomType)
		{
			// The modal closes before the callback runs, so it stays closed even if the callback
			// throws; the exception is logged, not rethrown.
			VController.CloseModal(this);

			try
			{
				m_Callback?.Invoke(p_RoomType);
			}
			catch (Exception l_Exception)
			{
				Logger.Instance.Error("[UI.Modals][CreateRoomModal.OnXButton] Error:");
				Logger.Instance.Error(l_Exception);
			}
		}
	}
	
	/*
	 * Desc: Room list selection modal
	 */
	public sealed class RoomListModal : IModal
	{
		/// <summary>
		/// A null list also serves as the "UI not built yet" check in OnShow.
		/// </summary>
		private XUIVVList m_RoomList            = null;
		private XUITextInput m_SearchInput      = null;
		private XUIPrimaryButton m_JoinButton   = null;

		private Action<Room> m_Callback                 = null;
		/// <summary>
		/// This holds the source for the current fetch only; every refresh replaces it.
		/// </summary>
		private CancellationTokenSource m_CancellationToken = null;

		
		/*
		 * On show event, generate our elements
		 * 
		 */
		public override void OnShow()
		{
			if (m_RoomList == null)
			{
				Templates.ModalRectLayout
					(
						Templates.TitleBar("Public rooms"),
						
						XUIHLayout.Make
						(
							XUITextInput.Make("Search...")
								.OnValueChanged(_ => { RefreshRoomList(); })
								.Bind(ref m_SearchInput),
							
							XUIPrimaryButton.Make("🔁", RefreshRoomList)
						)
						.OnReady((x) =>
						{
							x.CSizeFitter.horizontalFit = x.CSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
						})
						.OnReady((x) =>
						{
							x.HOrVLayoutGroup.childForceExpandWidth = true;
						})
						.SetPadding(0),

						XUIVLayout.Make
						(
							XUIVVList.Make()
								.SetListCellPrefab(ListCellPrefabs<RoomListCell>.Get())
								.OnListItemSelected(OnRoomSelected)
								.Bind(ref m_RoomList)
							
						)
						.SetWidth(100f).SetHeight(40f)
						.SetSpacing(0f)
						.SetPadding(0)
						.SetBackground(true, UISystem.ListBGColor)
						.OnReady((x) =>
						{
							x.CSizeFitter.horizontalFit = x.CSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
						})
						.OnReady((x) =>
						{
							x.HOrVLayoutGroup.childForceExpandWidth = true;
						})
						.OnReady((x) =>
						{
							x.HOrVLayoutGroup.childForceExpandHeight = true;
						}),

						XUIHLayout.Make
						(
							XUISecondaryButton.Make("Close", OnCloseButton)
								.SetWidth(20f),

							XUIPrimaryButton.Make("Join", OnJoinButton)
								.SetWidth(20f)
								.Bind(ref m_JoinButton)
						)
						.SetPadding(0)
						
						
					)
				.BuildUI(this.transform);
			}

			// The search text is reset on every show, so each opening starts by fetching with an
			// empty query.
			m_SearchInput.SetValue(string.Empty, false);
			RefreshRoomList();
		}

		/*
		 * On close event
		 *
		 */
		public override void OnClose()
		{
			// Cancelling here keeps a late reply from touching the list after the modal closes.
			m_CancellationToken?.Cancel();
			m_CancellationToken = null;
		}

		/*
		 * Initialize modal
		 * 
		 * @param Action<Room> p_Callback: Action invoked with final result
		 */
		public void Init(Action<Room> p_Callback)
		{
			m_Callback = p_Callback;
		}

		/*
		 * On close button clicked
		 *
		 */
		private void OnCloseButton()
		{
			VController.CloseModal(this);
		}

		/*
		 * On join button clicked
		 *
		 */
		private void OnJoinButton()
		{
			VController.CloseModal(this);

			IListItem l_SelectedItem    = m_RoomList.Element.GetSelectedItem();
			// With no selection the callback receives null instead of a room.
			Room l_Room                 = (l_SelectedItem == null) ? null : (l_SelectedItem as RoomListItem).RoomEntry;

			try
			{
				m_Callback?.Invoke(l_Room);
			}
			catch (Exception l_Exception)
			{
				Logger.Instance.Error("[UI.Modals][RoomListModal.OnJoinButton] Error:");
				Logger.Instance.Error(l_Exception);
			}
		}

		/*
		 * Refresh room list for current search
		 *
		 */
		private void RefreshRoomList()
		{
			// Join is disabled and the list cleared because the earlier selection no longer
			// exists.
			m_JoinButton.SetInteractable(false);

			m_RoomList.SetListItems(null);
			VController.ShowLoadingModal("Fetching rooms...");
			
			// Cancelling the earlier request stops a slower reply to an older search from
			// overwriting newer results.
			m_CancellationToken?.Cancel();
			m_CancellationToken = null;

			m_CancellationToken = new CancellationTokenSource();

			// The search text is URI-escaped, so for example "a b" is sent as findRoom=a%20b.
			GlobalClient.GetAsync($"{Constants.LoadBalancerEndpoint}/?version={CMsgAuth.PROTOCOL_VERSION}&findRoom={Uri.EscapeDataString(m_SearchInput.Element.GetValue())}", m_CancellationToken.Token, (p_Result) =>
			{
				// An HTTP failure, an unreadable body or the reply's error flag all end here. Only
				// the loading modal is closed, and the list stays empty.
				if (p_Result.IsSuccessStatusCode == false || !p_Result.TryGetObject<FindRoomReply>(out FindRoomReply l_FindRoomReply) || l_FindRoomReply.error)
				{
					// The reply callback may run off the main thread, so UI work is queued to the
					// Unity main thread.
					MTMainThreadInvoker.Enqueue(() =>
					{
						// The modal may have been closed while the request was running; in that
						// case nothing is done.
						if (gameObject.activeInHierarchy == false)
							return;
						
						VController.CloseLoadingModal();
					});
					
					return;
				}

				MTMainThreadInvoker.Enqueue(() =>
				{
					if (gameObject.activeInHierarchy == false)
						return;

					// A null or empty room array leaves the list empty, since it was cleared
					// before the request.
					if (l_FindRoomReply.rooms != null && l_FindRoomReply.rooms.Length != 0)
					{
						m_RoomList.SetListItems
						(
							l_FindRoomReply.rooms.Select((x) =>
							{
								return new RoomListItem(x);
							})
							.ToList()
						); 
					}

					VController.CloseLoadingModal();
				});
			});
		}

		/*
		 * On room selected
		 *
		 * @param IListItem p_Selected: Selected room
		 */
		private void OnRoomSelected(IListItem p_Selected)
		{
			// Join is enabled only for a RoomListItem selection; a null selection (deselecting)
			// disables it again.
			if (p_Selected == null || !(p_Selected is RoomListItem))
			{
				m_JoinButton.SetInteractable(false);
				return;
			}

			m_JoinButton.SetInteractable(true);
		}
	}
}
