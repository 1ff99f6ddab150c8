/*
 * Polls the VR controllers once per frame and exposes the results as static state for other code
 * to read. Update reads the unscaled real time once and passes it first to the trigger pass and
 * then to the thumbstick pass. Each pass stores raw values, on/off states, and one-frame pressed
 * and released flags, with a short freeze window that debounces changes. Triggers also fire static
 * events and track how long they have been held. Thumbstick readings come either from the game's
 * controller objects or from named input axes, depending on the loaded XR device name.
 */
using System;
using UnityEngine;
using UnityEngine.XR;

namespace PelviVik
{
	[DefaultExecutionOrder(0)]
	public class Inputs: MonoBehaviourSingleton<Inputs>
	{
		/// <summary>
		/// Reads and writes go straight through to PluginConfig.instance, so setting this changes
		/// the stored config value, not a local copy.
		/// </summary>
		public static float triggerThreshold
		{
			get => PluginConfig.instance.triggerThreshold;
			set => PluginConfig.instance.triggerThreshold = value;
		}
		public static float thumbstickThreshold
		{
			get => PluginConfig.instance.thumbstickThreshold;
			set => PluginConfig.instance.thumbstickThreshold = value;
		}
		/// <summary>
		/// Computed once when the class is first used. If the loaded device name contains "OpenXR"
		/// (case is ignored), thumbsticks are read from the controller objects; otherwise they are
		/// read from input axes.
		/// </summary>
		private static readonly bool oculusSDK = XRSettings.loadedDeviceName.IndexOf("OpenXR", StringComparison.OrdinalIgnoreCase) >= 0;

		#region triggers
		// left trigger
		public static float leftTriggerValue { get; private set; } = 0f;
		public static bool leftTrigger { get; private set; } = false;
		public static bool leftTriggerPressed { get; private set; } = false;
		public static bool leftTriggerReleased { get; private set; } = false;
		public static event Action leftTriggerPressedEvent;
		public static event Action leftTriggerReleasedEvent;
		public static float leftTriggerTime { get; private set; } = 0f;

		// right trigger
		public static float rightTriggerValue { get; private set; } = 0f;
		public static bool rightTrigger { get; private set; } = false;
		public static bool rightTriggerPressed { get; private set; } = false;
		public static bool rightTriggerReleased { get; private set; } = false;
		public static event Action rightTriggerPressedEvent;
		public static event Action rightTriggerReleasedEvent;
		public static float rightTriggerTime { get; private set; } = 0f;

		// both triggers
		public static event Action bothTriggerPressedEvent;
		public static event Action bothTriggerReleasedEvent;

		// two triggers
		public static bool bothTrigger { get; private set; } = false;
		public static float bothTriggersTime { get; private set; } = 0f;

		// any trigger
		public static event Action anyTriggerPressedEvent;
		public static event Action anyTriggerReleasedEvent;

		// any trigger
		public static bool anyTrigger { get; private set; } = false;
		public static float anyTriggersTime { get; private set; } = 0f;

		/// <summary>
		/// Debounce window in seconds. Once a trigger change is accepted, further changes on that
		/// trigger are ignored until this much real time has passed.
		/// </summary>
		private static readonly float triggerFreezeTime = 0.01f;

		private static bool leftTriggerPreviousState = false;
		private static float leftTriggerFreezeEndTime = 0f;
		/// <summary>
		/// A value of 0 means the trigger is not held. The both and any timers and the both events
		/// use this sentinel, not the bool state.
		/// </summary>
		private static float leftTriggerPressTime = 0f;

		private static bool rightTriggerPreviousState = false;
		private static float rightTriggerFreezeEndTime = 0f;
		private static float rightTriggerPressTime = 0f;

