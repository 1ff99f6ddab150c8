using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates one persistent <see cref="MonoBehaviour"/> per type and hands out the same instance afterwards.
/// </summary>
internal static class MonoBehaviourRegistry
{
	/// <summary>
	/// One lock guards the dictionary so two threads cannot each create a GameObject for the same
	/// type.
	/// </summary>
	private static object syncRoot = new object();
	private static Dictionary<Type, MonoBehaviour> instances = new Dictionary<Type, MonoBehaviour>();

	internal static T GetOrCreate<T>() where T : MonoBehaviour
	{
		lock (syncRoot)
		{
			// Returns the same component for a type on every later call, as long as it stays
			// registered.
			if (instances.TryGetValue(typeof(T), out MonoBehaviour existing))
				return existing as T;

			GameObject gameObject = new GameObject(typeof(T).ToString());
			// Keeps the holder object alive across scene loads.
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			T created = gameObject.AddComponent<T>();
			instances.Add(typeof(T), created);
			return created;
		}
	}
}
