/*
 * Builds enemies and places groups of them around the playfield. Spawn instantiates the enemy
 * base, attaches a visual container holding a size prefab and a speed prefab, copies level values
 * into the EnemyEntity, registers it with the playfield and then positions it. GetRandomPosition
 * picks a point just outside the field, and the swarm, scattered and line methods combine it with
 * Spawn. All three pick each enemy's color at random from the given array. Start must have run
 * first, because Spawn and the position helper read the game manager.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyFactory : MonoBehaviour
{
		
	[SerializeField]
	private EnemyEntity enemyBase;

	[SerializeField]
	private GameObject[] enemySizePrefabs;
	
	[SerializeField]
	private GameObject[] enemySpeedPrefabs;

	[SerializeField]
	private float[] healthLevels;
	
	[SerializeField]
	private float[] speedLevels;

	[SerializeField]
	private float[] speedParticleSystemSizeLevels;

	[SerializeField] private bool debugMode;

	private GameManager gameManager = null;

	private void Start() {
	
		//obj
		
		this.gameManager = GameManager.FindInstance();
	}

	private void Update()
	{
		
	}

	/// <summary>
	/// healthIndex selects the size prefab and health, and speedIndex selects the speed prefab and
	/// speed. Each index must be valid for every array it reads from.
	/// </summary>
	public EnemyEntity Spawn(Vector3 playFieldPosition, int speedIndex, int healthIndex, FlexibleColor color) {

		// create enemy game object
		
		GameObject enemyPrefab = (GameObject) Instantiate(this.enemyBase.gameObject);

		// create visual part game object
		
		GameObject visualPartContainerPrefab = new GameObject ("VisualPartContainer");

		// The visuals go under this container rather than the root, so the enemy's floating offset
		// moves them without moving the root that travels toward the target.
		visualPartContainerPrefab.transform.parent = enemyPrefab.transform;
		
		visualPartContainerPrefab.transform.localPosition = Vector3.zero;

		visualPartContainerPrefab.transform.localRotation = Quaternion.identity;
		
		visualPartContainerPrefab.transform.localScale = Vector3.one;

		// create additional game object visuals
		
		GameObject enemySizePrefab = (GameObject) Instantiate(this.enemySizePrefabs[healthIndex].gameObject, enemyPrefab.transform.position, enemyPrefab.transform.rotation);

		enemySizePrefab.transform.parent = visualPartContainerPrefab.transform;
		
		GameObject enemySpeedPrefab = (GameObject) Instantiate(this.enemySpeedPrefabs[speedIndex].gameObject, enemyPrefab.transform.position, enemyPrefab.transform.rotation);
		
		enemySpeedPrefab.transform.parent = visualPartContainerPrefab.transform;
		
		// update enemy parameter
		
		EnemyEntity enemy = enemyPrefab.GetComponent<EnemyEntity>();

		float speed = this.speedLevels[speedIndex];

		float health = this.healthLevels[healthIndex];

		float speedParticleSystemSize = this.speedParticleSystemSizeLevels[healthIndex];

		enemy.Target = this.gameManager.PlayField.BaseEntity;

		enemy.VisualPartContainer = visualPartContainerPrefab;

		enemy.Speed = speed;

		enemy.Health = health;

		enemy.MaxHealth = health;

		enemy.ParticleSystemSize = speedParticleSystemSize;

		enemy.EnemyFlexibleColor = color;

		enemy.DebugMode = this.debugMode;

		// tell playfield

		this.gameManager.PlayField.AddEntity(enemyPrefab.GetComponent<Entity>());

		// move to its new position

		enemy.gameObject.transform.localPosition = playFieldPosition;

		return enemy;
	}
	
	/// <summary>
	/// Picks one of four sides at random. When xyPlane is true, the point lies past the positive or
	/// negative z edge, with x anywhere across the widened width; otherwise it lies past an x edge.
	/// With size (4, 3) and distance 1 on the xyPlane branch, z is ±4 and x falls in -5..5. Size is
	/// used as half extents around the origin, and y stays 0.
	/// </summary>
	public Vector3 GetRandomPosition(float distance) {
	
		Vector3 position = new Vector3();
		
		Vector2 playFieldSize = this.gameManager.PlayField.Size;
		
		// spawn random position next to playfield
		
		bool xyPlane = (Random.value >= 0.5f);
		
		int fiftyFiftyChance = (Random.value >= 0.5f) ? 1 : -1;
		
		if (xyPlane) {
		
			position.x = Random.Range(-playFieldSize.x - distance, playFieldSize.x + distance);
			
			position.z = fiftyFiftyChance * (playFieldSize.y + distance);
		}
		else {
		
			position.x = fiftyFiftyChance * (playFieldSize.x + distance);
			
			position.z = Random.Range(-playFieldSize.y - distance, playFieldSize.y + distance);
		}

		return position;
	}
	
	/// <summary>
	/// distance is widened by swarmRadius, so the whole swarm starts outside the field, and a zero
	/// center means a random one is picked. The first enemy sits at the center, and each other
	/// enemy gets a fresh random offset of up to swarmRadius in x and z.
	/// </summary>
	public List<EnemyEntity> SpawnSwarm(int numberOfEntities, float distance, FlexibleColor[] flexibleColors, int speedIndex, int healthIndex, float swarmRadius, Vector3 centerPosition) {
	
		Vector3 position = Vector3.zero;
		
		Vector3 createdPositionDiff = Vector3.zero;

		List<EnemyEntity> enemyEntities = new List<EnemyEntity>();
		
		// distance

		distance += swarmRadius;
		
		// spawn random position next to playfield

		if (centerPosition == Vector3.zero) {

			centerPosition = this.GetRandomPosition(distance);
		}
	
		// create all the enemies
			
		for (int i = 0; i < numberOfEntities; i++) {
		
			if (i == 0) {

				position = centerPosition;
			}
			else {

				// position
				
				createdPositionDiff.x = Random.Range(-swarmRadius, swarmRadius);
				
				createdPositionDiff.z = Random.Range(-swarmRadius, swarmRadius);
			}
			
			// random color
			
			FlexibleColor color = flexibleColors[Random.Range(0, flexibleColors.Length)];

			enemyEntities.Add(this.Spawn(position + createdPositionDiff, speedIndex, healthIndex, color));
		}

		return enemyEntities;
	}
	
	/// <summary>
	/// When given, positions are used in order and must hold at least numberOfEntities items.
	/// Otherwise, one random edge position is made per enemy.
	/// </summary>
	public List<EnemyEntity> SpawnScattered(int numberOfEntities, float distance, FlexibleColor[] flexibleColors, int speedIndex, int healthIndex, List<Vector3> positions = null) {

		List<EnemyEntity> enemyEntities = new List<EnemyEntity>();
		
		if (positions == null) {

			positions = new List<Vector3>();

			// make random positions
		
			for (int i = 0; i < numberOfEntities; i++) {

				positions.Add(this.GetRandomPosition(distance));
			}
		}
		
		// create all the enemies
		
		for (int i = 0; i < numberOfEntities; i++) {
		
			// position
			
			Vector3 position = positions[i];

			// random color
			
			FlexibleColor color = flexibleColors[Random.Range(0, flexibleColors.Length)];

			enemyEntities.Add(this.Spawn(position, speedIndex, healthIndex, color));
		}

		return enemyEntities;
	}

	/// <summary>
	/// The first enemy sits at startPosition, or at a random edge point when that is zero. Each
	/// later enemy is distanceOnLine further along the direction away from the base, so later
	/// enemies arrive later. A start of (5,0,0) with the base at the origin and spacing 2 gives
	/// (5,0,0), (7,0,0) and (9,0,0).
	/// </summary>
	public List<EnemyEntity> SpawnLine(int numberOfEntities, float distance, FlexibleColor[] flexibleColors, int speedIndex, int healthIndex, float distanceOnLine, Vector3 startPosition) {

		Vector3 position = Vector3.zero;
		
		Vector3 createdPositionDiff = Vector3.zero;

		Vector3 direction = Vector3.zero;

		List<EnemyEntity> enemyEntities = new List<EnemyEntity>();
		
		// spawn random position next to playfield

		if (startPosition == Vector3.zero) {

			startPosition = this.GetRandomPosition(distance);
		}

		// create all the enemies in a line
			
		for (int i = 0; i < numberOfEntities; i++) {
		
			if (i == 0) {

				position = startPosition;

				// calculate the direction
				
				direction = position - this.gameManager.PlayField.BaseEntity.gameObject.transform.localPosition;
				
				direction.Normalize();
			}
			else {
		
				position += direction * distanceOnLine;
			}
			
			// random color
			
			FlexibleColor color = flexibleColors[Random.Range(0, flexibleColors.Length)];

			enemyEntities.Add(this.Spawn(position + createdPositionDiff, speedIndex, healthIndex, color));
		}

		return enemyEntities;
	}
}
