// Plays a session, what a player does in front of the camera, one action a line:
//   show NAME X Z [YAW] [HEIGHT] [TILT] | hide NAME | wait SECONDS | press BUTTON | click
//   webcam none|deny|allow | screen        (# starts a comment)
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Session {
	public static void Main(string[] args) {
		Engine.Reset();
		Debug.isDebugBuild = Environment.GetEnvironmentVariable("DEVELOPMENT_BUILD") == "1";
		Scene.Build();
		Run(args.Length > 0 ? new StreamReader(args[0]) : Console.In);
	}

	/// <summary>Plays every line until the session ends or the game quits.</summary>
	public static void Run(TextReader reader) {
		string line;
		for (int number = 1; !Engine.QuitRequested && (line = reader.ReadLine()) != null; number++)
			if (!Play(line))
				Engine.Out.WriteLine("line " + number + ": cannot read \"" + line.Trim() + "\"");
		if (Engine.QuitRequested) Engine.Out.WriteLine("The game quit.");
	}

	public static void Run(string lines) { Run(new StringReader(lines)); }

	static bool Play(string line) {
		string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		float[] numbers = new float[words.Length];
		for (int i = 2; i < words.Length; i++)
			if (!float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])) return false;
		switch (words[0] + " " + words.Length) {
			case "show 4": case "show 5": case "show 6": case "show 7":
				Engine.Show(words[1], numbers[2], numbers[3], Arg(numbers, 4), Arg(numbers, 5), Arg(numbers, 6));
				return true;
			case "hide 2": Engine.Hide(words[1]); return true;
			case "press 2": Input.Press(words[1]); return true;
			case "click 1": Input.Click(); return true;
			case "screen 1": Engine.Out.Write(Engine.ScreenText()); return true;
			case "wait 2":
				float seconds;
				if (!float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) return false;
				Engine.Run(seconds);
				return true;
			case "webcam 2":
				if (words[1] == "none") Engine.WebcamConnected = false;
				else if (words[1] == "deny" || words[1] == "allow") {
					Engine.WebPlayer = true;
					Engine.UserGrantsWebcam = words[1] == "allow";
				} else return false;
				return true;
			default: return false;
		}
	}

	static float Arg(float[] numbers, int index) { return index < numbers.Length ? numbers[index] : 0f; }
}
