// Stand-in for the game's UI framework (HMUI: view controllers, flow coordinators, curved texts, images,
// modal views, sliders), its VR input (VRUIControls, VRController, haptics), Zenject's container and
// Polyglot's localisation, plain: presenting a flow coordinator activates its views, as the game's screen
// system does; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Libraries.HM.HMLib.VR;
using UnityEngine;
using UnityEngine.XR;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BSML")]

namespace HMUI
{
    public class ViewController : MonoBehaviour
    {
        private bool _wasActivated;

        public enum AnimationDirection
        {
            Horizontal,
            Vertical
        }

        public enum AnimationType
        {
            None,
            In,
            Out
        }

        public bool isActivated { get; private set; }

        public bool isInViewControllerHierarchy => isActivated;

        protected virtual void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
        }

        protected virtual void DidDeactivate(bool removedFromHierarchy, bool screenSystemDisabling)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void Activate(bool addedToHierarchy)
        {
            gameObject.SetActive(true);
            bool firstActivation = !_wasActivated;
            _wasActivated = true;
            isActivated = true;
            DidActivate(firstActivation, addedToHierarchy, false);
        }

        internal void Deactivate(bool removedFromHierarchy)
        {
            if (isActivated)
            {
                isActivated = false;
                DidDeactivate(removedFromHierarchy, false);
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>A screen of the menu: a title, a back button and the views on its main, left and right screens.</summary>
    public class FlowCoordinator : MonoBehaviour
    {
        private readonly List<ViewController> _views = new List<ViewController>();
        private FlowCoordinator _child;
        private bool _wasActivated;

        public string title { get; private set; }

        protected bool showBackButton { get; set; }

        public ViewController topViewController => _views.FirstOrDefault();

        public bool isActivated { get; private set; }

        /// <summary>The flow coordinator on screen: the deepest one presented.</summary>
        public FlowCoordinator shownFlowCoordinator => _child == null ? this : _child.shownFlowCoordinator;

        protected virtual void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
        }

        protected virtual void DidDeactivate(bool removedFromHierarchy, bool screenSystemDisabling)
        {
        }

        protected virtual void BackButtonWasPressed(ViewController topViewController)
        {
        }

        protected void SetTitle(string value, ViewController.AnimationType animationType = ViewController.AnimationType.In) => title = value;

        protected void ProvideInitialViewControllers(ViewController mainViewController, ViewController leftScreenViewController = null, ViewController rightScreenViewController = null, ViewController bottomScreenViewController = null, ViewController topScreenViewController = null)
        {
            _views.Clear();
            _views.AddRange(new[] { mainViewController, leftScreenViewController, rightScreenViewController, bottomScreenViewController, topScreenViewController }.Where(v => v != null));
        }

        protected void ReplaceTopViewController(ViewController viewController, Action finishedCallback = null, ViewController.AnimationType animationType = ViewController.AnimationType.In, ViewController.AnimationDirection animationDirection = ViewController.AnimationDirection.Horizontal)
        {
            ReplaceView(0, viewController);
            finishedCallback?.Invoke();
        }

        protected void SetLeftScreenViewController(ViewController viewController, ViewController.AnimationType animationType) => ReplaceView(1, viewController);

        protected void SetRightScreenViewController(ViewController viewController, ViewController.AnimationType animationType) => ReplaceView(2, viewController);

        public void PresentFlowCoordinator(FlowCoordinator flowCoordinator, Action finishedCallback = null, ViewController.AnimationDirection animationDirection = ViewController.AnimationDirection.Horizontal, bool immediately = false, bool replaceTopViewController = false)
        {
            foreach (ViewController view in _views)
            {
                view.Deactivate(false);
            }
            _child = flowCoordinator;
            flowCoordinator.Activate(true);
            finishedCallback?.Invoke();
        }

        public void DismissFlowCoordinator(FlowCoordinator flowCoordinator, Action finishedCallback = null, ViewController.AnimationDirection animationDirection = ViewController.AnimationDirection.Horizontal, bool immediately = false)
        {
            flowCoordinator.Deactivate(true);
            _child = null;
            foreach (ViewController view in _views)
            {
                view.Activate(false);
            }
            finishedCallback?.Invoke();
        }

        /// <summary>The stand-in's own: the player presses the back button of the screen shown.</summary>
        public void PressBackButton()
        {
            FlowCoordinator shown = shownFlowCoordinator;
            shown.BackButtonWasPressed(shown.topViewController);
        }

        /// <summary>The stand-in's own: the menu shows this flow coordinator as its root screen.</summary>
        public void PresentedOnScreen() => Activate(true);

        internal void Activate(bool addedToHierarchy)
        {
            bool firstActivation = !_wasActivated;
            _wasActivated = true;
            isActivated = true;
            DidActivate(firstActivation, addedToHierarchy, false);
            foreach (ViewController view in _views)
            {
                view.Activate(true);
            }
        }

        internal void Deactivate(bool removedFromHierarchy)
        {
            _child?.Deactivate(true);
            _child = null;
            foreach (ViewController view in _views)
            {
                view.Deactivate(removedFromHierarchy);
            }
            isActivated = false;
            DidDeactivate(removedFromHierarchy, false);
        }

        private void ReplaceView(int index, ViewController viewController)
        {
            while (_views.Count <= index)
            {
                _views.Add(null);
            }
            _views[index]?.Deactivate(true);
            _views[index] = viewController;
            _views.RemoveAll(v => v == null);
            if (isActivated)
            {
                viewController?.Activate(true);
            }
        }
    }

    public class CurvedTextMeshPro : TMPro.TextMeshProUGUI
    {
    }

    /// <summary>A window shown over a view; hidden until shown.</summary>
    public class ModalView : MonoBehaviour
    {
        public bool isShown { get; private set; }

        public void Show(bool animated, bool moveToCenter = false, Action finishedCallback = null)
        {
            isShown = true;
            gameObject.SetActive(true);
            finishedCallback?.Invoke();
        }

        public void Hide(bool animated, Action finishedCallback = null)
        {
            isShown = false;
            gameObject.SetActive(false);
            finishedCallback?.Invoke();
        }
    }

    /// <summary>A slider with its value as text; the player drags it (if dragging is on) or steps it with its buttons.</summary>
    public class TextSlider : UnityEngine.UI.Selectable
    {
        private bool _enableDragging;
        private float _value;

        public event Action<TextSlider, float> valueDidChangeEvent;

        public float value
        {
            get => _value;
            set => _value = Accept(value);
        }

        protected virtual float Accept(float value) => value;

        /// <summary>The stand-in's own: the player drags the slider to a value.</summary>
        public void Drag(float value)
        {
            if (interactable && _enableDragging)
            {
                PlayerSet(value);
            }
        }

        protected void PlayerSet(float value)
        {
            this.value = value;
            valueDidChangeEvent?.Invoke(this, this.value);
        }
    }

    /// <summary>A slider between a minimum and a maximum in a number of steps; its inc and dec buttons move it a step.</summary>
    public class RangeValuesTextSlider : TextSlider
    {
        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public int numberOfSteps { get; set; }

        public float valueSize { get; set; } = 16f;

        public float separatorSize { get; set; } = 2f;

        private void Awake()
        {
            transform.Find("IncButton")?.GetComponent<UnityEngine.UI.Button>()?.onClick.AddListener(() => Step(1));
            transform.Find("DecButton")?.GetComponent<UnityEngine.UI.Button>()?.onClick.AddListener(() => Step(-1));
        }

        private float stepSize => numberOfSteps > 1 ? (maxValue - minValue) / (numberOfSteps - 1) : 0f;

        protected override float Accept(float value)
        {
            value = Mathf.Clamp(value, minValue, maxValue);
            return stepSize > 0f ? minValue + (float)Math.Round((value - minValue) / stepSize) * stepSize : value;
        }

        private void Step(int steps)
        {
            if (interactable)
            {
                PlayerSet(value + steps * stepSize);
            }
        }
    }

    /// <summary>An image, drawn skewed as the game's HUD panels are.</summary>
    public class ImageView : UnityEngine.UI.Image
    {
        private float _skew = 0.18f;
        private bool _gradient;
    }

    /// <summary>Bends a canvas around the player at a radius; 0 leaves it flat.</summary>
    public class CurvedCanvasSettings : MonoBehaviour
    {
        public float radius { get; private set; }

        public void SetRadius(float radius) => this.radius = radius;
    }

    /// <summary>A row of cells with a text each, of which one is selected: the tab bar of a tabbed view.</summary>
    public class TextSegmentedControl : MonoBehaviour
    {
        public int selectedCellNumber { get; private set; }

        public event Action<TextSegmentedControl, int> didSelectCellEvent;

        public void SetTexts(IReadOnlyList<string> texts)
        {
            foreach (TextSegmentedControlCell cell in GetComponentsInChildren<TextSegmentedControlCell>(true))
            {
                Destroy(cell.gameObject);
            }
            foreach (string text in texts)
            {
                GameObject cellGO = new GameObject(text);
                cellGO.transform.SetParent(transform, false);
                cellGO.AddComponent<TextSegmentedControlCell>().text = text;
                ((RectTransform)cellGO.transform).sizeDelta = new Vector2(20f, 8f);
            }
        }

        /// <summary>The player selects the cell of this number.</summary>
        public void SelectCellWithNumber(int number)
        {
            selectedCellNumber = number;
            didSelectCellEvent?.Invoke(this, number);
        }
    }

    public class TextSegmentedControlCell : UnityEngine.UI.Selectable
    {
        public string text { get; internal set; }
    }
}

namespace Libraries.HM.HMLib.VR
{
    public class HapticPresetSO : ScriptableObject
    {
        public float duration = 0.02f;
        public float strength = 0.5f;
    }
}

namespace Zenject
{
    /// <summary>The scene's dependency container; the stand-in's scenes are wired by hand, so it holds nothing.</summary>
    public class DiContainer
    {
    }
}

namespace Polyglot
{
    /// <summary>Keeps a text in the player's language: setting its key sets the text.</summary>
    public class LocalizedTextMeshProUGUI : MonoBehaviour
    {
        private string _key;

