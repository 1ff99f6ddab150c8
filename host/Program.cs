// The example that plays the mod loader's part: loads the mods beside it, starts them, boots the game to its
// menu, plays the level file given (if any), prints the results and quits.
using System;
using System.Linq;
using BeatSaberMarkupLanguage.GameplaySetup;
using BeatSaberMarkupLanguage.MenuButtons;
using BeatSaberMarkupLanguage.Settings;
using IPA.Loader;

public static class Program
{
    public static void Main(string[] args)
    {
        Start();
        if (args.Length > 0)
        {
            Game.PlayLevel(args[0]);
        }
        Quit();
    }

    public static void Start()
    {
        PluginLoader.LoadPlugins(AppContext.BaseDirectory);
        Console.WriteLine($"[host] loaded: {string.Join(", ", PluginLoader.Plugins.Select(p => $"{p.Name} {p.HVersion}"))}");
        PluginLoader.StartPlugins();
        Game.Boot();
        Console.WriteLine($"[host] menu buttons: {string.Join(", ", MenuButtons.instance.buttons.Select(b => b.Text))}");
        Console.WriteLine($"[host] settings menus: {string.Join(", ", BSMLSettings.instance.menus)}");
        Console.WriteLine($"[host] gameplay setup tabs: {string.Join(", ", GameplaySetup.instance.tabs)}");
    }

    public static void Quit()
    {
        Game.Quit();
        PluginLoader.StopPlugins();
        Console.WriteLine("[host] quit");
    }
}
