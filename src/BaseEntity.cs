/*
 * Drives the player's central entity: it emits a ring of evenly spaced lasers through its
 * LaserEmitter, shows its remaining health as orbs circling it, and fades its wizard model out
 * after death. Awake sets Health and builds one orb per health point, and Start fills the
 * emitter's laser list. Each enemy hit kills one orb and lowers Health, and the play field's
 * GameOver is called when Health reaches zero. HealthOrb instances read the orbit settings back
 * through the public getters every frame. Die clears the emitter and starts a countdown that
 * Update turns into a falling alpha value on the wizard's material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseEntity : LaserReceiverMonoBehaviour
{
    [SerializeField]
    private GameObject wizardGameObject;
    [SerializeField] 
    private int laserEmitCount = 2;
    [SerializeField]
    private float laserEmitStartAngleDeg;
    [SerializeField]
    private float laserEmitHeight = 0.5f;
    [SerializeField]
    private float laserEmitDistanceFromCenter = 0.5f;
    [SerializeField]
    private float laserPower = 1;
    [SerializeField]
    private FlexibleColor laserColor = FlexibleColor.ABC;
    [SerializeField]
    private bool debugContinuousLaserUpdate;
    [SerializeField]
    private int startHealth;
    [SerializeField]
    private HealthOrb healthOrbPrefab;
    [SerializeField]
    private Transform healthOrbContainer;
    [SerializeField]
    private float healthOrbDistance;
    [SerializeField]
    private float healthOrbRotationSpeed;
    [SerializeField]
    private float healthOrbFloatDistance;
    [SerializeField]
    private float healthOrbFloatSpeed;
    [SerializeField]
    private float healthOrbFloatAngleMultiplier;
    [SerializeField]
    private float fadingOutTimeOnDeath = 2.0f;

    private LaserEmitter laserEmitter;
    private List<HealthOrb> healthOrbs;
    /// <summary>
    /// Copy of the wizard material's color taken in Awake; Update changes only its alpha and writes
    /// it back during the fade.
    /// </summary>
    private Color wizardColor;
    private bool fadingOut;
    /// <summary>
    /// Seconds left in the death fade, counted down by Update from fadingOutTimeOnDeath.
    /// </summary>
    private float fadeOutCountdown;
    /// <summary>
    /// Index into healthOrbs of the orb RemoveHealthOrb tries first; it wraps around the list.
    /// </summary>
    private int nextDyingOrb;
	
	public float HealthOrbDistance
	{
		get {
			return healthOrbDistance;
		}
	}
	
	public float HealthOrbRotationSpeed
	{
		get {
			return healthOrbRotationSpeed;
		}
	}
	
	public float HealthOrbFloatDistance
	{
		get {
			return healthOrbFloatDistance;
		}
	}
	
	public float HealthOrbFloatSpeed
	{
		get {
			return healthOrbFloatSpeed;
		}
	}
	
	public float HealthOrbFloatAngleMultiplier
	{
		get {
			return healthOrbFloatAngleMultiplier;
		}
	}
	
    public int StartHealth
    {
        get { return startHealth; }
    }

    public int Health
    {
        get; private set;
    }
    
    void Awake()
    {
        // The LaserEmitter must sit on the same GameObject, since Start and LaserPower use it
        // without a null check.
        laserEmitter = GetComponent<LaserEmitter>();

        Health = startHealth;
        wizardColor = wizardGameObject.renderer.material.color;
        // One orb per health point, so the orb count equals startHealth and RemoveHealthOrb
        // indexes within it.
        CreateHealthOrbs(startHealth);
        
        if (!Debug.isDebugBuild)
        {
            // Outside debug builds the per-frame laser rebuild is always switched off, whatever
            // the inspector says.
            debugContinuousLaserUpdate = false;
        }
    }

    private void CreateHealthOrbs(int count)
    {
        nextDyingOrb = 0;
        healthOrbs = new List<HealthOrb>(count);
        
        // Spreads the orbs evenly around a circle; with 4 orbs they start at 0, 90, 180 and 270
        // degrees.
        float angleIncrementRad = 2.0f * Mathf.PI / count;

        for (int i = 0; i < count; i++)
        {
            GameObject go = (GameObject)Instantiate(healthOrbPrefab.gameObject);
            // Parenting to the container makes the orb's localPosition, set by UpdatePosition,
            // relative to that container.
            go.transform.parent = healthOrbContainer;
            
            HealthOrb healthOrb = go.GetComponent<HealthOrb>();
            healthOrb.BaseEntity = this;
            healthOrb.BaseAngle = angleIncrementRad * i;
            // Placed at once so the orb is not shown at the prefab's position until its first
            // Update.
            healthOrb.UpdatePosition();
            healthOrbs.Add(healthOrb);
        }
    }
    
    void Start()
    {
        UpdateLaserData();
    }

    /// <summary>
    /// Rebuilds the emitter's laser list from the serialized settings, replacing whatever it held.
    /// </summary>
    private void UpdateLaserData()
    {
        laserEmitter.LaserDataList.Clear();

        // An empty ring leaves the list empty and avoids dividing by zero below.
        if (laserEmitCount == 0)
        {
            return;
        }

        float angleRad = laserEmitStartAngleDeg * Mathf.Deg2Rad;
        float angleIncrementRad = 2 * Mathf.PI / laserEmitCount;
        
        for (int i = 0; i < laserEmitCount; ++i)
        {
            float cos = Mathf.Cos(angleRad);
            float sin = Mathf.Sin(angleRad);
            
            LaserEmitter.LaserData data = new LaserEmitter.LaserData();
            // With 2 lasers, a start angle of 0 and distance and height of 0.5, the rays start
            // near (0.5, 0.5, 0) pointing along +x and near (-0.5, 0.5, 0) pointing along -x.
            data.LocalPosition = new Vector3(cos * laserEmitDistanceFromCenter, laserEmitHeight, sin * laserEmitDistanceFromCenter);
            data.LocalDirection = new Vector3(cos, 0, sin);
            data.Power = laserPower;
            data.Color = laserColor;
            laserEmitter.LaserDataList.Add(data);
            
            angleRad += angleIncrementRad;
        }
    }

    void Update()
    {
        if (debugContinuousLaserUpdate)
        {
            // Rebuilding every frame lets inspector edits to the laser settings show while
            // playing.
            UpdateLaserData();
        }
        
        if (fadingOut)
        {
            fadeOutCountdown -= Time.deltaTime;
            // With fadingOutTimeOnDeath 2, one second after Die the countdown is 1 and alpha is
            // 0.5; Clamp01 keeps it at 0 once the countdown goes negative.
            float alpha = Mathf.Clamp01(fadeOutCountdown / fadingOutTimeOnDeath);
            wizardColor.a = alpha;
            wizardGameObject.renderer.material.color = wizardColor;
            if (alpha == 0)
            {
               // Stops the fade once fully transparent so the material is no longer rewritten each
               // frame.
               fadingOut = false; 
            }
        }
    }
    
    public override bool LaserHit(LaserThread laserThread, RaycastHit hit)
    {
        // Returning false lets rays continue through this entity unaffected.
        return false;
    }

    public void HitByEnemy(EnemyEntity enemyEntity)
    {
        // Hits after death are ignored, so Health never goes below zero and GameOver is called
        // once.
        if (Health <= 0)
        {
            return;
        }
        
        // Runs before the decrement, so RemoveHealthOrb sees the health value from before this
        // hit.
        RemoveHealthOrb();
        Health--;
        
        SoundManager.Instance.PlayMonsterEatsWizard();
        
        if (Health == 0)
        {
            GameManager.FindInstance().PlayField.GameOver();
        }
    }
    
    private void RemoveHealthOrb()
    {
        if (Health <= 0)
        {
            return;
        }

        // Skips orbs that are already dead, wrapping past the end of the list.
        while (healthOrbs[nextDyingOrb].IsDead)
        {
            nextDyingOrb = (nextDyingOrb + 1) % healthOrbs.Count;
        }

        healthOrbs[nextDyingOrb].Die();
        // Jumps ahead by a third of the health before this hit, at least 1; with 9 orbs, orb 0
        // dies and the next try is orb 3, then with Health 8 orb 3 dies and the next try is 5.
        nextDyingOrb = (nextDyingOrb + Math.Max(Health / 3, 1)) % healthOrbs.Count;
    }
    
    public float LaserPower {
        set {
            // The laser list is rebuilt only when the power actually changes.
            if (laserPower == value)
            {
                return;
            }
            laserPower = value;
            UpdateLaserData();
        }
        
        get {
            return laserPower;
        }
    }
    
    public void Die()
    {
        // Stops the lasers, then swaps in a copy of the wizard material with the
        // Transparent/Diffuse shader so the alpha set in Update is drawn as transparency.
        laserEmitter.Clear();
        Material material = new Material(wizardGameObject.renderer.material);
        material.shader = Shader.Find("Transparent/Diffuse");
        wizardGameObject.renderer.material = material;
        
        fadingOut = true;
        fadeOutCountdown = fadingOutTimeOnDeath;
    }
}
