// Stand-in for the maker's SDK Unity extensions (CP_SDK.Unity.Extensions): colours from HTML strings, with
// another alpha, and setting a layer through a hierarchy.
using UnityEngine;

namespace CP_SDK.Unity.Extensions
{
    public static class ColorU
    {
        /// <summary>"#RRGGBB" or "#RRGGBBAA".</summary>
        public static Color ToUnityColor(string p_Html)
        {
            string l_Hex = p_Html.TrimStart('#');
            float Part(int p_Index) => System.Convert.ToInt32(l_Hex.Substring(p_Index * 2, 2), 16) / 255f;
            return new Color(Part(0), Part(1), Part(2), l_Hex.Length >= 8 ? Part(3) : 1f);
        }

        public static Color WithAlpha(this Color p_Color, float p_Alpha) => new Color(p_Color.r, p_Color.g, p_Color.b, p_Alpha);
    }

    public static class GameObjectU
    {
        public static void ChangerLayerRecursive(this GameObject p_GameObject, int p_Layer)
        {
            p_GameObject.layer = p_Layer;
            foreach (Transform l_Child in p_GameObject.transform)
                l_Child.gameObject.ChangerLayerRecursive(p_Layer);
        }
    }
}
