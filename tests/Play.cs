using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example's scene and plays session lines through it, as a player would.</summary>
public static class Play {
	public static readonly string[] Buttons = { "RestartGame", "IncrementSize", "DecrementSize", "ToggleCalibration",
		"FlipCameraHorizontal", "FlipCameraVertical", "ToggleSpeaker" };

	/// <summary>A new scene; its output (log lines, sounds, screens) is collected in the returned writer.</summary>
	public static StringWriter Start(Action beforeAwake = null) {
		Engine.Reset();
		StringWriter output = new StringWriter();
		Engine.Out = output;
		Scene.Build(beforeAwake);
		return output;
	}

	public static void Run(string lines) { Session.Run(lines); }

	/// <summary>Session lines that lay the console in a row at depth z.</summary>
	public static string Console(float z) {
		return string.Concat(Buttons.Select((b, i) => "show " + b + " " + (-14 + 2 * i) + " " + z + "\n"));
	}

	/// <summary>The console is lifted off the table: it moves, then the camera loses it.</summary>
	public static readonly string TakeConsoleAway = Console(-19) + "wait 0.1\n" + string.Concat(Buttons.Select(b => "hide " + b + "\n"));

	/// <summary>From the start to a running first game: origin, console set up and taken away, countdown.</summary>
	public static StringWriter StartGame(Action beforeAwake = null) {
		StringWriter output = Start(beforeAwake);
		Run("show origin 0 0\nwait 0.2\n" + Console(-18) + "wait 1\n" + TakeConsoleAway + "wait 7.5");
		Assert.Same(Game.PlayState, Game.CurrentState);
		return output;
	}

	public static GameManager Game { get { return GameManager.FindInstance(); } }

	public static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
}
