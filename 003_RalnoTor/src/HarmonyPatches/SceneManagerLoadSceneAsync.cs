/*
 * Logs each name containing "Environment" passed to the string and LoadSceneMode overload of
 * LoadSceneAsync, before the load starts. The void prefix never cancels the async load.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable IDE1006

namespace RalnoTor.HarmonyPatches
{
    [HarmonyPatch(typeof(SceneManager), nameof(SceneManager.LoadSceneAsync),
        new Type[] { typeof(string), typeof(LoadSceneMode) })]
    static class SceneManagerLoadSceneAsync
    {
        static void Prefix(string sceneName)
        {
            if (sceneName.Contains("Environment"))
            {
                Plugin.Log("LoadSceneAsync: " + sceneName);
            }
        }
    }
}