        public string Key
        {
            get => _key;
            set
            {
                _key = value;
                GetComponent<TMPro.TMP_Text>().text = Localization.Get(value);
            }
        }
    }

    public static class Localization
    {
        private static readonly Dictionary<string, string> _english = new Dictionary<string, string>
        {
            ["STATS_FULL_COMBO"] = "FULL COMBO",
            ["STATS_MAX_COMBO"] = "MAX COMBO",
        };

        public static string Get(string key) => _english.TryGetValue(key, out string text) ? text : key;
    }
}

namespace VRUIControls
{
    /// <summary>Turns controller clicks into UI events; a click plays the rumble preset on the controller.</summary>
    public class VRInputModule : UnityEngine.EventSystems.UIBehaviour
    {
        private HapticPresetSO _rumblePreset;
        private HapticFeedbackManager _hapticFeedbackManager;

        internal void Init(HapticPresetSO rumblePreset, HapticFeedbackManager hapticFeedbackManager)
        {
            _rumblePreset = rumblePreset;
            _hapticFeedbackManager = hapticFeedbackManager;
        }
    }

    /// <summary>Casts the pointer's ray at a canvas; an object in front on a blocking layer stops it.</summary>
    public class VRGraphicRaycaster : MonoBehaviour
    {
        private LayerMask _blockingMask = ~0;

