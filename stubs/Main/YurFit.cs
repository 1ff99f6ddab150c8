// Stand-in for the fitness service a mod reads heart rate and calories from (its core service and its client),
// plain: the core service runs once it has a reading; its readings come from `Measure`, the stand-in's own way
// for a wearer (or a test) to feed it, and the calories of each day add up; `Stop` ends it. The client never
// connects here.
using System;

public static class YurFitCoreServiceManager
{
    private static DateTime _day;

    public static bool enabled { get; private set; }

    public static float? heartRate { get; private set; }

    public static float todayCalories { get; private set; }

    /// <summary>A reading of the wearer: the heart rate now and the calories burnt since the last reading.</summary>
    public static void Measure(float heartRate, float calories)
    {
        if (_day != DateTime.Today)
        {
            _day = DateTime.Today;
            todayCalories = 0;
        }
        YurFitCoreServiceManager.heartRate = heartRate;
        todayCalories += calories;
        enabled = true;
    }

    public static void Stop()
    {
        enabled = false;
        heartRate = null;
    }
}

public class YurFitClient : PersistentSingleton<YurFitClient>
{
    public bool inited { get; private set; }

    public int heartRate { get; private set; }

    public int todayCalories { get; private set; }
}
