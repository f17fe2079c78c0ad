using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the scene that the start builds, in a folder of its own, and plays it frame by frame with
/// the start's own console commands.
/// </summary>
public sealed class Game : IDisposable
{
    public const float FrameSeconds = 1f / 60f;
    public bool CheckErrors = true;
    private readonly string _home = Directory.GetCurrentDirectory();

    public Game(int seed = 1)
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("game").FullName);
        SceneManager.AddScene(GameScene.Name, GameScene.Build);
        SceneManager.LoadScene(GameScene.Name);
        EngineLoop.Frame(0);
        // The shared seed is made once a run, so every game after this draws the same numbers.
        _ = Seed.Instance;
        UnityEngine.Random.InitState(seed);
        EngineLoop.Errors.Clear();
        MessageHistory.Instance.EntryList.Clear();
        Frames(1);
    }

    /// <summary>Each line's commands are applied one a frame, as the console does.</summary>
    public void Play(params string[] lines)
    {
        foreach (string line in lines)
        {
            var tokens = new Queue<string>(Program.Tokenize(line));
            while (tokens.Count > 0)
            {
                Program.Apply(tokens);
                Frames(1);
            }
            Frames(1);
        }
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame(FrameSeconds);
        if (CheckErrors) Assert.Empty(EngineLoop.Errors);
    }

    /// <summary>Starts a game from the main menu through the character creator.</summary>
    public GameObject NewGame(string name = "Hero")
    {
        Play("A", "click NameField \"" + name + "\" Return", "A");
        return Party;
    }

    public GameObject Party => GameObject.Find("Player Party");

    /// <summary>The first component of that type on a live object of that name, active or not.</summary>
    public static T Find<T>(string name) =>
        EngineLoop.LiveObjects.Where(o => o.name == name).Select(o => o.GetComponent<T>()).First(c => c != null);

    public static IEnumerable<string> Messages => MessageHistory.Instance.EntryList.Select(m => m.Message);

    public void Dispose()
    {
        string folder = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(_home);
        Directory.Delete(folder, true);
    }
}
