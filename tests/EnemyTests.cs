/*
 * Plays a game's enemy waves against the clock and checks when and where enemies appear, how they
 * fade in and walk to the base, that a beam in their colour kills them, how they eat the base's
 * orbs, and when the game is won or lost. Each test starts a game with Play.StartGame, some with a
 * set base health, runs it to chosen times and reads the enemies, the base and the play field's
 * debug string. New and WaveAt share a set of enemies already seen, so each enemy is counted in
 * one wave only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests {
	/// <summary>The enemies that came since the last call.</summary>
	static EnemyEntity[] New(HashSet<EnemyEntity> seen) { return Play.All<EnemyEntity>().Where(seen.Add).ToArray(); }

	/// <summary>No enemy comes just before time t, count come just after it.</summary>
	static EnemyEntity[] WaveAt(float t, int count, HashSet<EnemyEntity> seen) {
		// The check spans 0.1 s around t: for t = 3 no new enemy may exist at 2.95, and exactly
		// count must exist at 3.05.
		Look.Until(t - 0.05f);
		Assert.Empty(New(seen));
		Look.Until(t + 0.05f);
		EnemyEntity[] wave = New(seen);
		Assert.Equal(count, wave.Length);
		return wave;
	}

	static bool OnSpawnLine(Vector3 p, float distance) {
		// True when |x| is 8 + distance or |z| is 6.5 + distance, within 0.01; with distance 2
		// that means x = ±10 or z = ±8.5.
		return Mathf.Abs(Mathf.Abs(p.x) - 8 - distance) < 0.01f || Mathf.Abs(Mathf.Abs(p.z) - 6.5f - distance) < 0.01f;
	}

	[Fact]
	public void PlannedWavesSpawnOnTimeInTheirFormations() {
		Play.StartGame(Look.Health(20));
		HashSet<EnemyEntity> seen = new HashSet<EnemyEntity>();
		Vector3[] line = WaveAt(3, 3, seen).Select(e => e.transform.localPosition).ToArray();
		Assert.True(OnSpawnLine(line[0], 2));
		// Steps of length 1.5 whose dot product is 1.5 × 1.5 = 2.25 point the same way, so the
		// three enemies stand on a straight, evenly spaced line.
		Assert.Equal(1.5f, Vector3.Distance(line[0], line[1]), 3);
		Assert.Equal(1.5f * 1.5f, Vector3.Dot(line[1] - line[0], line[2] - line[1]), 3);
		EnemyEntity[] scattered = WaveAt(18, 3, seen);
		Assert.All(scattered, e => Assert.True(OnSpawnLine(e.transform.localPosition, 2)));
		Vector3[] swarm = WaveAt(33, 4, seen).Select(e => e.transform.localPosition).ToArray();
		Assert.True(OnSpawnLine(swarm[0], 3.5f));
		Assert.All(swarm, p => Assert.True(Look.Near(p, swarm[0].x, swarm[0].z, 1.5f)));
		// The trail's size goes by the health level (wave 2: health 0), as EnemyFactory notes.
		Assert.All(scattered, e => Assert.Equal(1f, e.ParticleSystemSize));
	}

	static float Alpha(EnemyEntity e) { return e.GetComponentInChildren<MeshRenderer>().material.color.a; }

	[Fact]
	public void EnemiesFadeInThenWalkToTheBase() {
		Play.StartGame();
		Look.Until(3.05f);
		EnemyEntity enemy = Play.All<EnemyEntity>()[0];
		Vector3 start = enemy.transform.position, wizard = Play.Game.PlayField.BaseEntity.transform.position;
		Look.Until(4.5f);
		Assert.Equal(start, enemy.transform.position);
		Assert.InRange(Alpha(enemy), 0.6f, 0.9f);
		Look.Until(6);
		Assert.Equal(1f, Alpha(enemy));
		Assert.InRange(Vector3.Distance(start, wizard) - Vector3.Distance(enemy.transform.position, wizard), 0.8f, 1f);
	}

	[Fact]
	public void AnEnemyHitInItsColourDies() {
		StringWriter output = Play.StartGame();
		Look.Until(3.05f);
		Vector3 wizard = Play.Game.PlayField.BaseEntity.transform.position, toward = (Play.All<EnemyEntity>()[0].transform.position - wizard).normalized;
		// Gives "x z angle" for the point d units from the wizard toward the first enemy, the
		// angle being Atan2(x, z) in degrees, so a direction of (0, 0, 1) gives 0; the invariant
		// culture keeps a dot as the decimal sign.
		Func<float, string> at = d => string.Join(" ", new[] { wizard.x + toward.x * d, wizard.z + toward.z * d,
			Mathf.Atan2(toward.x, toward.z) * Mathf.Rad2Deg }.Select(f => f.ToString(CultureInfo.InvariantCulture)));
		Play.Run("show emitter " + at(2.5f) + "\nshow lens " + at(4) + "\nwait 1");
		Assert.All(Play.All<EnemyEntity>(), e => Assert.Equal(1f, e.Health));
		// A beam that passes what it hits (the fading-in enemies) goes on; no ray is traced again and again.
		Assert.DoesNotContain("Reached hard limit", output.ToString());
		Look.Until(5.9f);
		Assert.Contains("killed/died/expected: 1/1/", Play.Game.PlayField.GetDebugString());
		Look.Until(12);
		Assert.Contains("killed/died/expected: 3/3/", Play.Game.PlayField.GetDebugString());
		Assert.InRange(float.Parse(Play.Game.PlayField.GetDebugString().Split(' ').Last()), 2.95f, 3.2f);
	}

	[Fact]
	public void EnemiesAtTheBaseEatItsOrbsAndTheLastEndsTheGame() {
		// Nine orbs: the last enemy eats the last one (one dies in the wizard's beam on the way).
		StringWriter output = Play.StartGame(Look.Health(9));
		BaseEntity wizard = Play.Game.PlayField.BaseEntity;
		while (wizard.Health == 9 && Time.time < 60) Play.Run("wait 0.1");
		Assert.Equal(8, wizard.Health);
		Assert.Single(Play.All<HealthOrb>(), o => o.IsDead);
		Assert.Contains("Sound: monster eats wizard", output.ToString());
		Assert.False(Play.Game.GameOver);
		while (wizard.Health > 0 && Time.time < 80) Play.Run("wait 0.5");
		Assert.True(Play.Game.GameOver);
		Assert.Contains("killed/died/expected: 1/10/10", Play.Game.PlayField.GetDebugString());
		Assert.DoesNotContain("Game won!", output.ToString());
	}

	[Fact]
	public void AllEnemiesDeadWinsTheGame() {
		StringWriter output = Play.StartGame(Look.Health(20));
		Look.Until(40);
		Assert.False(Play.Game.GameOver);
		Look.Until(60);
		Assert.True(Play.Game.GameOver);
		Assert.Contains("Game won!", output.ToString());
	}
}
