using System.Collections.Generic;
using UnityEngine;

namespace FensaVio
{
    /// <summary>
    /// ScoreSaber's pp: the map's stars times a fixed scale times a curve of the accuracy.
    /// </summary>
    internal static class PpCurves
    {
        private const float PpPerStar = 42.117208413f;

        /// <summary>
        /// Hashes of maps whose ranked score counts only the base score (no positive modifiers).
        /// </summary>
        internal static readonly ICollection<string> knownHashes = new HashSet<string>();

        // (accuracy, multiplier), from the highest accuracy down.
        private static readonly (float acc, float mult)[] curve =
        {
            (1.0f, 5.367394f), (0.999f, 4.715471f), (0.9975f, 3.996794f), (0.995f, 3.202202f), (0.9925f, 2.685668f),
            (0.99f, 2.324506f), (0.985f, 1.856389f), (0.98f, 1.570241f), (0.975f, 1.380710f), (0.97f, 1.248581f),
            (0.96f, 1.087188f), (0.95f, 1.0f), (0.93f, 0.903999f), (0.9f, 0.825756f), (0.85f, 0.746229f),
            (0.8f, 0.687227f), (0.75f, 0.645181f), (0.7f, 0.612557f), (0.65f, 0.586601f), (0.6f, 0.561157f),
            (0.0f, 0.0f)
        };

        internal static float Calculate(float accuracy, float stars)
        {
            return stars * PpPerStar * CurveAt(curve, accuracy);
        }

        internal static float CalculateForKnownMap(float accuracy, float stars)
        {
            return Calculate(accuracy, stars);
        }

        /// <summary>
        /// The multiplier of a curve of (accuracy, multiplier) points, from the highest accuracy down, at
        /// an accuracy: linear between the points around it.
        /// </summary>
        internal static float CurveAt((float acc, float mult)[] curve, float accuracy)
        {
            if (accuracy >= curve[0].acc)
                return curve[0].mult;
            for (int i = 1; i < curve.Length; i++)
            {
                if (accuracy >= curve[i].acc)
                    return Mathf.Lerp(curve[i].mult, curve[i - 1].mult, Mathf.InverseLerp(curve[i].acc, curve[i - 1].acc, accuracy));
            }
            return 0f;
        }
    }
}
