/*
 * An enemy that fades in, floats, moves straight toward its target, takes color-dependent laser
 * damage, and fades or bursts out on death. Awake records the fade-in start time, and Start builds
 * a transparent material and scales the particle system by the playfield scale. Update runs in
 * this order: fade-out, destruction of a dead enemy, floating, then, unless the game is stopped,
 * fade-in, which blocks movement until it completes, and finally movement with a hit check on the
 * target. Reaching the target or losing all health ends in Die, which notifies the playfield and
 * marks the enemy dead, so later laser hits and movement are skipped.
 */
using UnityEngine;

public class EnemyEntity : LaserReceiverMonoBehaviour
{
	#region variables

	// unity parameters

	[SerializeField]
	private Texture texture = null;

	[SerializeField]
	private float floatingPhase = 1f;

	[SerializeField]
	private float floatingHeight = 0.5f;

	[SerializeField]
	private float damageColorMatching = 1f;

	[SerializeField]
	private float damageColorNotMatching = 0.5f;

	/// <summary>
	/// Zero or less skips the fade-out, and Die then destroys the mesh renderer at once.
	/// </summary>
	[SerializeField]
	private float totalFadeOutTime = 0f;

	// references

	public BaseEntity Target { get; set; }

	/// <summary>
	/// EnemyFactory.Spawn sets Target and VisualPartContainer right after instantiation. Start and
	/// Update dereference Target, so an enemy without one fails on its first frame.
	/// </summary>
	public GameObject VisualPartContainer { get; set; }

	private GameManager gameManager = null;

	private EnemyWaveQueue enemyWaveQueue = null;
	
	// local

	public float Speed { get; set; }

	public float Health { get; set; }
	
	public float MaxHealth { get; set; }
	
	public float ParticleSystemSize { get; set; }
	
	private MeshRenderer meshRenderer;

	private ParticleSystem particleSystem;

	private Shader shaderOpaque;

	private Shader shaderTransparent;

	public FlexibleColor EnemyFlexibleColor { get; set; }

	private bool dead = false;

	private float fadingInStartTime;
	
	private bool stillFadingIn;

	private bool stillFadingOut;

	private float fadeOutTime;

	private float _meshAlpha;

	private Color normalColor;

	private Color fadeOutColor;
	
	private float randomSpawnValue;
	
	#endregion

	#region debugging

	public bool DebugMode { get; set; }

	#endregion

	#region MonoBehaviour	
	
	private void Awake() {

		//obj
		gameManager = GameManager.FindInstance ();
	
		// local

		this.fadingInStartTime = this.gameManager.PlayState.ElapsedGameTime;

		this.stillFadingIn = true;

		// Holds -1 until Start has created the material and set it to 0.
		this._meshAlpha = -1f;

		// Per-enemy phase offset, so enemies spawned together do not float in step.
		this.randomSpawnValue = Random.Range(0f, 1f);
	}
	
	private void Start() {

		// color

		Color newColor = this.gameManager.GetColor (this.EnemyFlexibleColor);
			
		// particle system

		this.particleSystem = this.gameObject.GetComponentInChildren<ParticleSystem>();

		if (this.particleSystem != null) {

			float scale = this.gameManager.PlayField.Scale;

			// Speed, lifetime and size are all multiplied by the playfield scale.
			this.particleSystem.startSpeed *= scale;

			this.particleSystem.startLifetime *= scale;

			this.UpdateParticleSystemSize(1f);

			this.particleSystem.startColor = newColor;
		
			this.particleSystem.Play();
		}

		// mesh

		this.normalColor = newColor;

		this.fadeOutColor = new Color(this.normalColor.r, this.normalColor.g, this.normalColor.b, 0f);

		this.shaderOpaque = Shader.Find("Diffuse");
		
		this.shaderTransparent = Shader.Find("Transparent/Diffuse");

		Material meshMaterial = new Material(this.shaderTransparent);

		// Starts fully transparent, and the fade-in raises alpha from here.
		meshMaterial.color = new Color(this.normalColor.r, this.normalColor.g, this.normalColor.b, 0f);

		meshMaterial.mainTexture = this.texture;

		this.meshRenderer = this.gameObject.GetComponentInChildren<MeshRenderer>();

		this.meshRenderer.material = meshMaterial;

		this._meshAlpha = 0f;

		// rotation

		this.TurnToTarget ();
	}

	private float FadeInPercent {
		// The fraction of TimeToShowNextWaveIndicator elapsed since Awake, clamped to 0..1. With a
		// 2 s indicator time, 0.5 s in gives 0.25. EnemyWaveQueue spawns waves exactly this lead
		// time early, so an enemy is fully visible at its wave's SpawnTime.
		get { return Mathf.Clamp01((this.gameManager.PlayState.ElapsedGameTime - this.fadingInStartTime) / this.gameManager.TimeToShowNextWaveIndicator); }
	}

