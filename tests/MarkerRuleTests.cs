/*
 * Checks how markers are placed and judged: control markers snap to the table plane, required
 * buttons must stay put or inside their circle, and debug switches take effect only when
 * Debug.isDebugBuild is set. Start sets the build flag and debug settings before the scene wakes.
 * SurvivesLastOrb then hits the base four times and reports whether the game went on. OnTable
 * gives where a raised point would seem to lie on the table as seen from the camera.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MarkerRuleTests {
	static MarkerObject Marker(string name) { return ARManager.FindInstance().MarkerObjects.First(m => m.MarkerModelPair.MarkerPattern.name == name); }
	static void Start(bool dev, bool skip, bool allow) {
		Play.Start(() => {
			Debug.isDebugBuild = dev;
			// Game over is switched off in every run, so SurvivesLastOrb shows whether that debug
			// switch took effect.
			Scene.Set(Play.Game, "debugSkipConsole", skip, "debugAllowNonConsoleMarkersInMenuState", allow, "debugGameOverDeactivated", true);
		});
	}
	static bool SurvivesLastOrb() {
		for (int hit = 0; hit < 4; hit++) Play.Game.PlayField.BaseEntity.HitByEnemy(null);
		return !Play.Game.GameOver;
	}

	static Vector3 OnTable(Vector3 point) {
		Vector3 camera = Camera.main.transform.position;
		// Extends the ray from the camera through the point down to height 0; with the camera at
		// height 10 and the point at 0.5, the offset grows by 10 / 9.5.
		return camera + (point - camera) * (camera.y / (camera.y - point.y));
	}

	[Fact]
	public void ControlMarkerSnapsToTheOriginPlaneOnlyWhenLowAndFlat() {
		Play.StartGame();
		MarkerObject mirror = Marker("mirror");
		// The fourth number is the marker's height: 0.5 snaps, 2 is too high and the marker
		// becomes illegal.
		Play.Run("show mirror -4 -6 0 0.5\nwait 0.2");
		Assert.True(mirror.SnappedToOriginPlane);
		Assert.True(Vector3.Distance(OnTable(new Vector3(-4, 0.5f, -6)), mirror.transform.position) < 0.15f);
		Play.Run("show mirror -4 -6 0 2\nwait 0.2");
		Assert.False(mirror.SnappedToOriginPlane);
		Assert.Equal(MarkerState.IllegalPosition, mirror.State);
		// At height 0 with a fifth value of 10 the marker still does not snap.
		Play.Run("show mirror -4 -6 0 0 10\nwait 0.2");
		Assert.False(mirror.SnappedToOriginPlane);
		// With the largest snapping height set to 0, a marker at height 2 is expected to snap and
		// land where the camera ray meets the table.
		Play.StartGame(() => Scene.Set(Play.All<ARManager>()[0], "markerSnapToOriginPlaneMaxHeightDistance", 0f));
		Play.Run("show mirror -4 -6 0 2\nwait 0.2");
		Assert.True(Marker("mirror").SnappedToOriginPlane);
		Assert.True(Vector3.Distance(OnTable(new Vector3(-4, 2, -6)), Marker("mirror").transform.position) < 0.15f);
	}

	[Fact]
	public void RequiredMarkersMustStayInPlaceOrInTheirCircle() {
		Play.Start();
		Play.Run("show origin 0 0\nshow IncrementSize -3 -15\nwait 0.2");
		MarkerObject button = Marker("IncrementSize");
		button.MakeRequired(true);
		// A move of 0.1 is tolerated, 0.5 is not, and the button's transform stays at its fixed
		// place.
		Play.Run("show IncrementSize -3 -15.1\nwait 0.1");
		Assert.Equal(MarkerState.Recognized, button.State);
		Play.Run("show IncrementSize -3 -15.5\nwait 0.1");
		Assert.Equal(MarkerState.IllegalPosition, button.State);
		Assert.Equal(-15f, button.transform.position.z, 3);
		// Turning the required button by 5 degrees also makes it illegal.
		Play.Run("show IncrementSize -3 -15 5\nwait 0.1");
		Assert.Equal(MarkerState.IllegalPosition, button.State);
		Play.Run("hide IncrementSize\nwait 0.1");
		Assert.Equal(MarkerState.MissingButRequired, button.State);
		Assert.Equal(-15f, button.transform.position.z, 3);
		// Inside a circle of 1, a move of 0.8 is fine, while 1.5 is out.
		button.SetMoveableCircle(1f);
		Play.Run("show IncrementSize -3 -15.8\nwait 0.1");
		Assert.Equal(MarkerState.Recognized, button.State);
		Play.Run("show IncrementSize -3 -16.5\nwait 0.1");
		Assert.Equal(MarkerState.IllegalPosition, button.State);
		button.MakeUnrequired();
		Assert.Equal(MarkerState.Recognized, button.State);
		// Fixing a control marker in place is refused with an exception.
		Assert.Throws<Exception>(() => Marker("mirror").SetImmovable());
	}

	[Fact]
	public void DebugSwitchesWorkOnlyInADevelopmentBuild() {
		// Development build, console skipped, non-console markers not allowed in the menu.
		Start(true, true, false);
		Play.Run("show origin 0 0\nwait 2\n" + Play.Console(-18) + "wait 1");
		Assert.Same(Play.Game.MenuState, Play.Game.CurrentState);
		Play.Run(Play.TakeConsoleAway + "wait 7.5");
		Assert.Same(Play.Game.PlayState, Play.Game.CurrentState);
		// The debug screen shows the slot count next to the state.
		Assert.Contains("Control Markers: 0/3\nStatePlay", Engine.ScreenText());
		Assert.True(SurvivesLastOrb());
		// Allowing non-console markers lets the mirror be detected before the game starts.
		Start(true, false, true);
		Play.Run("show origin 0 0\nshow mirror -4 -6\nwait 0.2");
		Assert.True(Marker("mirror").Detected);
		Assert.Same(Play.Game.BeforeStartState, Play.Game.CurrentState);
		// Without a development build the same switches are ignored: the mirror stays undetected,
		// no debug text is shown and the game ends.
		Start(false, true, true);
		Play.Run("show origin 0 0\nshow mirror -4 -6\nwait 7");
		Assert.False(Marker("mirror").Detected);
		Assert.Same(Play.Game.BeforeStartState, Play.Game.CurrentState);
		Assert.DoesNotContain("Control Markers", Engine.ScreenText());
		Assert.False(SurvivesLastOrb());
	}
}
