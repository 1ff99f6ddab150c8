/*
 * Holds extra named colors and maps scores and heart rates to display colors.
 */
using IPA.Utilities;
using UnityEngine;

namespace FensaVio
{
    public static class Colors
    {
        public static readonly Color orange = new Color32(255, 128, 0, 255);
        public static readonly Color maroon = new Color32(128, 0, 0, 255);
        public static readonly Color purple = new Color32(128, 0, 128, 255);

        /// <summary>
        /// Walks the configured thresholds in list order and takes the first whose score is at most
        /// the magnitude of relativeScore; glow is true only when that is the first entry. When
        /// maxModifiedScore is 0, the first entry always matches. With no list or no match, the
        /// result is white without glow.
        /// </summary>
        public static Color GetColorForScore(float relativeScore, float maxModifiedScore, out bool glow)
        {
            Color color = Color.white;
            glow = false;
            if (PluginConfig.instance.colorForScore is object)
            {
                for (int i = 0; i < PluginConfig.instance.colorForScore.Count; i++)
                {
                    PluginConfig.ColorForScore cs = PluginConfig.instance.colorForScore[i];
                    if (Mathf.Abs(relativeScore) >= cs.score || maxModifiedScore == 0)
                    {
                        color = cs.color;
                        glow = i == 0;
                        break;
                    }
                }
            }
            return color;
        }

        public static Color GetHeartRateColor(int heartRate)
        {
            // Zero gives gray, and each 20 bpm band blends linearly; for example, 130 gives
            // InverseLerp 0.5, halfway from green to yellow, and 180 or above is red.
            if (heartRate == 0)
                return Color.gray;
            else if (heartRate < 100)
                return Color.cyan;
            else if (heartRate < 120)
                return Color.Lerp(Color.cyan, Color.green, Mathf.InverseLerp(100, 120, heartRate));
            else if (heartRate < 140)
                return Color.Lerp(Color.green, Color.yellow, Mathf.InverseLerp(120, 140, heartRate));
            else if (heartRate < 160)
                return Color.Lerp(Color.yellow, orange, Mathf.InverseLerp(140, 160, heartRate));
            else if (heartRate < 180)
                return Color.Lerp(orange, Color.red, Mathf.InverseLerp(160, 180, heartRate));
            return Color.red;
        }
    }
}