		/// <summary>
		/// Pressed and Released stay true only on the frame a change is accepted. Events run
		/// synchronously inside this call, and the left trigger is processed before the right. A
		/// left handler therefore still sees the right trigger's state from the previous frame.
		/// </summary>
		private static void UpdateTriggerValues(float time)
		{
			// left trigger
			leftTriggerValue = UnityEngine.Input.GetAxis("Oculus_CrossPlatform_PrimaryIndexTrigger");
			leftTrigger = leftTriggerValue > triggerThreshold;
			// a change only counts once the freeze time is over
			if(leftTrigger != leftTriggerPreviousState && time > leftTriggerFreezeEndTime)
			{
				leftTriggerFreezeEndTime = time + triggerFreezeTime;
				leftTriggerPreviousState = leftTrigger;

				leftTriggerPressed = leftTrigger;
				if(leftTriggerPressed)
				{
					leftTriggerPressTime = time;
					leftTriggerPressedEvent?.Invoke();
					// Fires on every trigger press, including when the other trigger is already
					// held.
					anyTriggerPressedEvent?.Invoke();
					// Fires the both event only if the other trigger is already held. If both
					// triggers cross the threshold on the same frame, this check fails for the
					// left trigger. The right trigger's check then sees the left press time and
					// fires the event once.
					if(rightTriggerPressTime > 0f)
					{
						bothTriggerPressedEvent?.Invoke();
					}
				}

				leftTriggerReleased = !leftTrigger;
				if(leftTriggerReleased)
				{
					leftTriggerPressTime = 0f;
					leftTriggerReleasedEvent?.Invoke();
					anyTriggerReleasedEvent?.Invoke();
					// Fires the both-released event when one trigger is let go while the other is
					// still held, so only the first release of the pair triggers it.
					if(rightTriggerPressTime > 0f)
					{
						bothTriggerReleasedEvent?.Invoke();
					}
				}
			}
			else
			{
				leftTriggerPressed = false;
				leftTriggerReleased = false;
			}
			// how long the left trigger has been held
			if(leftTriggerPressTime > 0f)
			{
				leftTriggerTime = time - leftTriggerPressTime;
			}
			else
			{
				leftTriggerTime = 0f;
			}

			// right trigger
			rightTriggerValue = UnityEngine.Input.GetAxis("Oculus_CrossPlatform_SecondaryIndexTrigger");
			rightTrigger = rightTriggerValue > triggerThreshold;
			// a change only counts once the freeze time is over
			if(rightTrigger != rightTriggerPreviousState && time > rightTriggerFreezeEndTime)
			{
				rightTriggerFreezeEndTime = time + triggerFreezeTime;
				rightTriggerPreviousState = rightTrigger;

				rightTriggerPressed = rightTrigger;
				if(rightTriggerPressed)
				{
					rightTriggerPressTime = time;
					rightTriggerPressedEvent?.Invoke();
					anyTriggerPressedEvent?.Invoke();
					if(leftTriggerPressTime > 0f)
					{
						bothTriggerPressedEvent?.Invoke();
					}
				}

				rightTriggerReleased = !rightTrigger;
				if(rightTriggerReleased)
				{
					rightTriggerPressTime = 0f;
					rightTriggerReleasedEvent?.Invoke();
					anyTriggerReleasedEvent?.Invoke();
					if(leftTriggerPressTime > 0f)
					{
						bothTriggerReleasedEvent?.Invoke();
					}
				}
			}
			else
			{
				rightTriggerPressed = false;
				rightTriggerReleased = false;
			}
			// how long the right trigger has been held
			if(rightTriggerPressTime > 0f)
			{
				rightTriggerTime = time - rightTriggerPressTime;
			}
			else
			{
				rightTriggerTime = 0f;
			}

			// both triggers
			bothTrigger = leftTrigger && rightTrigger;
			if(leftTriggerPressTime > 0f && rightTriggerPressTime > 0f)
			{
				// Measures time since the later of the two presses. For example, left pressed at
				// 10, right pressed at 12, and now 13 gives 1.
				bothTriggersTime = time - Mathf.Max(leftTriggerPressTime, rightTriggerPressTime);
			}
			else
			{
				bothTriggersTime = 0f;
			}

			// any trigger
			anyTrigger = leftTrigger || rightTrigger;
			if(leftTriggerPressTime > 0f || rightTriggerPressTime > 0f)
			{
				// When only one trigger is held, the other press time is 0, so Max picks the held
				// trigger's time. When both are held, this is also measured from the later press:
				// presses at 10 and 12 with time 13 give 1, not 3.
				anyTriggersTime = time - Mathf.Max(leftTriggerPressTime, rightTriggerPressTime);
			}
			else
			{
				anyTriggersTime = 0f;
			}
		}

		#endregion
		#region thumbsticks
		// left hand
		private static float _leftThumbstickHorizontalValue = 0f;
		private static float _leftThumbstickVerticalValue = 0f;

		/// <summary>
		/// Copies of the raw axes that ChangeToPulse reshapes. The raw fields stay untouched for
		/// the direction checks.
		/// </summary>
		private static float _leftThumbstickHorizontalValue2 = 0f;
		private static float _leftThumbstickVerticalValue2 = 0f;

		public static float leftThumbstickHorizontalValue { get => _leftThumbstickHorizontalValue; }
		public static float leftThumbstickVerticalValue { get => _leftThumbstickVerticalValue; }

