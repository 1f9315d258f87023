// Test helpers: run the game in this process on the example's placeholder scenes, act through the
// Input System's devices and the GUI buttons, and step frames; or run the built example as its
// own process with a QA switch.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using SovereignStorm.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace SovereignStorm.Tests
{
    /// <summary>
    /// Drives the in-process engine. The constructor resets it, points PlayerPrefs at a new
    /// temporary file, adds one keyboard and one mouse, loads the mission and runs three frames.
    /// Every input helper queues a device state and advances exactly one frame, so tests count
    /// frames by counting calls. Static helpers find units and structures, warp units onto the
    /// terrain and fix the camera. RunQa and RunHost launch the example DLL under dotnet in a new
    /// folder.
    /// </summary>
    public sealed class Game
    {
        public readonly Keyboard keyboard;
        public readonly Mouse mouse;
        public BattleSession Session => BattleSession.Instance;
        public RtsOrders Orders => Session.orders;

        /// Loads a mission scene with a fresh engine and its own PlayerPrefs file.
        public Game(int mission = 0, int unlocked = 0)
        {
            Engine.Reset();
            // A new folder per Game keeps saved unlocks and mute settings from leaking between
            // tests.
            PlayerPrefs.EngineFilePath = Path.Combine(Path.GetTempPath(), "sovereign-tests-" + Guid.NewGuid().ToString("N"), "prefs.txt");
            PlayerPrefs.EngineReload();
            if (unlocked > 0) { PlayerPrefs.SetInt("SovereignStorm.Campaign.Unlocked.v1", unlocked); PlayerPrefs.Save(); }
            keyboard = InputSystem.AddDevice<Keyboard>();
            mouse = InputSystem.AddDevice<Mouse>();
            PlaceholderScenes.Register();
            Engine.LoadScene(mission);
            Point(new Vector2(960, 540));
            Step(3);
        }

        public void Step(int frames = 1) { for (int i = 0; i < frames; i++) Engine.Step(); }
        /// <summary>
        /// Converts seconds at 60 frames each, rounded: 2.45 s is 147 frames and 5.1 s is 306.
        /// </summary>
        public void Seconds(float s) => Step(Mathf.RoundToInt(s * 60));

        /// <summary>
        /// The queued state replaces the whole keyboard, so any key not listed is released. Keys()
        /// with no arguments releases everything.
        /// </summary>
        public void Keys(params Key[] keys) { InputSystem.QueueStateEvent(keyboard, new KeyboardState(keys)); Step(); }
        public void Tap(params Key[] keys) { Keys(keys); Keys(); }
        /// <summary>
        /// Without held, the queued state has no button down, so this also releases whatever a
        /// previous call pressed.
        /// </summary>
        public void Point(Vector2 screen, MouseButton? held = null)
        {
            var state = new MouseState { position = screen };
            if (held != null) state = state.WithButton(held.Value);
            InputSystem.QueueStateEvent(mouse, state); Step();
        }
        /// <summary>
        /// Press on one frame and release at the same spot on the next.
        /// </summary>
        public void Click(Vector2 screen, MouseButton button = MouseButton.Left) { Point(screen, button); Point(screen); }
        public void Drag(Vector2 from, Vector2 to) { Point(from, MouseButton.Left); Point(to, MouseButton.Left); Point(to); }

        /// Clicks the GUI button whose label contains the text, as drawn in the last frame.
        public bool ClickButton(string label)
        {
            var button = GUI.FindButton(label); if (button == null) return false;
            // GUI rects have y growing downward while screen positions grow upward, so y is
            // flipped with Screen.height.
            Click(new Vector2(button.rect.center.x, Screen.height - button.rect.center.y)); return true;
        }

        public static RtsUnit Player(bool tank = false) => RtsUnit.Active.First(u => u.playerControlled && u.vehicle == tank);
        public static RtsUnit Enemy(bool tank = false) => RtsUnit.Active.First(u => !u.playerControlled && u.vehicle == tank);
        public static MissionStructure Structure(string role, bool player) => MissionStructure.Active.First(s => s.role == role && s.PlayerOwned == player);
        public static bool Drawn(string text) => GUI.LastFrame.Any(i => i.text != null && i.text.Contains(text));
        public static bool InView(Vector2 p) => p.x > 40 && p.x < 1600 && p.y > 160 && p.y < 980;
        /// <summary>
        /// Stop clears the unit's order first. The new height comes from SampleHeight before the
        /// agent is warped.
        /// </summary>
        public static void Warp(RtsUnit unit, Vector3 at) { unit.Stop(); at.y = Terrain.activeTerrain.SampleHeight(at); unit.Agent.Warp(at); }
        public static void Quiet() { foreach (var u in RtsUnit.Active) { u.AutoEngage = false; u.Stop(); } }
        /// Holds the camera still above a point, so a click can reach it.
        public static void Look(Vector3 at)
        {
            Camera.main.GetComponent<RtsCamera>().enabled = false;
            // 16 up and 13 back, pitched down 50°, keeps the point near the middle of the view.
            Camera.main.transform.SetPositionAndRotation(at + new Vector3(0, 16, -13), Quaternion.Euler(50, 0, 0));
        }

        public static Vector2 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

        /// Leaves the briefing that opens every mission.
        public Game Deploy() { ClickButton("DEPLOY"); Step(2); return this; }

        /// Runs the built example with the switches in a folder of its own; returns the report.
        public static JsonElement RunQa(string report, params string[] switches)
        {
            var dir = Path.Combine(Path.GetTempPath(), "sovereign-qa-" + Guid.NewGuid().ToString("N"));
            string output = RunHost(dir, switches);
            string path = Path.Combine(dir, "QA", report);
            if (!File.Exists(path)) throw new FileNotFoundException(output, path);
            Xunit.Assert.Contains("quit requested: True; errors: 0", output);
            return JsonDocument.Parse(File.ReadAllText(path)).RootElement;
        }

        public static string RunHost(params string[] switches) => RunHost(Path.Combine(Path.GetTempPath(), "sovereign-run-" + Guid.NewGuid().ToString("N")), switches);

        static string RunHost(string dir, string[] switches)
        {
            Directory.CreateDirectory(dir);
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SovereignStorm.Example.dll"));
            foreach (var s in switches) start.ArgumentList.Add(s);
            // Caps the run at 40000 frames unless the caller passed its own -frames.
            if (Array.IndexOf(switches, "-frames") < 0) { start.ArgumentList.Add("-frames"); start.ArgumentList.Add("40000"); }
            start.Environment["UNITY_PLAYERPREFS"] = Path.Combine(dir, "prefs.txt");
            using var process = Process.Start(start);
            // Both streams are read asynchronously before waiting, so a full pipe buffer cannot
            // stall the child.
            var output = process.StandardOutput.ReadToEndAsync(); var errors = process.StandardError.ReadToEndAsync();
            // After 240000 ms (four minutes) the process and its children are killed and the
            // switches are reported.
            if (!process.WaitForExit(240000)) { process.Kill(true); throw new TimeoutException(string.Join(" ", switches)); }
            return output.Result + errors.Result;
        }
    }
}
