// Stand-in for the UI library's (BSML) view controllers, its BeatSaberUI helpers and floating screens, plain: a
// view parses its markup on its first activation, with itself as the host; flow coordinators are presented on
// the menu's; a floating screen shows one view.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Parser;
using HMUI;
using UnityEngine;
using UnityEngine.UI;

namespace BeatSaberMarkupLanguage.ViewControllers
{
    public abstract class BSMLViewController : ViewController, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string Content { get; }

        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            if (firstActivation)
            {
                BSMLParser.instance.Parse(Content, gameObject, this);
            }
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public abstract class BSMLResourceViewController : BSMLViewController
    {
        public abstract string ResourceName { get; }

        public override string Content => Utilities.GetResourceContent(GetType().Assembly, ResourceName);
    }

    /// <summary>A view whose markup is the resource its [ViewDefinition] names.</summary>
    public abstract class BSMLAutomaticViewController : BSMLViewController
    {
        public override string Content => Utilities.GetResourceContent(GetType().Assembly, GetType().GetCustomAttribute<ViewDefinition>().Definition);
    }
}

namespace BeatSaberMarkupLanguage
{
    public static class BeatSaberUI
    {
        public static MainFlowCoordinator MainFlowCoordinator => Resources.FindObjectsOfTypeAll<MainFlowCoordinator>().LastOrDefault();

        /// <summary>
        /// This stub only adds the view component to a new object and hides it. The library's
        /// version also anchors the view to fill its parent and gives it a graphic raycaster.
        /// </summary>
        public static T CreateViewController<T>() where T : ViewController
        {
            GameObject go = new GameObject(typeof(T).Name);
            T viewController = go.AddComponent<T>();
            go.SetActive(false);
            return viewController;
        }

        public static T CreateFlowCoordinator<T>() where T : FlowCoordinator => new GameObject(typeof(T).Name).AddComponent<T>();

        public static void PresentFlowCoordinator(this FlowCoordinator parent, FlowCoordinator flowCoordinator, Action finishedCallback = null, ViewController.AnimationDirection animationDirection = ViewController.AnimationDirection.Horizontal, bool immediately = false, bool replaceTopViewController = false)
            => parent.PresentFlowCoordinator(flowCoordinator, finishedCallback, animationDirection, immediately, replaceTopViewController);

        public static void DismissFlowCoordinator(this FlowCoordinator parent, FlowCoordinator flowCoordinator, Action finishedCallback = null, ViewController.AnimationDirection animationDirection = ViewController.AnimationDirection.Horizontal, bool immediately = false)
            => parent.DismissFlowCoordinator(flowCoordinator, finishedCallback, animationDirection, immediately);

        public static void SetButtonText(this Button button, string text) => button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = text;

        public static void SetButtonTextSize(this Button button, float fontSize) => button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).fontSize = fontSize;

        public static void ToggleWordWrapping(this Button button, bool enableWordWrapping) => button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).enableWordWrapping = enableWordWrapping;
    }
}

namespace BeatSaberMarkupLanguage.FloatingScreen
{
    /// <summary>A screen floating in the world that shows one view.</summary>
    public class FloatingScreen : MonoBehaviour
    {
        public bool ShowHandle { get; set; }

        public Vector2 ScreenSize { get; private set; }

        public ViewController rootViewController { get; private set; }

        /// <summary>
        /// curvatureRadius and hasBackground are ignored, and no handle object is built; only the
        /// ShowHandle flag is set. The library's floating screen builds its background and a
        /// draggable handle from these arguments.
        /// </summary>
        public static FloatingScreen CreateFloatingScreen(Vector2 screenSize, bool createHandle, Vector3 position, Quaternion rotation, float curvatureRadius = 0f, bool hasBackground = false)
        {
            FloatingScreen screen = new GameObject("BSMLFloatingScreen", typeof(RectTransform)).AddComponent<FloatingScreen>();
            screen.ScreenSize = screenSize;
            screen.ShowHandle = createHandle;
            screen.transform.SetPositionAndRotation(position, rotation);
            return screen;
        }

        /// <summary>The screen shows its root view at once: a hidden screen is shown for that and hidden again.</summary>
        public void SetRootViewController(ViewController viewController, ViewController.AnimationType animationType)
        {
            rootViewController?.Deactivate(true);
            rootViewController = viewController;
            if (viewController == null)
            {
                return;
            }
            viewController.transform.SetParent(transform);
            bool shown = gameObject.activeSelf;
            gameObject.SetActive(true);
            viewController.Activate(true);
            gameObject.SetActive(shown);
        }
    }
}
