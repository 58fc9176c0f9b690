/// <summary>
/// How the enemies of one wave are placed around the play field.
/// </summary>
public enum EnemyWaveFormation
{
	StraightLine,
	Scattered,
	Swarm
}