        /// <summary>Whether the ray gets through past an object on the layer given.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Raycast(int layerInFront) => (_blockingMask & (1 << layerInFront)) == 0;
    }

    public class VRPointer : MonoBehaviour
    {
        private VRController _leftVRController;
        private VRController _rightVRController;
        private VRController _lastSelectedVrController;

        internal void Init(VRController left, VRController right)
        {
            _leftVRController = left;
            _rightVRController = right;
            _lastSelectedVrController = right;
        }
    }
}

/// <summary>A settings control that picks a number from a list.</summary>
public class FormattedFloatListSettingsValueController : MonoBehaviour
{
}

public class CustomFormatRangeValuesSlider : HMUI.RangeValuesTextSlider
{
}

public interface IVRPlatformHelper
{
}

/// <summary>The VR runtime; the stand-in has no headset, so the controllers read their values from Input.</summary>
public class OpenVRHelper : IVRPlatformHelper
{
}

/// <summary>A hand controller: its thumbstick and trigger, as the player holds them.</summary>
public class VRController : MonoBehaviour
{
    private IVRPlatformHelper _vrPlatformHelper;

    public XRNode node { get; internal set; }

    internal void Init(XRNode node, IVRPlatformHelper vrPlatformHelper)
    {
        this.node = node;
        _vrPlatformHelper = vrPlatformHelper;
    }

    public Vector2 thumbstick => node == XRNode.LeftHand
        ? new Vector2(Input.GetAxis("HorizontalLeftHand"), Input.GetAxis("VerticalLeftHand"))
        : new Vector2(Input.GetAxis("HorizontalRightHand"), Input.GetAxis("VerticalRightHand"));

    public float triggerValue => Input.GetAxis(node == XRNode.LeftHand ? "Oculus_CrossPlatform_PrimaryIndexTrigger" : "Oculus_CrossPlatform_SecondaryIndexTrigger");
}

public class HapticFeedbackManager : MonoBehaviour
{
    public void PlayHapticFeedback(XRNode node, HapticPresetSO hapticPreset) => Game.Log($"rumble on {node}: {hapticPreset.strength:0.00} for {hapticPreset.duration:0.000} s");
}
