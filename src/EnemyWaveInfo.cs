/// <summary>
/// Runtime description of one queued wave: its absolute spawn time, enemy count, colors, level
/// indices, formation and spacing.
/// </summary>
public class EnemyWaveInfo
{
	#region features
	
	public float SpawnTime;
	
	public int NumberOfEntities;
	
	public FlexibleColor[] FlexibleColors;

	public int SpeedIndex;
	
	public int HealthIndex;
	
	public EnemyWaveFormation WaveFormation;

	public float DistanceOnLine;

		public float SwarmRadius;
	
	#endregion
}
