using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The scene as the host example builds it, in a data folder of its own, driven by the host's commands.
/// Everything logged is kept, and a logged error fails the test.
/// </summary>
public sealed class Scene : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter stdout = Console.Out;
    public readonly string Data = Path.Combine(Path.GetTempPath(), "cat-" + Guid.NewGuid().ToString("N"));

    public Scene(bool start = true)
    {
        Console.SetOut(log);
        if (start) Start();
    }

    /// <summary>Builds the scene and runs frames until the main UI is up.</summary>
    public void Start()
    {
        Host.BuildScene(Data);
        WaitFor(() => Find<PlayerMenu>() != null);
        Host.Frame();
    }

    public string Log { get { return log.ToString(); } }

    /// <summary>Runs the commands; returns what the last `show` printed.</summary>
    public string Run(params string[] commands)
    {
        string shown = null;
        foreach (var command in commands) shown = Host.Execute(command) ?? shown;
        return shown;
    }

    public void WaitFor(Func<bool> condition, double seconds = 10)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < until) Host.Frame();
        Assert.True(condition(), "timed out waiting");
    }

    public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    public void Dispose()
    {
        Console.SetOut(stdout);
        if (Directory.Exists(Data)) Directory.Delete(Data, true);
        Assert.DoesNotContain("Error:", Log);
    }
}
