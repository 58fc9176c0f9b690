using UnityEngine;

/// <summary>
/// Converts the planned waves from the inspector into timed waves on the queue each time the game
/// starts.
/// </summary>
public class EnemySpawnerPlanned : MonoBehaviour
{
	#region members
	
	// the distance from temporary spawned entities to the playfield

	[SerializeField] private float distance;

	[SerializeField] private float[] distanceOnLineDefault;

	[SerializeField] private float[] swarmRadiusDefault;

	[SerializeField] private float timeGapToLastWaveMultiplier;

	[SerializeField] private EnemyWaveInfoPlanned[] waves;

	private EnemyWaveQueue enemyWaveQueue;

	private GameManager gameManager = null;

	private void Awake()
	{

		//obj
		
		this.gameManager = GameManager.FindInstance();
		
		this.enemyWaveQueue = this.GetComponent<EnemyWaveQueue>();

		//events
		
		this.gameManager.EventGameStarted += this.GameStartedListener;
	}
	
	private void GameStartedListener() {
		
		this.enemyWaveQueue.Initialize();
		
		this.enemyWaveQueue.Distance = this.distance;
		
		float previousWaveSpawnTime = 0f;

		int enemyCount = 0;	

		foreach (EnemyWaveInfoPlanned plannedWave in this.waves) {
		
			// spawning

			EnemyWaveInfo wave = new EnemyWaveInfo ();

			// The multiplier scales this wave's gap, and the running time below goes on from here.
			wave.SpawnTime = previousWaveSpawnTime + plannedWave.TimeGapToLastWave * this.timeGapToLastWaveMultiplier;

			wave.NumberOfEntities = plannedWave.NumberOfEntities;

			wave.FlexibleColors = plannedWave.FlexibleColors;

			wave.SpeedIndex = plannedWave.SpeedIndex;

			wave.HealthIndex = plannedWave.HealthIndex;
			
			wave.WaveFormation = plannedWave.WaveFormation;

			// A value of 0 means "use the default for this health index", so an explicit zero
			// spacing cannot be set.
			wave.DistanceOnLine = plannedWave.DistanceOnLine == 0f ? this.distanceOnLineDefault[plannedWave.HealthIndex] : plannedWave.DistanceOnLine;

			wave.SwarmRadius = plannedWave.SwarmRadius == 0f ? this.swarmRadiusDefault[plannedWave.HealthIndex] : plannedWave.SwarmRadius;

			this.enemyWaveQueue.AddWaveBack(wave);
			
			previousWaveSpawnTime = wave.SpawnTime;
			
			// calculate the number of enemy spawns

			enemyCount += wave.NumberOfEntities;
		}

		// tell game, how many enemies to expect

		this.gameManager.PlayField.TotalEnemyCount = enemyCount;
	}
	#endregion
}
