/*
 * Watches this plugin's JSON config file in the user data folder and reloads the IPA config when
 * the file changes outside the game. A FileSystemWatcher reports writes, while a Harmony prefix on
 * the config's serialize method and OnPluginConfigChanged each record a real-time stamp. File
 * events within one second of either stamp are treated as the game's own writes and dropped.
 * Remaining events start a half-second main-thread coroutine, restarted on every new event, which
 * checks the stamps again before calling LoadSync.
 */
#nullable disable
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using IPA.Config;
using IPA.Utilities;
using IPA.Utilities.Async;
using UnityEngine;
using Logger = PelviVik.Logger;
using Object = System.Object;

namespace PelviVik;

public class ConfigFileWatcher<TPluginConfig>
{
    /// <summary>
    /// Reflection reads IPA's private static list of registered configs so the Config for this
    /// plugin can be found by name.
    /// </summary>
    private static readonly Type configRuntimeType = Type.GetType("IPA.Config.ConfigRuntime,IPA.Loader");

    private static readonly ConcurrentBag<Config> IPAconfigs =
        (ConcurrentBag<Config>)configRuntimeType.GetField("configs", BindingFlags.Static | BindingFlags.NonPublic)
            .GetValue(null);

    private readonly TPluginConfig _pluginConfig;

    private readonly string _pluginName;

    private readonly Config config;

    private readonly string HarmonyID;
    private Coroutine _refreshConfigAfterFileChangeCoroutine;

    private bool destroy;

    private FileSystemWatcher fileSystemWatcher;

    private Harmony harmony;

    /// <summary>
    /// Static because the static prefix writes it; a static field in a generic class is shared per
    /// closed TPluginConfig type.
    /// </summary>
    private static float RealTime_JsonReserializeEnded;

    private float realTime_LastChangeEvent;

    private float realTime_pluginConfigChangedCalled;

    public ConfigFileWatcher(TPluginConfig pluginConfig)
    {
        if (pluginConfig == null)
            throw new ArgumentNullException();

        _pluginConfig = pluginConfig;

        _pluginName = typeof(TPluginConfig).Assembly.GetName().Name;

        // Matched on the assembly name; FirstOrDefault yields null if no config has that name.
        config = IPAconfigs.FirstOrDefault(a => a.Name == _pluginName);

        HarmonyID = "com.github.exampleuser." + _pluginName + ".ConfigFileWatcher";

        BeatSaber.destroyEvent += () =>
        {
            destroy = true;
            StopWatching();
        };

        StartWatching();

        Logger.Debug("ConfigFileWatcher: " + _pluginName);
    }

    private void StartWatching()
    {
        try
        {
            fileSystemWatcher = new FileSystemWatcher(UnityGame.UserDataPath);

            fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
            fileSystemWatcher.Filter = _pluginName + ".json";

            fileSystemWatcher.EnableRaisingEvents = true;

            fileSystemWatcher.Changed += ConfigChangeEvent;

            if (harmony == null)
                harmony = new Harmony(HarmonyID);

            // The prefix runs each time this method runs, only stamping the time, so the watcher
            // can ignore the file write that follows.
            var method = _pluginConfig.GetType().GetMethod("<>Serialize");

            var patchMethod = new Action(SerializeMethodPatch_Prefix).GetMethodInfo();

            harmony.Patch(method, new HarmonyMethod(patchMethod));
        }
        catch (Exception e)
        {
            Logger.Critical(e);
            // Undoes whatever part of the watcher or patch was set up before the exception.
            StopWatching();
        }
    }

    private void StopWatching()
    {
        if (fileSystemWatcher != null)
        {
            fileSystemWatcher.EnableRaisingEvents = false;
            fileSystemWatcher.Changed -= ConfigChangeEvent;
            fileSystemWatcher.Dispose();
            fileSystemWatcher = null;
        }

        if (harmony != null)
        {
            harmony.UnpatchSelf();
            harmony = null;
        }
    }

    private static void SerializeMethodPatch_Prefix()
    {
        RealTime_JsonReserializeEnded = Time.realtimeSinceStartup;
    }

    private void ConfigChangeEvent(object _, FileSystemEventArgs _1)
    {
        // Ignore if destroy == true
        if (destroy)
            return;

        realTime_LastChangeEvent = Time.realtimeSinceStartup;

        // Example: a serialize at t=10.0 and a file event at t=10.4 gives 0.4 ≤ 1, so the event is
        // ignored.
        if (realTime_LastChangeEvent - realTime_pluginConfigChangedCalled <= 1f ||
            realTime_LastChangeEvent - RealTime_JsonReserializeEnded <= 1f)
            return;

        // Watcher events arrive off the Unity main thread, and coroutines must be started on it.
        UnityMainThreadTaskScheduler.Factory.StartNew(() =>
        {
            if (_refreshConfigAfterFileChangeCoroutine != null)
                SharedCoroutineStarter.instance.StopCoroutine(_refreshConfigAfterFileChangeCoroutine);

            _refreshConfigAfterFileChangeCoroutine =
                SharedCoroutineStarter.instance.StartCoroutine(RefreshConfigAfterFileChange());
        });
    }

    private IEnumerator RefreshConfigAfterFileChange()
    {
        try
        {
            // Debounce: an event at t=20.0 starts this wait; another at 20.3 stops it and starts a
            // new one, so loading happens near 20.8.
            yield return new WaitForSecondsRealtime(0.5f);

            // Checked again because a serialize or in-game change may have happened during the
            // wait.
            if (realTime_LastChangeEvent - RealTime_JsonReserializeEnded > 1f &&
                realTime_LastChangeEvent - realTime_pluginConfigChangedCalled > 1f)
                config.LoadSync();
        }
        finally
        {
            _refreshConfigAfterFileChangeCoroutine = null;
        }
    }

    public void OnPluginConfigChanged(Action action)
    {
        if (destroy)
            return;

        realTime_pluginConfigChangedCalled = Time.realtimeSinceStartup;

        // The stamp above makes the watcher skip the file event this change causes; the action
        // itself is skipped within one second of a serialize.
        if (realTime_pluginConfigChangedCalled - RealTime_JsonReserializeEnded > 1f)
            UnityMainThreadTaskScheduler.Factory.StartNew(action);
    }
}