		public static float leftThumbstickHorizontalValue2 { get => _leftThumbstickHorizontalValue2; }
		public static float leftThumbstickVerticalValue2 { get => _leftThumbstickVerticalValue2; }

		public static bool leftThumbstickLeft { get; private set; } = false;
		public static bool leftThumbstickRight { get; private set; } = false;
		public static bool leftThumbstickUp { get; private set; } = false;
		public static bool leftThumbstickDown { get; private set; } = false;

		public static bool leftThumbstickLeftPressed { get; private set; } = false;
		public static bool leftThumbstickLeftReleased { get; private set; } = false;

		public static bool leftThumbstickRightPressed { get; private set; } = false;
		public static bool leftThumbstickRightReleased { get; private set; } = false;

		public static bool leftThumbstickUpPressed { get; private set; } = false;
		public static bool leftThumbstickUpReleased { get; private set; } = false;

		public static bool leftThumbstickDownPressed { get; private set; } = false;
		public static bool leftThumbstickDownReleased { get; private set; } = false;

		private static bool leftThumbstickLeftPreviousState = false;
		private static bool leftThumbstickRightPreviousState = false;
		private static bool leftThumbstickUpPreviousState = false;
		private static bool leftThumbstickDownPreviousState = false;
		/// <summary>
		/// A single freeze window is shared by all four directions of this stick.
		/// </summary>
		private static float leftThumbstickFreezeEndTime = 0f;

		// right hand
		private static float _rightThumbstickHorizontalValue = 0f;
		private static float _rightThumbstickVerticalValue = 0f;

		private static float _rightThumbstickHorizontalValue2 = 0f;
		private static float _rightThumbstickVerticalValue2 = 0f;

		public static float rightThumbstickHorizontalValue { get => _rightThumbstickHorizontalValue; }
		public static float rightThumbstickVerticalValue { get => _rightThumbstickVerticalValue; }

		public static float rightThumbstickHorizontalValue2 { get => _rightThumbstickHorizontalValue2; }
		public static float rightThumbstickVerticalValue2 { get => _rightThumbstickVerticalValue2; }

		public static bool rightThumbstickLeft { get; private set; } = false;
		public static bool rightThumbstickRight { get; private set; } = false;
		public static bool rightThumbstickUp { get; private set; } = false;
		public static bool rightThumbstickDown { get; private set; } = false;

		public static bool rightThumbstickLeftPressed { get; private set; } = false;
		public static bool rightThumbstickLeftReleased { get; private set; } = false;

		public static bool rightThumbstickRightPressed { get; private set; } = false;
		public static bool rightThumbstickRightReleased { get; private set; } = false;

		public static bool rightThumbstickUpPressed { get; private set; } = false;
		public static bool rightThumbstickUpReleased { get; private set; } = false;

		public static bool rightThumbstickDownPressed { get; private set; } = false;
		public static bool rightThumbstickDownReleased { get; private set; } = false;

		private static bool rightThumbstickLeftPreviousState = false;
		private static bool rightThumbstickRightPreviousState = false;
		private static bool rightThumbstickUpPreviousState = false;
		private static bool rightThumbstickDownPreviousState = false;
		private static float rightThumbstickFreezeEndTime = 0f;

		// any thumbstick
		public static float anyThumbstickHorizontalValue { get; private set; } = 0f;
		public static float anyThumbstickVerticalValue { get; private set; } = 0f;

		public static float anyThumbstickHorizontalValue2 { get; private set; } = 0f;
		public static float anyThumbstickVerticalValue2 { get; private set; } = 0f;

		/// <summary>
		/// The getter for the controller's "thumbstick" property is built on first use and then
		/// reused.
		/// </summary>
		private static readonly Lazy<PropertyAccessor<VRController, Vector2>.Getter> GetThumbstick = new Lazy<PropertyAccessor<VRController, Vector2>.Getter>(() =>
		 PropertyAccessor<VRController, Vector2>.GetGetter("thumbstick"));

		/// <summary>
		/// Nodes other than the left or right hand give 0 on both axes in either path.
		/// </summary>
		public static void GetThumbstickValues(XRNode node, out float x, out float y)
		{
			if(oculusSDK)
			{
				GetThumbstickValuesOculus(node, out x, out y);
			}
			else
			{
				GetThumbstickValuesSteamVR(node, out x, out y);
			}
		}

