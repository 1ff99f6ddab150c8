using System.Collections.Generic;
using UnityEngine;

namespace PelviVik
{
    /// <summary>
    /// The shaders this library ships. The shader art itself is not in the repository; each entry is a
    /// blank placeholder under the name the code asks for.
    /// </summary>
    internal static class AssetLoader
    {
        internal static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>
        {
            ["PelviVik/UINoGlow"] = Shader.Find("PelviVik/UINoGlow"),
        };
    }
}
