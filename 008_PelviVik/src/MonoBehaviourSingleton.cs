using UnityEngine;

namespace PelviVik;

/// <summary>
/// Inherit from this base class to create a singleton.
/// e.g. public class MyClassName : MonoBehaviourSingleton&lt;MyClassName&gt; {}
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour
	where T : MonoBehaviour
{
	// Check to see if we're about to be destroyed.
	protected static bool _applicationIsQuitting = false;
	/// <summary>
	/// Returns whether this exists.
	/// Useful isAvailable call as this class is not supposed to be accessed before awake.
	/// </summary>
	public static bool isAvailable
	{
		get
		{
			// Once any instance has been destroyed this reports false even if a reference still
			// exists.
			if (_applicationIsQuitting)
				return false;
			return (_instance != null);
		}
	}

	/// <summary>
	/// Instance part of the singleton.
	/// </summary>
	protected static T _instance;
	public static T instance => TouchInstance();

	public static T TouchInstance()
	{
		// Unity's overloaded equality also treats a destroyed object as null here.
		if (_instance == null)
			_instance = (_applicationIsQuitting) ? null : MonoBehaviourRegistry.GetOrCreate<T>();
		return _instance;
	}

	/// <summary>
	/// Make sure the instance isn't referenced anymore when the 
	/// user quit the application.
	/// </summary>
	protected virtual void OnDestroy()
	{
		// Sets a flag shared by every instance of this T, and nothing resets it.
		_applicationIsQuitting = true;
	}
}
