using System;
using System.Linq;
using HarmonyLib;
using Xunit;

public class UnfunnyTests
{
    [Fact]
    public void OnTheFirstAndTwentySecondOfAprilTheGameSeesTheNextDay()
    {
        Assert.Contains("[Game] started on 2026-04-02", HostRun.RunOn("2026-04-01 23:30:00"));
        Assert.Contains("[Game] started on 2026-04-23", HostRun.RunOn("2026-04-22 08:00:00"));
        Assert.Contains("[Game] started on 2026-04-02", HostRun.RunOn("2026-04-02 08:00:00"));
    }

    [Fact]
    public void QuittingRemovesOnlyItsOwnPatch()
    {
        var now = AccessTools.PropertyGetter(typeof(DateTime), nameof(DateTime.Now));
        using (new HostRun())
        {
            Assert.Contains("com.github.ExampleAuthor.Unfunny", Harmony.GetPatchInfo(now).Owners);
        }
        Assert.DoesNotContain("com.github.ExampleAuthor.Unfunny", Harmony.GetPatchInfo(now)?.Owners ?? Enumerable.Empty<string>());
        Assert.Contains("com.ralbelio.nightcore", Harmony.GetPatchInfo(typeof(GameplayCoreInstaller).GetMethod("InstallBindings")).Owners);
    }
}
