/*
 * Checks that markers shown to the camera put entities on the play field, and that the base's
 * beams bend, split, filter and stop as expected. The Look helpers read what the tests check.
 * Beams keeps the enabled renderers whose width is above zero. Path turns a renderer's private
 * point list into world points, and From picks the one beam that starts near a place. Each test
 * first starts its own game with Play.StartGame, then plays session lines with Play.Run, then
 * compares x and z within Near's tolerance.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Reads what the tests check: beams, private state, game time.</summary>
static class Look {
	/// <summary>
	/// Lets Field and Path reach private instance fields as well as public ones.
	/// </summary>
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>
	/// Looks the name up on the runtime type; GetField gives null for an unknown name, so a
	/// misspelt name ends in a NullReferenceException rather than a clear message.
	/// </summary>
	public static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }

	/// <summary>The beams drawn now (the emitters' zero-power roots left out).</summary>
	public static LineRenderer[] Beams { get { return Play.All<LineRenderer>().Where(l => l.enabled && l.startWidth > 0).ToArray(); } }

	/// <summary>A beam's points in world space.</summary>
	public static Vector3[] Path(this LineRenderer beam) {
		// The stored points are local to the beam's transform, so each is mapped through
		// TransformPoint; index 0 is the start and Last() the end, which the tests use as the hit
		// point.
		return ((List<Vector3>)typeof(LineRenderer).GetField("positions", Any).GetValue(beam)).Select(beam.transform.TransformPoint).ToArray();
	}

	/// <summary>The beam starting at x, z.</summary>
	public static LineRenderer From(float x, float z) { return Beams.Single(b => Near(b.Path()[0], x, z)); }

	/// <summary>
	/// Height is ignored, and the box is within on each side, so with the default 0.2 the point
	/// (-4.15, -6.5) counts as near (-4, -6.5).
	/// </summary>
	public static bool Near(Vector3 p, float x, float z, float within = 0.2f) { return Mathf.Abs(p.x - x) < within && Mathf.Abs(p.z - z) < within; }

	public static void At(Vector3 p, float x, float z) { Assert.True(Near(p, x, z), p + " is not at " + x + ", " + z); }

	/// <summary>Plays on until the game time passes t seconds.</summary>
	public static void Until(float t) {
		// Waits the gap between t and the play state's elapsed time, written with the invariant
		// culture so the session line keeps a dot as decimal point; at 3.2 s elapsed, Until(5)
		// runs "wait 1.8".
		Play.Run("wait " + (t - Play.Game.PlayState.ElapsedGameTime).ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>Before the scene wakes: the base starts with n health orbs.</summary>
	public static System.Action Health(int n) {
		// Meant as Play.Start's beforeAwake: it sets startHealth on the BaseEntity inside the
		// GameManager's private playfieldPrefab, so the base built from that prefab starts with n
		// orbs.
		return () => Scene.Set(((GameObject)Field(Play.All<GameManager>()[0], "playfieldPrefab")).GetComponentInChildren<BaseEntity>(), "startHealth", n);
	}

	/// <summary>The one entity of that kind in play, or null.</summary>
	public static Transform Of<T>() where T : Component { return Play.All<T>().Select(c => c.transform).SingleOrDefault(); }
}

public class FieldTests {
	[Fact]
	public void ControlMarkerEntityFollowsItsMarkerOnTheField() {
		Play.StartGame();
		// Half a second lets the entity settle at the marker before its position is read.
		Play.Run("show mirror -4 -3\nwait 0.5");
		Look.At(Look.Of<MirrorEntity>().position, -4, -3);
		// The third number is the marker's turn about y, read back as 90 degrees.
		Play.Run("show mirror -10 -9 90\nwait 0.5");
		Transform mirror = Look.Of<MirrorEntity>();
		Look.At(mirror.position, -10, -9);
		Assert.Equal(90f, mirror.eulerAngles.y, 1);
		// A point off the field, (3, -20), is expected to come back as (0, -13) on it.
		Look.At(Play.Game.PlayField.RestrictToPlayField(new Vector3(3, 0, -20)), 0, -13);
		Play.Run("show mirror 1 -9\nwait 0.04");
		Assert.Null(Look.Of<MirrorEntity>());
	}

	[Fact]
	public void AFourthControlMarkerWaitsForAFreeSlot() {
		Play.StartGame();
		// The mirror, prism and lens take the three slots; the splitter, shown after they settle,
		// has to wait.
		Play.Run("show mirror -4 -3\nshow prism -12 -3\nshow lens -4 -10\nwait 0.5\nshow splitter -12 -10\nwait 0.5");
		Assert.Null(Look.Of<SplitterEntity>());
		// Moving the mirror to (-4, 3) is expected to free a slot within 0.1 s, and the waiting
		// splitter then appears where it was shown.
		Play.Run("show mirror -4 3\nwait 0.1");
		Look.At(Look.Of<SplitterEntity>().position, -12, -10);
	}

	[Fact]
	public void HiddenMarkersEntityGoesAfterTheTimeout() {
		Play.StartGame();
		// At 4.9 s after hiding, the entity is still there; 0.2 s later it is gone, so the timeout
		// lies between 4.9 and 5.1 s.
		Play.Run("show mirror -4 -3\nwait 0.5\nhide mirror\nwait 4.9");
		Look.At(Look.Of<MirrorEntity>().position, -4, -3);
		Play.Run("wait 0.2");
		Assert.Null(Look.Of<MirrorEntity>());
	}

	[Fact]
	public void BaseMarkerMovesTheBaseAlsoAfterARestart() {
		Play.StartGame();
		Play.Run("show base -6 -8\nwait 0.5");
		Look.At(Look.Of<BaseEntity>().position, -6, -8);
		// Hiding RestartGame and showing it again in its console slot presses it; the restarted
		// field puts the base back at (-8, -6.5) and ignores the earlier marker.
		Play.Run(Play.Console(-18) + "wait 1.5\nhide RestartGame\nwait 0.2\nshow RestartGame -14 -18\nwait 1.5");
		Look.At(Look.Of<BaseEntity>().position, -8, -6.5f);
		// After the console goes and the 7.5 s countdown ends, the base marker moves the base
		// again.
		Play.Run(Play.TakeConsoleAway + "wait 7.5\nshow base -10 -5\nwait 0.5");
		Look.At(Look.Of<BaseEntity>().position, -10, -5);
	}

	static Color Colour(FlexibleColor c) { return Play.Game.GetColor(c); }

	[Fact]
	public void BaseShootsTwoBeamsAlongX() {
		Play.StartGame();
		Assert.Equal(2, Look.Beams.Length);
		// Both beams run 100 units: one from -7.5 to 92.5 along +x, the other from -8.5 to -108.5
		// along -x.
		Look.At(Look.From(-7.5f, -6.5f).Path().Last(), 92.5f, -6.5f);
		Look.At(Look.From(-8.5f, -6.5f).Path().Last(), -108.5f, -6.5f);
	}

	[Fact]
	public void MirrorReflectsAndItsFrameAbsorbs() {
		Play.StartGame();
		// At 45 degrees the mirror reflects at its centre (-4), and the new beam runs 100 units
		// along -z to -106.5.
		Play.Run("show mirror -4 -6.5 45\nwait 0.5");
		Look.At(Look.From(-7.5f, -6.5f).Path().Last(), -4, -6.5f);
		Look.At(Look.From(-4, -6.5f).Path().Last(), -4, -106.5f);
		Play.Run("show mirror -4 -6.5\nwait 0.5");
		// Unturned, the mirror's frame stops the beam at -5.2, 1.2 before its centre, and no
		// reflected beam appears, so the count stays at two.
		Look.At(Look.From(-7.5f, -6.5f).Path().Last(), -5.2f, -6.5f);
		Assert.Equal(2, Look.Beams.Length);
	}

	[Fact]
	public void PrismSplitsWhiteIntoItsPrimaries() {
		Play.StartGame();
		Play.Run("show prism -12 -6.5\nwait 0.5");
		Vector3 centre = Look.From(-8.5f, -6.5f).Path().Last();
		// The tighter 0.01 tolerance keeps only the beams leaving the prism's hit point; the
		// colour check relies on the order in which they are found.
		LineRenderer[] split = Look.Beams.Where(b => Look.Near(b.Path()[0], centre.x, centre.z, 0.01f)).ToArray();
		Assert.Equal(new[] { Colour(FlexibleColor.A), Colour(FlexibleColor.B), Colour(FlexibleColor.C) }, split.Select(b => b.startColor));
		// The first and third split beams leave 90 degrees apart.
		Assert.Equal(90f, Vector3.Angle(split[0].Path()[1] - centre, split[2].Path()[1] - centre), 1);
	}

	[Fact]
	public void LensFiltersToItsColourWithMorePower() {
		Play.StartGame();
		Play.Run("show lens -4 -6.5 90\nwait 0.5");
		// The filtered beam starts where the white one ends at the lens.
		LineRenderer white = Look.From(-7.5f, -6.5f), red = Look.From(white.Path().Last().x, -6.5f);
		Assert.Equal(Colour(FlexibleColor.A), red.startColor);
		// Width tracks power here, so a factor of 1.5 means the lens adds half as much power
		// again.
		Assert.Equal(white.startWidth * 1.5f, red.startWidth, 4);
		Assert.True(red.Path().Last().x > 90);
	}

	[Fact]
	public void SplitterHalvesTheBeam() {
		Play.StartGame();
		Play.Run("show splitter -4 -6.5 45\nwait 0.5");
		LineRenderer[] halves = Look.Beams.Where(b => Look.Near(b.Path()[0], -4, -6.5f)).ToArray();
		Assert.Equal(2, halves.Length);
		// Each half has half the incoming beam's width, which is half its power.
		Assert.All(halves, b => Assert.Equal(Look.From(-7.5f, -6.5f).startWidth / 2, b.startWidth, 4));
		// One half carries on along +x to 96, 100 units past -4; the other turns to -z and ends at
		// -106.5.
		Look.At(halves[0].Path().Last(), 96, -6.5f);
		Look.At(halves[1].Path().Last(), -4, -106.5f);
	}

	[Fact]
	public void EmitterAddsABeam() {
		Play.StartGame();
		Play.Run("show emitter -12 -10\nwait 0.5");
		Assert.Equal(3, Look.Beams.Length);
		// The emitter's beam starts 0.6 ahead of it at z -9.4 and runs 100 units to 90.6.
		Look.At(Look.From(-12, -9.4f).Path().Last(), -12, 90.6f);
	}

	[Fact]
	public void WallBlocksTheBeam() {
		Play.StartGame();
		Play.Run("show wall -4 -6.5 90\nwait 0.5");
		// The wall stops the beam 0.15 short of its centre and sends nothing on.
		Look.At(Look.From(-7.5f, -6.5f).Path().Last(), -4.15f, -6.5f);
		Assert.Equal(2, Look.Beams.Length);
	}
}
