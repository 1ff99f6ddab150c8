using IPA.Config.Stores;

namespace PelviVik;

/// <summary>
/// Properties are virtual so the generated config store can override them to load and save values.
/// </summary>
internal class PluginConfig
{
	internal static PluginConfig instance { get; private set; }

	/// <summary>
	/// The threshold at which the trigger of the controller is considered down.
	/// </summary>
	public virtual float triggerThreshold { get; set; } = Defaults.triggerThreshold;

	/// <summary>
	/// The threshold at which the thumbstick of the controller is considered pushed in a direction.
	/// </summary>
	public virtual float thumbstickThreshold { get; set; } = Defaults.thumbstickThreshold;

	/// <summary>
	/// Central defaults used by the property initializers; trigger 0.1 and thumbstick 0.5 on a 0 to
	/// 1 range.
	/// </summary>
	internal class Defaults
	{
		public static float triggerThreshold = 0.1F;
		public static float thumbstickThreshold = 0.5F;
	}

	public PluginConfig()
	{
		// The most recently constructed object wins, which is the generated store instance.
		instance = this;
	}
}