		private static void GetThumbstickValuesOculus(XRNode node, out float x, out float y)
		{
			VRController controller;

			if(node == XRNode.LeftHand)
			{
				controller = BeatSaber.leftVRController;
			}
			else if(node == XRNode.RightHand)
			{
				controller = BeatSaber.rightVRController;
			}
			else
			{
				controller = null;
			}

			// A missing controller object for the hand also gives 0 on both axes instead of a
			// read.
			if(controller != null)
			{
				// The getter takes the controller by ref, so it is read through the local
				// variable.
				var thumbstick = GetThumbstick.Value(ref controller);
				x = thumbstick.x;
				y = thumbstick.y;
			}
			else
			{
				x = 0.0f;
				y = 0.0f;
			}
		}

		private static void GetThumbstickValuesSteamVR(XRNode node, out float x, out float y)
		{
			if(node == XRNode.LeftHand)
			{
				x = UnityEngine.Input.GetAxis("HorizontalLeftHand");
				y = UnityEngine.Input.GetAxis("VerticalLeftHand");
			}
			else if(node == XRNode.RightHand)
			{
				x = UnityEngine.Input.GetAxis("HorizontalRightHand");
				y = UnityEngine.Input.GetAxis("VerticalRightHand");
			}
			else
			{
				x = 0.0f;
				y = 0.0f;
			}
		}

		/// <summary>
		/// Pushes whichever of the two floats has the larger absolute value further in its own positive/negative direction
		/// by a third of the other one's absolute value, clamped to [-1, 1]. The other float is left as it is.
		/// </summary>
		/// <param name="A"></param>
		/// <param name="a"></param>
		private static void ChangeToPulse(ref float A, ref float a)
		{
			// If the absolute values are equal, the else branch runs and the second argument is
			// the one moved. For example, A = 0.6 and a = -0.3 give a distance of 0.1, so A
			// becomes 0.7. With A = 0.9, the result clamps to 1. When a value is exactly 0, it
			// moves in the negative direction, but by 0.
			if(Mathf.Abs(A) > Mathf.Abs(a))
			{
				var distance = Mathf.Abs(a) / 3.0f;
				if(A > 0.0f)
				{
					A = Mathf.Clamp(A + distance, -1.0f, 1.0f);
				}
				else
				{
					A = Mathf.Clamp(A - distance, -1.0f, 1.0f);
				}
			}
			else
			{
				var distance = Mathf.Abs(A) / 3.0f;
				if(a > 0.0f)
				{
					a = Mathf.Clamp(a + distance, -1.0f, 1.0f);
				}
				else
				{
					a = Mathf.Clamp(a - distance, -1.0f, 1.0f);
				}
			}
		}

		/// <summary>
		/// Returns whichever float has a larger absolute value
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static float MaxAbs(float a, float b)
		{
			// On a tie, including when both values are 0, b is returned. Callers pass the right
			// hand as b.
			if(Mathf.Abs(a) > Mathf.Abs(b))
			{
				return a;
			}
			return b;
		}

		/// <summary>
		/// Thumbstick counterpart of triggerFreezeTime, also in seconds.
		/// </summary>
		private static readonly float thumbstickFreezeTime = 0.01f;

