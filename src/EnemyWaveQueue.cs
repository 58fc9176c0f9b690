/*
 * Holds waves in spawn order and releases each one through the EnemyFactory once game time is
 * within TimeToShowNextWaveIndicator of its SpawnTime, so enemies appear early and fade in during
 * that lead time. Only the front wave is checked, so waves must be added in increasing SpawnTime.
 * After spawning, one monster-appears sound plays per distinct health index released that frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyWaveQueue : MonoBehaviour
{
	#region properties
	
	public float Distance { get; set; }
	
	#endregion

	#region members

	private List<EnemyWaveInfo> enemyWaves;

	private EnemyFactory enemyFactory;

	private GameManager gameManager = null;

	private HashSet<int> spawnedWaveHealthIndizes;

	#endregion

	#region MonoBehaviour

	private void Awake()
	{	
		//obj
		
		this.enemyFactory = this.GetComponent<EnemyFactory>();
		
		this.gameManager = GameManager.FindInstance();

		// init

		this.spawnedWaveHealthIndizes = new HashSet<int>();

		this.Initialize();
	}
	
	/// <summary>
	/// Replaces the list, dropping any waves not yet spawned. The planned spawner calls this on
	/// each game start before adding the new waves.
	/// </summary>
	public void Initialize() {

		this.enemyWaves = new List<EnemyWaveInfo>();
	}

	private void Start()
	{
		
	}
	
	private void Update()
	{
		if (this.gameManager.GameStopped) {

			return;
		}

		// spawn waves

		while (this.enemyWaves.Count > 0 && this.gameManager.PlayState.ElapsedGameTime > this.enemyWaves[0].SpawnTime - this.gameManager.TimeToShowNextWaveIndicator) {
			
			// The loop can release several waves in one frame, for example after a long frame or
			// when waves share a spawn time.
			EnemyWaveInfo wave = this.enemyWaves[0];
			
			// create enemies
		
			if (wave.WaveFormation == EnemyWaveFormation.StraightLine) {

				this.enemyFactory.SpawnLine(wave.NumberOfEntities, this.Distance, wave.FlexibleColors, wave.SpeedIndex, wave.HealthIndex, wave.DistanceOnLine, Vector3.zero);
			}
			else if (wave.WaveFormation == EnemyWaveFormation.Scattered) {

				this.enemyFactory.SpawnScattered(wave.NumberOfEntities, this.Distance, wave.FlexibleColors, wave.SpeedIndex, wave.HealthIndex);
			}
			else if (wave.WaveFormation == EnemyWaveFormation.Swarm) {

				this.enemyFactory.SpawnSwarm(wave.NumberOfEntities, this.Distance, wave.FlexibleColors, wave.SpeedIndex, wave.HealthIndex, wave.SwarmRadius, Vector3.zero);
			}
			else {

				throw new System.ArgumentException("Enemy wave formation '" + wave.WaveFormation.ToString() + "' not implemented yet!");
			}
				
			// removing wave from queue
			
            this.enemyWaves.RemoveAt(0);

			// sound

			this.spawnedWaveHealthIndizes.Add (wave.HealthIndex);
        }

		// play monster appears sounds for each spawned wave type
	
		if (this.spawnedWaveHealthIndizes.Count > 0) {

			// The set removes duplicates, so three waves of health index 2 released together play
			// that sound once.
			SoundManager soundManager = SoundManager.Instance;
	
			foreach (int healthIndex in this.spawnedWaveHealthIndizes) {

				soundManager.PlayMonsterAppears(healthIndex);
			}

			this.spawnedWaveHealthIndizes.Clear();
		}
    }

	#endregion

	#region logic

	public void AddWaveBack(EnemyWaveInfo wave) {

		this.enemyWaves.Add(wave);
	}

	#endregion
}
