/*
 * Serializable inspector form of a wave, timed as a gap after the previous wave. A zero
 * DistanceOnLine or SwarmRadius falls back to per-health-index defaults.
 */
using System;

[Serializable]
public class EnemyWaveInfoPlanned
{
	#region features
	
	public float TimeGapToLastWave;

	public int NumberOfEntities;

	public FlexibleColor[] FlexibleColors;
	
	public int HealthIndex;

			public int SpeedIndex;
	
	public EnemyWaveFormation WaveFormation;

	public float DistanceOnLine;
	
	public float SwarmRadius;
	
	#endregion
}
