// The start: what the engine does with the boot scene, and no more. It creates what that scene holds
// (the ApplicationManager's object, its child camera, its scene references by name, and the
// AudioManager that Startup already uses, with blank mixer groups), then runs frames
// until the app waits for content that only an authored scene could give, or a bounded number of
// frames, and prints what ran.
using System;
using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo;
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.PerudoServices;
using UnityEngine;

public static class Program
{
    private const int MaxFrames = 1800;

    // The boot scene's serialized references of the ApplicationManager, by scene name.
    private const string BootScene = @"{
        ""mainUIScene"": { ""sceneName"": ""MainUI"" },
        ""mainMenuScene"": { ""sceneName"": ""MainMenu"" },
        ""gameStateScene"": { ""sceneName"": ""GameState"" },
        ""loadingScene"": { ""sceneName"": ""Loading"" },
        ""videoScene"": { ""sceneName"": ""Video"" }
    }";

    // The AudioManager's mixer groups: art is not shipped, blank placeholders stand in.
    private const string AudioMixers = @"{ ""FXGroup"": ""Audio/FX"", ""MusicGroup"": ""Audio/Music"", ""buttonMixer"": ""Audio/Button"" }";

    /// <summary>
    /// Loads the boot scene: the AudioManager, the ApplicationManager's object with its scene
    /// references and its child camera, activated as the engine does (Awake now, Start on the first
    /// frame).
    /// </summary>
    public static ApplicationManager Boot()
    {
        BootAudio();
        var boot = new GameObject("ApplicationManager");
        boot.SetActive(false);
        var app = boot.AddComponent<ApplicationManager>();
        JsonUtility.FromJsonOverwrite(BootScene, app);
        var camera = new GameObject("Camera", typeof(Camera));
        camera.transform.SetParent(boot.transform, false);
        boot.SetActive(true);
        return app;
    }

    /// <summary>The boot scene's AudioManager (loading the settings applies volumes through it).</summary>
    public static AudioManager BootAudio()
    {
        var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
        JsonUtility.FromJsonOverwrite(AudioMixers, audio);
        return audio;
    }

    public static int Main()
    {
        string waitingFor = null;
        Debug.logMessageReceived += (message, type) =>
        {
            if (type == LogType.Error && message.Contains("HOLDS NO ROOT")) waitingFor = message;
        };

        var states = new List<ApplicationState>();
        Boot().OnStateChange += (previous, next) => states.Add(next);

        Host.RunUntil(() => waitingFor != null, MaxFrames);

        Profile profile = quarefen.VSS.Services.Instance.GetService<ProfileService>().Profile;
        Console.WriteLine();
        Console.WriteLine("Frames run: " + Time.frameCount + " (" + Time.unscaledTime.ToString("0.0") + " virtual seconds)");
        Console.WriteLine("States: " + string.Join(" -> ", states));
        Console.WriteLine("Profile: " + (profile.IsAuthenticatedToRest ? "signed in as user " + profile.UserId : "local default profile")
                          + ", map index " + profile.MapIndex);
        Console.WriteLine("Analytics events: " + string.Join(", ", Amplitude.Instance.Events.Select(e => e.Key)));
        Console.WriteLine(waitingFor != null
            ? "Stopped: the app waits for an authored scene (" + waitingFor + ")"
            : "Stopped after " + MaxFrames + " frames");
        Host.Quit();
        return 0;
    }
}
