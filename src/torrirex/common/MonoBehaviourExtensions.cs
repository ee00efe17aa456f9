using System;
using System.Collections;
using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// Delayed calls run as coroutines on the MonoBehaviour, so an action never runs if the
    /// behaviour is destroyed or its GameObject deactivated first.
    /// </summary>
    public static class MonoBehaviourExtensions
    {
        /// <summary>Runs the action after the given seconds of game time (follows Time.timeScale).</summary>
        public static void DoAfterSeconds(this MonoBehaviour mb, float seconds, Action action)
        {
            Utility.SetTimeout(mb, action, seconds);
        }

        /// <summary>Runs the action after the given real seconds, even while Time.timeScale is 0.</summary>
        public static void DoAfterSecondsRealtime(this MonoBehaviour mb, float seconds, Action action)
        {
            mb.StartCoroutine(AfterSecondsRealtime(seconds, action));
        }

        static IEnumerator AfterSecondsRealtime(float seconds, Action action)
        {
            yield return new WaitForSecondsRealtime(seconds);
            action();
        }
    }
}
