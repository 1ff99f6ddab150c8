/*
 * Logs each name containing "Environment" passed to the string and LoadSceneMode overload of
 * LoadScene, before the load runs. The prefix returns void, so the load always proceeds.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable IDE1006

namespace RalnoTor.HarmonyPatches
{
    [HarmonyPatch(typeof(SceneManager), nameof(SceneManager.LoadScene),
        new Type[] { typeof(string), typeof(LoadSceneMode) })]
    static class SceneManagerLoadScene
    {
        static void Prefix(string sceneName)
        {
            if (sceneName.Contains("Environment"))
            {
                Plugin.Log("LoadScene: " + sceneName);
            }
        }
    }
}
