using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the mods as the host does and keeps what they print; quits them when disposed.</summary>
public sealed class HostRun : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new StringWriter();

    public HostRun()
    {
        Console.SetOut(_output);
        Program.Start();
    }

    public string Output => _output.ToString();

    public LevelCompletionResults Results { get; private set; }

    public LevelCompletionResults Play(string levelJson)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, levelJson);
        return Results = Game.PlayLevel(file);
    }

    public void Dispose()
    {
        Program.Quit();
        Console.SetOut(_console);
    }

    /// <summary>Runs the host in its own process under faketime, starting the clock at the local time given.</summary>
    public static string RunOn(string localTime)
    {
        ProcessStartInfo start = new ProcessStartInfo("faketime", $"-f \"@{localTime}\" dotnet host.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true
        };
        start.Environment["FAKETIME_DONT_FAKE_MONOTONIC"] = "1";
        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
