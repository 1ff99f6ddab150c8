using System;

namespace FensaVio
{
    /// <summary>
    /// BeatLeader's pp: a pass part, an accuracy part and a tech part from the map's three ratings,
    /// summed and inflated.
    /// </summary>
    internal static class BeatLeaderPpCalculator
    {
        // (accuracy, multiplier), from the highest accuracy down.
        private static readonly (float acc, float mult)[] accCurve =
        {
            (1.0f, 7.424f), (0.999f, 6.241f), (0.9975f, 4.715f), (0.995f, 3.293f), (0.9925f, 2.677f), (0.99f, 2.318f),
            (0.985f, 1.882f), (0.98f, 1.615f), (0.975f, 1.431f), (0.97f, 1.294f), (0.96f, 1.101f), (0.95f, 0.968f),
            (0.93f, 0.789f), (0.9f, 0.601f), (0.85f, 0.366f), (0.8f, 0.182f), (0.75f, 0.0f), (0.0f, 0.0f)
        };

        /// <summary>
        /// With allModifiers the multiplier is already in the ratings; otherwise it scales them.
        /// </summary>
        internal static float Calculate(float accuracy, float multiplier, float accRating, float passRating, float techRating, bool allModifiers)
        {
            if (!allModifiers)
            {
                accRating *= multiplier;
                passRating *= multiplier;
                techRating *= multiplier;
            }
            float passPP = 15.2f * MathF.Exp(MathF.Pow(passRating, 1 / 2.62f)) - 30f;
            if (float.IsInfinity(passPP) || float.IsNaN(passPP) || passPP < 0)
                passPP = 0;
            float accPP = PpCurves.CurveAt(accCurve, accuracy) * accRating * 34f;
            float techPP = MathF.Exp(1.9f * accuracy) * 1.08f * techRating;
            return 650f * MathF.Pow(passPP + accPP + techPP, 1.3f) / MathF.Pow(650f, 1.3f);
        }
    }
}
