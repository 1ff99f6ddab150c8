using System;
using System.Collections;
using UnityEngine;

namespace FensaVio
{
    internal static class Utils
    {
        private static Runner _runner;

        private class Runner : MonoBehaviour
        {
        }

        /// <summary>
        /// Runs the action once from the frame loop after delay plus extraDelay seconds of real time,
        /// so it never runs inside the caller.
        /// </summary>
        internal static void InvokeLater(Action action, float delay, float extraDelay)
        {
            if (_runner == null)
            {
                GameObject runnerGO = new GameObject("FensaVioInvokeLater");
                UnityEngine.Object.DontDestroyOnLoad(runnerGO);
                _runner = runnerGO.AddComponent<Runner>();
            }
            _runner.StartCoroutine(InvokeAfter(action, delay + extraDelay));
        }

        private static IEnumerator InvokeAfter(Action action, float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            action();
        }
    }
}