	private void Update() {

		if (this.stillFadingOut) {

			this.fadeOutTime += Time.deltaTime;

			// Only reached after Die with a positive totalFadeOutTime. With 0.5 s total and 0.2 s
			// elapsed, the fraction is 0.4, so alpha becomes 0.6.
			float fadeOutPercent = Mathf.Clamp01(this.fadeOutTime / this.totalFadeOutTime);

			if (fadeOutPercent == 1f) {

				this.stillFadingOut = false;
			}

			this.MeshAlpha = 1f - fadeOutPercent;
		}
		
		// dead

		if (this.dead) {

			// Destruction waits for both the particles, if any, to finish and the fade-out to end;
			// a dead enemy with neither is destroyed in Die instead.
			if ((this.particleSystem == null || !this.particleSystem.isPlaying) && !this.stillFadingOut) {

				// destroy the whole prefab gameobject

				Destroy(this.gameObject);
			}

			// A dead enemy neither floats nor moves.
			return;
		}

		// floating

		if (this.floatingHeight > 0f)
		{

			// The visuals oscillate between -1.5 and -0.5 times floatingHeight: the cosine swings
			// by half the height around an offset of minus the height.
			this.VisualPartContainer.transform.localPosition = new Vector3(0f, -this.floatingHeight + Mathf.Cos ((Time.time + this.randomSpawnValue) * this.floatingPhase) * this.floatingHeight * 0.5f, 0f);
		}
		
		// game

		if (this.gameManager.GameStopped) {

			return;
		}
		
		// fade in

		if (this.stillFadingIn) {

			// Movement waits until the fade-in is complete, and LaserHit also ignores the enemy
			// during this time.
			float fadeInPercent = this.FadeInPercent;

			if (fadeInPercent == 1f) {

				this.stillFadingIn = false;
			}
			
			this.MeshAlpha = fadeInPercent;
			
			return;
		}
		
		// calculate covered distance
		
		Vector3 direction = this.Target.transform.position - this.gameObject.transform.position;

		float distance = direction.magnitude;

		direction.Normalize();
		
		// Distance moved this frame, with Speed multiplied by the playfield scale.
		float coveredDistance = this.Speed * this.gameManager.PlayField.Scale * Time.deltaTime;
		
		// test if target hit
		
		if (coveredDistance > distance) {
		
			// Reached when this frame's step would overshoot the target. For example, 0.3 units
			// left with a 0.5 step counts as a hit instead of moving past it, and Die(false)
			// reports it as not killed.
			this.Target.HitByEnemy(this);
			
			this.Die(false);

			return;
		}
		
		// move

		this.gameObject.transform.Translate (direction * coveredDistance, Space.World);
		
		this.TurnToTarget ();
	}

	protected float MeshAlpha {

		get { return this._meshAlpha; }

		set {

			// Clamped first, so the equality check and the shader switch compare values in 0..1.
			value = Mathf.Clamp01(value);

			// Shaders swap only at the ends: leaving 1 goes back to the transparent shader, and
			// reaching exactly 1 switches to the opaque one.
			if (value == this._meshAlpha) {

				return;
			}

			// shader

			if (this._meshAlpha == 1f) {
			
				// switch from opaque shader to transparent shader

				this.meshRenderer.material.shader = this.shaderTransparent;
			}
			else if (value == 1f) {
			
				// switch from transparent shader to opaque shader
				
				this.meshRenderer.material.shader = this.shaderOpaque;
			}
			
			// alpha

			this.meshRenderer.material.color = new Color(this.normalColor.r, this.normalColor.g, this.normalColor.b, value);

			this._meshAlpha = value;
		}
	}
	
	#endregion

	#region logic

	private void TurnToTarget() {

		// Uses the target's up vector, so the enemy aligns to the target's orientation rather than
		// to world up.
		this.gameObject.transform.LookAt (this.Target.transform.position, this.Target.transform.up);
	}
	
	/// <summary>
	/// Removes the entity from the playfield first, then stops emission so running particles can
	/// finish. It then either starts the fade-out or removes the mesh renderer. The playfield's
	/// EnemyDied is called last, and wasKilled is true only for laser kills.
	/// </summary>
	private void Die(bool wasKilled) {

		// tell playfield

		this.gameManager.PlayField.RemoveEntity(this.gameObject.GetComponent<Entity>());

		// particle system

		if (this.particleSystem != null) {

			this.particleSystem.loop = false;

			this.particleSystem.emissionRate = 0f;
		}

		// set state to dead
	
		this.dead = true;

		// fade out

		if (this.totalFadeOutTime > 0f) {

			this.stillFadingOut = true;

			this.fadeOutTime = 0f;
		}
		else {
			
			// tell mesh not to show - can't be in the same frame because the particle effect can't fade away after that

			Destroy(this.meshRenderer);
		}

		// destroy gameobject if it doesn't have a particle effect

		if (!this.stillFadingOut && this.particleSystem == null) {
		
			// destroy the whole prefab gameobject
		
			Destroy(this.gameObject);
		}

		this.gameManager.PlayField.EnemyDied(this, wasKilled);
	}

