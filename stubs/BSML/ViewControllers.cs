// Stand-in for the UI library's (BSML) view controllers and its BeatSaberUI helpers, plain: a view parses its
// markup on its first activation, with itself as the host; flow coordinators are presented on the menu's.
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

        public static T CreateViewController<T>() where T : ViewController
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            return go.AddComponent<T>();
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
