/*
 * Checks the way into the game. It covers markers placed in the origin marker's frame, what
 * happens with no webcam or a refused one, the console's buttons, and the flow between
 * before-start, menu, countdown, play and pause. Press gives the session lines that uncover one
 * console button and cover it again in its slot of the row that Play.Console lays at z -18. It
 * then waits 1.2 s so the press can register. AR reads the ARManager instance on every use.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests {
	static ARManager AR { get { return ARManager.FindInstance(); } }
	static MarkerObject Marker(string name) { return AR.MarkerObjects.First(m => m.MarkerModelPair.MarkerPattern.name == name); }
	static string Press(string button) {
		int i = Array.IndexOf(Play.Buttons, button);
		// The slot's x matches Play.Console: IncrementSize is index 2, so it goes back at x -10.
		return "hide " + button + "\nwait 0.2\nshow " + button + " " + (-14 + 2 * i) + " -18\nwait 1.2\n";
	}

	[Fact]
	public void MarkerStandsAtItsTablePlaceInTheOriginsFrame() {
		Play.Start();
		Play.Run("show origin 2 1 30\nshow IncrementSize -3 -15 75\nwait 0.2");
		Transform marker = Marker("IncrementSize").transform;
		// The marker lies (-5, -16) from the origin at (2, 1); turning back by the origin's 30
		// degrees gives its place in the origin's frame.
		Vector3 expected = Quaternion.Euler(0, -30, 0) * new Vector3(-5, 0, -16);
		Assert.True(Vector3.Distance(expected, AR.OriginMarkerObject.transform.InverseTransformPoint(marker.position)) < 0.01f);
		// 75 degrees seen on the table, less the origin's 30, gives 45 locally.
		Assert.Equal(45f, marker.localRotation.eulerAngles.y, 1);
	}

	[Fact]
	public void WithoutACameraTheGameSaysNoWebcam() {
		var output = Play.Start();
		Play.Run("webcam none\nwait 0.2");
		Assert.Contains("No Webcam.", output.ToString());
		Assert.False(AR.Initialized);
	}

	[Fact]
	public void RefusedWebcamShowsThePromptAndAClickAfterAllowingStarts() {
		Play.Start();
		Play.Run("webcam deny\nwait 0.2");
		const string prompt = "can't play this game without using your webcam";
		Assert.Contains(prompt, Engine.ScreenText());
		Play.Run("webcam allow\nwait 0.2");
		// Allowing the webcam is not enough; a click is needed to start.
		Assert.False(AR.Initialized);
		Play.Run("click\nwait 0.2");
		Assert.True(AR.Initialized);
		Assert.Same(Play.Game.BeforeStartState, Play.Game.CurrentState);
		Assert.DoesNotContain(prompt, Engine.ScreenText());
	}

	[Fact]
	public void ConsoleRunsTheOneStillCoveredButtonOnly() {
		Play.Start();
		Play.Run("show origin 0 0\nwait 0.2\n" + Play.Console(-18) + "wait 1.2");
		GameManager game = Play.Game;
		Assert.True(ARConsoleManager.FindInstance().ConsoleActive);
		Assert.Same(game.MenuState, game.CurrentState);
		PlayField field = game.PlayField;
		Play.Run(Press("RestartGame") + Press("IncrementSize"));
		// Before any game, RestartGame keeps the same field, and IncrementSize takes its scale
		// from 1 to 1.1.
		Assert.Same(field, game.PlayField);
		Assert.Equal(1.1f, field.Scale, 3);
		// After the whole console moves, uncovering IncrementSize alone must not count as a press.
		Play.Run(Play.Console(-17) + "wait 0.5\nhide IncrementSize\nwait 0.2");
		Assert.Equal(1.1f, field.Scale, 3);
	}

	[Fact]
	public void GameFlowsFromMenuThroughCountdownToPlayPauseAndResume() {
		var output = Play.Start();
		Play.Run("show origin 0 0\nwait 0.2");
		GameManager game = Play.Game;
		Assert.Same(game.BeforeStartState, game.CurrentState);
		Play.Run(Play.Console(-18) + "wait 1\n" + Play.TakeConsoleAway + "wait 2");
		Assert.Same(game.MenuState, game.CurrentState);
		TextMesh text = game.PlayField.GameStartsText.GetComponent<TextMesh>();
		Assert.StartsWith("New game starting ... ", text.text);
		// The countdown is over 7 s after the console goes; Exit pressed with the console away
		// neither pauses nor quits.
		Play.Run("wait 5\npress ExitWhileConsoleIsOpen\nwait 0.2");
		Assert.Same(game.PlayState, game.CurrentState);
		Assert.False(game.GamePaused || Engine.QuitRequested);
		Play.Run(Play.Console(-18) + "wait 1");
		Assert.Same(game.MenuState, game.CurrentState);
		Assert.True(game.GamePaused);
		Play.Run(Play.TakeConsoleAway + "wait 1");
		Assert.StartsWith("Game resuming ... ", text.text);
		// Bringing the console back during the resume countdown returns to the menu again.
		Play.Run("wait 0.2\n" + Play.Console(-18) + "wait 3");
		Assert.Same(game.MenuState, game.CurrentState);
		// Resuming takes less than the 7.5 s of a new game's countdown.
		Play.Run(Play.TakeConsoleAway + "wait 3.5");
		Assert.Same(game.PlayState, game.CurrentState);
		Play.Run(Play.Console(-18) + "wait 1\npress ExitWhileConsoleIsOpen\nwait 1");
		Assert.True(Engine.QuitRequested);
		Assert.Contains("The game quit.", output.ToString());
	}

	[Fact]
	public void ConsoleCommandsMuteResizeFlipRestartAndFreeze() {
		var output = Play.StartGame();
		GameManager game = Play.Game;
		PlayField old = game.PlayField;
		Transform text = old.HowToStartText.transform;
		Play.Run(Play.Console(-18) + "wait 1.2\n" + Press("ToggleSpeaker"));
		Assert.Equal(0f, AudioListener.volume);
		// Marks the output length so that only lines written while muted are searched later.
		int muted = output.ToString().Length;
		// Two steps up and one down leaves 1.1.
		Play.Run(Press("IncrementSize") + Press("IncrementSize") + Press("DecrementSize"));
		Assert.Equal(1.1f, old.Scale, 3);
		Play.Run(Press("FlipCameraHorizontal"));
		Assert.Contains("picture flipped: horizontally", Engine.ScreenText());
		Assert.Equal(1f, text.localScale.x);
		Play.Run(Press("FlipCameraVertical"));
		Assert.Contains("vertically", Engine.ScreenText().Split('\n')[0]);
		// The vertical flip also flips the text's y scale to -1.
		Assert.Equal(-1f, text.localScale.y);
		Play.Run(Press("RestartGame"));
		// The old field is destroyed, so Unity's equality makes it compare equal to null.
		Assert.True(old == null && game.PlayField != null);
		Assert.True(game.MenuState.NewGameRequested);
		// The new field keeps the 1.1 scale and the vertical flip.
		Assert.True(Vector3.Distance(new Vector3(1.1f, -1.1f, 1.1f), game.PlayField.HowToStartText.transform.lossyScale) < 0.01f);
		Assert.DoesNotContain("Sound:", output.ToString().Substring(muted));
		Play.Run(Press("ToggleSpeaker"));
		Assert.Equal(1f, AudioListener.volume);
		// With calibration toggled, losing the origin marker leaves the field active.
		Play.Run(Press("ToggleCalibration") + "hide origin\nwait 0.5");
		Assert.True(AR.OriginMarkerFound && game.PlayField.gameObject.activeInHierarchy);
		// The console still works without a highlight prefab for its buttons.
		Play.StartGame(() => Scene.Set(Play.All<ARConsoleManager>()[0], "defaultHighlightButtonPrefab", null));
		Play.Run(Play.Console(-18) + "wait 1.2\n" + Press("ToggleSpeaker"));
		Assert.Equal(0f, AudioListener.volume);
	}
}
