/*
 * Builds a test fixture that gives each game its own temporary folder named by a new Guid, clears
 * the shared static recorders, optionally runs a prepare step on that folder, then creates the
 * root GlobalControl object and advances frames through the player. Run feeds commands to
 * Player.Execute and returns only the output written during that call. Test parallelization is off
 * because the fixture changes process-wide environment variables and statics.
 */
using System;
using System.IO;
using System.Linq;
using DigitalColoring;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DigitalColoring.Tests
{
    /// <summary>
    /// Starts the game as the host does (GlobalControl on the root object) in a fresh scene with a
    /// fresh persistent data folder and fresh statics, and drives it through the player's commands.
    /// </summary>
    public class Game : IDisposable
    {
        public readonly string DataPath;
        public readonly StringWriter Output = new StringWriter();

        public Game(bool start = true, Action<string> prepare = null)
        {
            DataPath = Path.Combine(Path.GetTempPath(), "dc-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("CONTENT_ROOT", null);
            World.Reset();
            UnityEngine.Debug.Errors.Clear();
            UnityEngine.Debug.Quiet = true;
            Umeng.Analytics.Calls.Clear();
            AdsManager.Reset();
            Setting_panel.Vibration = false;
            // prepare runs after the folder exists and before Start, so it can place files the
            // game will find at startup.
            prepare?.Invoke(DataPath);
            if (start) Start();
        }

        public void Start(int frames = 60)
        {
            new GameObject("GlobalControl").AddComponent<GlobalControl>();
            Run("frames " + frames);
        }

        public string Run(params string[] commands)
        {
            Output.GetStringBuilder().Clear();
            foreach (var c in commands) Player.Execute(c, Output);
            return Output.ToString();
        }

        public GameObject Find(string path) => Player.Find(path);
        public T Get<T>(string path) where T : Component => Player.Find(path)?.GetComponent<T>();
        public string Text(string path) => Get<Text>(path).text;
        /// <summary>
        /// Find is checked for null first, since reading activeInHierarchy on a missing object
        /// would throw.
        /// </summary>
        public bool Active(string path) => Find(path) != null && Find(path).activeInHierarchy;

        public const string Selection = "Canvas/SelectionPanel(Clone)";

        /// <summary>No exception or error was logged by the game.</summary>
        public void NoErrors() => Assert.Empty(UnityEngine.Debug.Errors);

        public void Dispose()
        {
            World.Reset();
            // An IOException during cleanup is ignored, so a folder still in use is left behind
            // rather than failing the test.
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
