using System;
using System.IO;
using Play;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game from the host with its own saved-data folder, as `dotnet run --project play`
/// does, and drives it with the host's commands.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected readonly string PrefsDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    protected string StartOutput;

    protected HostTest()
    {
        Directory.CreateDirectory(PrefsDir);
        Environment.SetEnvironmentVariable("GAME_PREFS_DIR", PrefsDir);
        Environment.SetEnvironmentVariable("GAME_CLOUD_DIR", null);
    }

    protected string Start() => StartOutput = Host.Start();

    protected string Run(params string[] commands)
    {
        string output = "";
        foreach (string c in commands) output += Host.Execute(c);
        return output;
    }

    protected static GameManager Game => GameManager.Instance;

    public void Dispose()
    {
        Host.Quit();
        Directory.Delete(PrefsDir, true);
    }
}
