// Stand-in for the maker's SDK Unity helpers (CP_SDK.Unity, CP_SDK.Pool): singletons made on first use, a
// coroutine starter, actions handed on to the loader's main-thread scheduler, a worker thread for queued
// actions, and a thread-safe object pool.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using IPA.Utilities.Async;
using UnityEngine;

namespace CP_SDK.Unity
{
    public class PersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T m_Instance;

        public static T Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    GameObject l_GameObject = new GameObject($"[CP_SDK.Unity.PersistentSingleton<{typeof(T).Name}>]");
                    DontDestroyOnLoad(l_GameObject);
                    m_Instance = l_GameObject.AddComponent<T>();
                }
                return m_Instance;
            }
        }

        public static void TouchInstance() => _ = Instance;
    }

    public class MTCoroutineStarter : PersistentSingleton<MTCoroutineStarter>
    {
        public static Coroutine Start(IEnumerator p_Coroutine) => Instance.StartCoroutine(p_Coroutine);
    }

    /// <summary>Hands the action on to the loader's main-thread scheduler, which runs it in the next frame.</summary>
    public static class MTMainThreadInvoker
    {
        public static void Enqueue(Action p_Action)
        {
            UnityMainThreadTaskScheduler.Factory.StartNew(() =>
            {
                try { p_Action(); }
                catch (Exception l_Exception) { ChatPlexSDK.Logger.Error(l_Exception); }
            });
        }
    }

    public static class MTThreadInvoker
    {
        private static readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();

        static MTThreadInvoker()
        {
            new Thread(() =>
            {
                foreach (Action l_Action in m_Queue.GetConsumingEnumerable())
                {
                    try { l_Action(); }
                    catch (Exception l_Exception) { ChatPlexSDK.Logger.Error(l_Exception); }
                }
            }) { IsBackground = true, Name = "MTThreadInvoker" }.Start();
        }

        public static void EnqueueOnThread(Action p_Action) => m_Queue.Add(p_Action);
    }
}

namespace CP_SDK.Pool
{
    public static class MTGenericPool<T> where T : class, new()
    {
        private static readonly ConcurrentBag<T> m_Pool = new ConcurrentBag<T>();

        public static T Get() => m_Pool.TryTake(out T l_Item) ? l_Item : new T();

        public static void Release(T p_Item) => m_Pool.Add(p_Item);
    }
}
