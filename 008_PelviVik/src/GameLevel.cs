/*
 * Level categories, with None as the zero and therefore default value.
 */
namespace PelviVik
{
	public enum GameLevel
	{
		None,
		Standard,
		Multiplayer,
		Mission,
		Tutorial
	}
}
