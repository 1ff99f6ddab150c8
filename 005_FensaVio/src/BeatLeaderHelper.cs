/*
 * Reads a beatmap's BeatLeader difficulty ratings through reflection, without a compile-time
 * reference to the BeatLeader plugin. Initialize runs once after BeatLeaderGate opens. It resolves
 * the needed types, fields and static methods into static fields and sets isAvailable only when
 * every required lookup succeeds. GetRatings then reuses those cached members: it builds a
 * leaderboard key from the beatmap, asks the leaderboards cache for an entry, and copies the
 * rating fields out of that entry's difficulty info.
 */
using System;
using System.Reflection;
using FensaVio;

internal class BeatLeaderHelper
{
	/// <summary>
	/// Becomes true only when Initialize reaches its last step; GetRatings does not check it
	/// itself.
	/// </summary>
	public static bool isAvailable;
	static Type leaderboardKeyType;
	static object leaderboardKey;
	static MethodInfo fromBeatmapMethod;
	static Type cacheEntryType;
	static object cacheEntry;
	static MethodInfo tryGetLeaderboardInfoMethod;
	static Type diffInfoType;
	static FieldInfo difficultyInfoField;
	static FieldInfo statusField;
	static FieldInfo starsField;
	static FieldInfo accRatingField;
	static FieldInfo passRatingField;
	static FieldInfo techRatingField;
	static FieldInfo modifierValuesField;
	static FieldInfo modifiersRatingField;
	static FieldInfo modeNameField;
	public static void Initialize()
	{
		if (!BeatLeaderGate.isOpen) {
			return;
		}
		diffInfoType = Type.GetType("BeatLeader.Models.DiffInfo,BeatLeader");
		if (diffInfoType == null) {
			return;
		}
		statusField = diffInfoType.GetField("status", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		starsField = diffInfoType.GetField("stars", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		accRatingField = diffInfoType.GetField("accRating", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		passRatingField = diffInfoType.GetField("passRating", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		techRatingField = diffInfoType.GetField("techRating", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		modifierValuesField = diffInfoType.GetField("modifierValues", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		modeNameField = diffInfoType.GetField("modeName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		modifiersRatingField = diffInfoType.GetField("modifiersRating", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		// Only these five fields are required here; modifierValues, modeName and modifiersRating
		// may still be null at this point.
		if (statusField == null || starsField == null || accRatingField == null || passRatingField == null || techRatingField == null) {
			return;
		}
		leaderboardKeyType = Type.GetType("BeatLeader.Models.LeaderboardKey,BeatLeader");
		if (leaderboardKeyType == null) {
			return;
		}
		// This default key is used only for the trial call at the end of Initialize.
		object defaultKey = Activator.CreateInstance(leaderboardKeyType);
		fromBeatmapMethod = leaderboardKeyType.GetMethod("FromBeatmap", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		cacheEntryType = Type.GetType("BeatLeader.DataManager.LeaderboardsCache+LeaderboardCacheEntry,BeatLeader");
		if (cacheEntryType == null) {
			return;
		}
		cacheEntry = Activator.CreateInstance(cacheEntryType);
		difficultyInfoField = cacheEntryType.GetField("DifficultyInfo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (difficultyInfoField == null) {
			return;
		}
		Type leaderboardsCacheType = Type.GetType("BeatLeader.DataManager.LeaderboardsCache,BeatLeader");
		if (leaderboardsCacheType == null) {
			return;
		}
		tryGetLeaderboardInfoMethod = leaderboardsCacheType.GetMethod("TryGetLeaderboardInfo", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		if (tryGetLeaderboardInfoMethod == null) {
			return;
		}
		// Trial call with the default key and a fresh entry. If it throws, the exception leaves
		// Initialize before isAvailable is set.
		tryGetLeaderboardInfoMethod.Invoke(null, new object[] { defaultKey, cacheEntry });
		isAvailable = true;
		Plugin.LogDebug("BeatLeader: available");
	}
	/// <summary>
	/// Returns true only when the cache holds an entry for the beatmap. Otherwise the outputs keep
	/// the zero, false and null defaults set first. If a step throws partway, values already copied
	/// stay in the outputs.
	/// </summary>
	public static bool GetRatings(IDifficultyBeatmap beatmap, out int status, out float stars, out float accRating, out float passRating, out float techRating, out bool isStandard, out object modifierValues)
	{
		status = 0;
		stars = 0;
		accRating = 0;
		passRating = 0;
		techRating = 0;
		isStandard = false;
		modifierValues = null;
		try {
			leaderboardKey = fromBeatmapMethod.Invoke(null, new object[] { beatmap });
			// The second slot stands for the out parameter; Invoke writes the found cache entry
			// back into args[1].
			object[] args = new object[] { leaderboardKey, null };
			if ((bool)tryGetLeaderboardInfoMethod.Invoke(null, args)) {
				object diffInfo = difficultyInfoField.GetValue(args[1]);
				status = (int)statusField.GetValue(diffInfo);
				stars = (float)starsField.GetValue(diffInfo);
				accRating = (float)accRatingField.GetValue(diffInfo);
				passRating = (float)passRatingField.GetValue(diffInfo);
				techRating = (float)techRatingField.GetValue(diffInfo);
				string modeName = (string)modeNameField.GetValue(diffInfo);
				// Case-insensitive match, so a mode name of "RhythmGameStandard" gives true. A
				// null name throws, is caught and yields false.
				isStandard = modeName.ToLower() == "rhythmgamestandard";
				modifierValues = modifierValuesField.GetValue(diffInfo);
				return true;
			}
		} catch {

		}
		// Reached when no entry is found or when any reflection step throws.
		return false;
	}
}
