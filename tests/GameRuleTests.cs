/*
 * Checks the rules that follow from counters and settings: control-marker slots, wave timing,
 * which health orb dies next, the limit on beam segments, colour damage and the laser-strength
 * cheat. Several tests change private settings in a beforeAwake action through Scene.Set or
 * Look.Field, so the values are in place before the components wake and read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class GameRuleTests {
	[Fact]
	public void SlotsAreFreedWhenMarkersLeaveAndNeverGoBelowZero() {
		Play.StartGame();
		PlayField field = Play.Game.PlayField;
		Play.Run("show mirror -4 -3\nshow prism -12 -3\nshow lens -4 -10\nwait 0.2\nshow splitter -12 -10\nwait 0.2\nshow splitter 2 -10\nwait 0.2");
		Assert.Equal(3, field.UsedControlMarkers);
		// Hiding the prism and waiting past the hide timeout, with the mirror moved, leaves one
		// slot in use.
		Play.Run("show mirror 2 -3\nhide prism\nwait 5.5");
		Assert.Equal(1, field.UsedControlMarkers);
		// Hiding markers that may hold no slot must not push the count below zero; the expected
		// value is exactly 0.
		Play.Run("show lens 2 -10\nwait 0.2\nhide lens\nhide mirror\nhide splitter\nwait 6");
		Assert.Equal(0, field.UsedControlMarkers);
	}

	[Fact]
	public void WaveTimesUseTheMultiplierAndSpacingDefaultsPerHealth() {
		Play.Start(() => {
			EnemySpawnerPlanned spawner = Play.All<EnemySpawnerPlanned>()[0];
			Scene.Set(spawner, "timeGapToLastWaveMultiplier", 2f);
			((EnemyWaveInfoPlanned[])Look.Field(spawner, "waves"))[0].DistanceOnLine = 4;
		});
		Play.Run("wait 0.1");
		List<EnemyWaveInfo> waves = (List<EnemyWaveInfo>)Look.Field(Play.All<EnemyWaveQueue>()[0], "enemyWaves");
		Assert.Equal(new[] { 4f, 1.5f, 2f }, waves.Select(w => w.DistanceOnLine));
		Assert.Equal(new[] { 1f, 1f, 1.5f }, waves.Select(w => w.SwarmRadius));
		// With the multiplier at 2 the waves are expected at 10, 40 and 70 s, 30 s apart.
		Assert.Equal(new[] { 10f, 40f, 70f }, waves.Select(w => w.SpawnTime));
	}

	[Fact]
	public void NextOrbToDieIsHealthOverThreeAheadSkippingDeadOnes() {
		Play.Start(Look.Health(8));
		Play.Run("wait 0.1");
		BaseEntity wizard = Play.Game.PlayField.BaseEntity;
		HealthOrb[] orbs = Play.All<HealthOrb>();
		List<int> died = new List<int>();
		for (int hit = 0; hit < 8; hit++) {
			wizard.HitByEnemy(null);
			// Each hit is expected to kill one new orb; FindIndex takes the first dead orb not yet
			// listed, so the list keeps the order of deaths.
			died.Add(Array.FindIndex(orbs, o => o.IsDead && !died.Contains(Array.IndexOf(orbs, o))));
		}
		Assert.Equal(new[] { 0, 2, 4, 6, 7, 1, 3, 5 }, died);
		Assert.True(Play.Game.GameOver);
		// A further hit after game over leaves health at 0, not below.
		wizard.HitByEnemy(null);
		Assert.Equal(0, wizard.Health);
	}

	[Fact]
	public void ATrappedBeamStopsAtTheHardLimit() {
		StringWriter output = Play.StartGame();
		// Both turned 90 degrees on the beam's line, the mirror and the splitter trap the beam
		// between them.
		Play.Run("show mirror -4 -6.5 90\nshow splitter -12 -6.5 90\nwait 0.5");
		int logged = Regex.Matches(output.ToString(), "Reached hard limit").Count;
		Play.Run("wait 0.04");
		// Within one more 0.04 s frame the limit is logged once more, so it is hit every frame.
		Assert.Equal(logged + 1, Regex.Matches(output.ToString(), "Reached hard limit").Count);
		// Counts segments on every enabled renderer, including zero-width ones, and expects
		// exactly 100.
		Assert.Equal(100, Play.All<LineRenderer>().Where(l => l.enabled).Sum(l => l.Path().Length - 1));
	}

	[Fact]
	public void ColourDamageFollowsSharedComponents() {
		// Trails without a particle system: the dead enemy must still go once it has faded out.
		Play.StartGame(() => {
			GameObject trail = new GameObject("Trail");
			Engine.MakePrefab(trail);
			Scene.Set(Play.All<EnemyFactory>()[0], "enemySpeedPrefabs", new[] { trail });
		});
		EnemyEntity enemy = Play.All<EnemyFactory>()[0].Spawn(new Vector3(0, 0, 4), 0, 1, FlexibleColor.AB);
		Play.Run("wait 2.1");
		Func<FlexibleColor, float> damage = colour => {
			float health = enemy.Health;
			enemy.LaserHit(new LaserThread(Vector3.zero, Vector3.forward, 1, colour, null), new RaycastHit());
			// Health lost in one frame divided by the frame time gives damage per second at power
			// 1.
			return (health - enemy.Health) / Time.deltaTime;
		};
		// For an AB enemy, AB does full damage, A and ABC half, and C none.
		Assert.Equal(1f, damage(FlexibleColor.AB), 3);
		Assert.Equal(0.5f, damage(FlexibleColor.A), 3);
		Assert.Equal(0.5f, damage(FlexibleColor.ABC), 3);
		Assert.Equal(0f, damage(FlexibleColor.C), 3);
		// Power 1000 kills the enemy; a second later it must be gone even though its trail has no
		// particle system.
		enemy.LaserHit(new LaserThread(Vector3.zero, Vector3.forward, 1000, FlexibleColor.AB, null), new RaycastHit());
		Play.Run("wait 1");
		Assert.DoesNotContain(enemy, Play.All<EnemyEntity>());
		Assert.Contains("Unknown color", Assert.Throws<Exception>(() => Play.Game.GetColor(FlexibleColor.None)).Message);
	}

	[Fact]
	public void CheatDoublesTheBaseLaserPowerOnlyWhenActive() {
		Play.StartGame();
		Play.Run("press CheatEnhanceLaserStrength\nwait 0.1");
		Assert.Equal(2f, Play.Game.PlayField.BaseEntity.LaserPower);
		// Doubling the power to 2 gives a width of 0.4, which is 0.2 per unit of power.
		Assert.Equal(0.4f, Look.From(-7.5f, -6.5f).startWidth, 3);
		// A new game with cheats off: the same press leaves the power at 1.
		Play.StartGame(() => Scene.Set(Play.All<GameManager>()[0], "cheatCodesActive", false));
		Play.Run("press CheatEnhanceLaserStrength\nwait 0.1");
		Assert.Equal(1f, Play.Game.PlayField.BaseEntity.LaserPower);
	}
}