		private static void UpdateThumbstickValues(float time)
		{
			// left hand
			GetThumbstickValues(XRNode.LeftHand, out _leftThumbstickHorizontalValue, out _leftThumbstickVerticalValue);

			_leftThumbstickHorizontalValue2 = _leftThumbstickHorizontalValue;
			_leftThumbstickVerticalValue2 = _leftThumbstickVerticalValue;

			ChangeToPulse(ref _leftThumbstickHorizontalValue2, ref _leftThumbstickVerticalValue2);

			leftThumbstickLeft = _leftThumbstickHorizontalValue < -thumbstickThreshold;
			leftThumbstickRight = _leftThumbstickHorizontalValue > thumbstickThreshold;
			// A negative vertical value counts as Up and a positive one as Down. Keep this mapping
			// in mind when reading these flags.
			leftThumbstickUp = _leftThumbstickVerticalValue < -thumbstickThreshold;
			leftThumbstickDown = _leftThumbstickVerticalValue > thumbstickThreshold;

			// Cleared every frame, so each pressed or released flag is true for at most the one
			// frame its change is accepted.
			leftThumbstickLeftPressed = false;
			leftThumbstickLeftReleased = false;
			leftThumbstickRightPressed = false;
			leftThumbstickRightReleased = false;
			leftThumbstickUpPressed = false;
			leftThumbstickUpReleased = false;
			leftThumbstickDownPressed = false;
			leftThumbstickDownReleased = false;

			// changes only count once the freeze time is over
			if(time > leftThumbstickFreezeEndTime)
			{
				leftThumbstickFreezeEndTime = time + thumbstickFreezeTime;

				if(leftThumbstickLeft != leftThumbstickLeftPreviousState)
				{
					leftThumbstickLeftPreviousState = leftThumbstickLeft;
					leftThumbstickLeftPressed = leftThumbstickLeft;
					leftThumbstickLeftReleased = !leftThumbstickLeft;
				}
				if(leftThumbstickRight != leftThumbstickRightPreviousState)
				{
					leftThumbstickRightPreviousState = leftThumbstickRight;
					leftThumbstickRightPressed = leftThumbstickRight;
					leftThumbstickRightReleased = !leftThumbstickRight;
				}
				if(leftThumbstickUp != leftThumbstickUpPreviousState)
				{
					leftThumbstickUpPreviousState = leftThumbstickUp;
					leftThumbstickUpPressed = leftThumbstickUp;
					leftThumbstickUpReleased = !leftThumbstickUp;
				}
				if(leftThumbstickDown != leftThumbstickDownPreviousState)
				{
					leftThumbstickDownPreviousState = leftThumbstickDown;
					leftThumbstickDownPressed = leftThumbstickDown;
					leftThumbstickDownReleased = !leftThumbstickDown;
				}
			}

			// right hand
			GetThumbstickValues(XRNode.RightHand, out _rightThumbstickHorizontalValue, out _rightThumbstickVerticalValue);

			_rightThumbstickHorizontalValue2 = _rightThumbstickHorizontalValue;
			_rightThumbstickVerticalValue2 = _rightThumbstickVerticalValue;

			ChangeToPulse(ref _rightThumbstickHorizontalValue2, ref _rightThumbstickVerticalValue2);

			rightThumbstickLeft = _rightThumbstickHorizontalValue < -thumbstickThreshold;
			rightThumbstickRight = _rightThumbstickHorizontalValue > thumbstickThreshold;
			rightThumbstickUp = _rightThumbstickVerticalValue < -thumbstickThreshold;
			rightThumbstickDown = _rightThumbstickVerticalValue > thumbstickThreshold;

			rightThumbstickLeftPressed = false;
			rightThumbstickLeftReleased = false;
			rightThumbstickRightPressed = false;
			rightThumbstickRightReleased = false;
			rightThumbstickUpPressed = false;
			rightThumbstickUpReleased = false;
			rightThumbstickDownPressed = false;
			rightThumbstickDownReleased = false;

			// changes only count once the freeze time is over
			if(time > rightThumbstickFreezeEndTime)
			{
				rightThumbstickFreezeEndTime = time + thumbstickFreezeTime;

				if(rightThumbstickLeft != rightThumbstickLeftPreviousState)
				{
					rightThumbstickLeftPreviousState = rightThumbstickLeft;
					rightThumbstickLeftPressed = rightThumbstickLeft;
					rightThumbstickLeftReleased = !rightThumbstickLeft;
				}
				if(rightThumbstickRight != rightThumbstickRightPreviousState)
				{
					rightThumbstickRightPreviousState = rightThumbstickRight;
					rightThumbstickRightPressed = rightThumbstickRight;
					rightThumbstickRightReleased = !rightThumbstickRight;
				}
				if(rightThumbstickUp != rightThumbstickUpPreviousState)
				{
					rightThumbstickUpPreviousState = rightThumbstickUp;
					rightThumbstickUpPressed = rightThumbstickUp;
					rightThumbstickUpReleased = !rightThumbstickUp;
				}
				if(rightThumbstickDown != rightThumbstickDownPreviousState)
				{
					rightThumbstickDownPreviousState = rightThumbstickDown;
					rightThumbstickDownPressed = rightThumbstickDown;
					rightThumbstickDownReleased = !rightThumbstickDown;
				}
			}

			// any thumbstick
			anyThumbstickHorizontalValue = MaxAbs(_leftThumbstickHorizontalValue, _rightThumbstickHorizontalValue);
			anyThumbstickVerticalValue = MaxAbs(_leftThumbstickVerticalValue, _rightThumbstickVerticalValue);
			anyThumbstickHorizontalValue2 = MaxAbs(_leftThumbstickHorizontalValue2, _rightThumbstickHorizontalValue2);
			anyThumbstickVerticalValue2 = MaxAbs(_leftThumbstickVerticalValue2, _rightThumbstickVerticalValue2);
		}
		#endregion
		/// <summary>
		/// Unity calls this only while this component is active and enabled. When that stops, every
		/// static value keeps its last state.
		/// </summary>
		private void Update()
		{
			// Real time since startup ignores Time.timeScale, so the freeze windows and hold
			// timers keep running while game time is paused or slowed. Both passes share this one
			// reading.
			float time = Time.realtimeSinceStartup;
			UpdateTriggerValues(time);
			UpdateThumbstickValues(time);
		}
	}
}
