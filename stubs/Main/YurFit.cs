// Stand-in for the fitness service a mod reads heart rate and calories from (its core service and its client),
// plain: no service runs on this machine, so the core service is off and the client never connects.
public static class YurFitCoreServiceManager
{
    public static bool enabled { get; private set; }

    public static float? heartRate { get; private set; }

    public static float todayCalories { get; private set; }
}

public class YurFitClient : PersistentSingleton<YurFitClient>
{
    public bool inited { get; private set; }

    public int heartRate { get; private set; }

    public int todayCalories { get; private set; }
}
