// Stand-in for the game's helper library (HMLib), plain: the persistent singleton component, made on first use
// and kept across scenes, and the colour helper.
using UnityEngine;

public class PersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<T>();
            }
            return _instance;
        }
    }

    public static void TouchInstance() => _ = instance;
}

public static class ColorExtensions
{
    public static Color ColorWithAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);
}