	public override bool LaserHit(LaserThread laserThread, RaycastHit hit)
	{
		if (this.dead) {

			return false;
		}

		// Not hittable while fading in.
		if (this.stillFadingIn) {
		
			return false;
		}
	
		// add to minilasers - even if not hit by the right color otherwise the laser can't pass through the enemy - we want a form of drawing through colors like in a multiplicative color model

		laserThread.AddPosition (hit.point, Vector3.zero);

		// apply damage

		float damage = laserThread.Power;
		
		FlexibleColor laserColor = laserThread.Color;
		
		// Counts the A, B and C components present in both colors. Zero means no damage at all, so
		// an A-only laser leaves a B+C enemy unharmed.
		int matchingColorComponents = EnemyEntity.GetAmountOfMatchingColorComponents (this.EnemyFlexibleColor, laserColor, true);

		float powerPercentage = 0f;

		bool colorMatch = (laserColor == this.EnemyFlexibleColor);

		if (matchingColorComponents > 0) {

			// An exact color match uses damageColorMatching, and a partial overlap uses
			// damageColorNotMatching. For example, power 10 on a partial match with 0.5 gives 5,
			// and health drops by 5 × deltaTime, which is 0.1 per frame at 0.02 s.
			powerPercentage = colorMatch ? this.damageColorMatching : this.damageColorNotMatching;

			damage *= powerPercentage;

			if (damage > 0) {

				this.Health -= damage * Time.deltaTime;

				if (this.Health <= 0f) {
				
					this.Health = 0f;

					this.Die(true);
				}

				this.gameManager.PlayField.EnemyHitByLaser(damage);
			}
		}

		if (this.DebugMode) {
		
			Debug.Log("powerPercentage: " + powerPercentage + "\n");
		}

		// alter all the things

		float healthPercent = this.Health / this.MaxHealth;

		if (this.particleSystem != null) {

			this.particleSystem.startColor = Color.Lerp(this.normalColor, this.fadeOutColor, 1f - healthPercent);
			
			this.UpdateParticleSystemSize(healthPercent);
		}

		return true;
	}

	private void UpdateParticleSystemSize(float healthPercent) {
	
		// The start size is the base size × health fraction × playfield scale; Start calls this
		// with 1 for full size.
		this.particleSystem.startSize = this.ParticleSystemSize * healthPercent * this.gameManager.PlayField.Scale;
	}

	#endregion

	#region static

	/// <summary>
	/// Counts how many of A, B and C the color contains, from 0 to 3.
	/// </summary>
	private static int GetAmountOfColorComponents(FlexibleColor color) {

		return	(FlexibleColorHelper.ContainsColor (color, FlexibleColor.A) ? 1 : 0) +
				(FlexibleColorHelper.ContainsColor(color, FlexibleColor.B) ? 1 : 0) +
				(FlexibleColorHelper.ContainsColor(color, FlexibleColor.C) ? 1 : 0);
	}

	private static int GetAmountOfMatchingColorComponents(FlexibleColor color1, FlexibleColor color2, bool componentShouldHaveThisValue) {
	
		// A component counts only if both colors agree on it and its presence equals the wanted
		// value. With true, this is the number of shared components: A+B and B+C share only B,
		// giving 1.
		return	(FlexibleColorHelper.ContainsColor (color1, FlexibleColor.A) == FlexibleColorHelper.ContainsColor (color2, FlexibleColor.A) && FlexibleColorHelper.ContainsColor (color1, FlexibleColor.A) == componentShouldHaveThisValue ? 1 : 0) +
					(FlexibleColorHelper.ContainsColor (color1, FlexibleColor.B) == FlexibleColorHelper.ContainsColor (color2, FlexibleColor.B) && FlexibleColorHelper.ContainsColor (color1, FlexibleColor.B) == componentShouldHaveThisValue ? 1 : 0) +
					(FlexibleColorHelper.ContainsColor (color1, FlexibleColor.C) == FlexibleColorHelper.ContainsColor (color2, FlexibleColor.C) && FlexibleColorHelper.ContainsColor (color1, FlexibleColor.C) == componentShouldHaveThisValue ? 1 : 0 );
	}
	
		/// <summary>
		/// Single-component form of the test summed in GetAmountOfMatchingColorComponents.
		/// </summary>
		private static bool IsColorSameAndValue(FlexibleColor color1, FlexibleColor color2, FlexibleColor component, bool componentShouldHaveThisValue) {
	
		bool color1ComponentValue = FlexibleColorHelper.ContainsColor (color1, component);

		bool color2ComponentValue = FlexibleColorHelper.ContainsColor (color2, component);

		return color1ComponentValue == color2ComponentValue && color1ComponentValue == componentShouldHaveThisValue;
	}

	#endregion
}
