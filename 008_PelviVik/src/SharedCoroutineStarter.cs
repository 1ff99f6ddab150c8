using UnityEngine;

namespace PelviVik;

/// <summary>
/// Starts coroutines within a shared <see cref="MonoBehaviour"/>.
/// </summary>
public class SharedCoroutineStarter : MonoBehaviourSingleton<SharedCoroutineStarter>
{
	// With instance being initialized the first time it's accessed,
	// we don't have to manually add this class to any <see cref="GameObject"/>.
}
