using UnityEngine;

/// <summary>
/// Root of the play field: holds the base and the entities in play, emits the lasers each game
/// update, hands out control-marker slots and counts the enemies.
/// </summary>
public class PlayField : MonoBehaviour
{
    [SerializeField]
    private BaseEntity baseEntity;
    /// <summary>
    /// Half extents (x, z) around the field's origin, in its own units.
    /// </summary>
    [SerializeField]
    private Vector2 size;
    [SerializeField]
    private int allowedControlMarkers;
    [SerializeField]
    private GameObject gameStartsText;
    [SerializeField]
    private GameObject howToStartText;

    private GameManager gameManager;
    private float damageDealt;
    private int killedEnemies;
    private int diedEnemies;

    public BaseEntity BaseEntity
    {
        get { return baseEntity; }
    }

    public Vector2 Size
    {
        get { return size; }
    }

    public float Scale
    {
        get { return transform.localScale.x; }
        set { transform.localScale = new Vector3(value, value, value); }
    }

    public int AllowedControlMarkers
    {
        get { return allowedControlMarkers; }
    }

    public int UsedControlMarkers
    {
        get; private set;
    }

    public int TotalEnemyCount
    {
        get; set;
    }

    public GameObject GameStartsText
    {
        get { return gameStartsText; }
    }

    public GameObject HowToStartText
    {
        get { return howToStartText; }
    }

    void Awake()
    {
        gameManager = GameManager.FindInstance();
    }

    /// <summary>
    /// The entity becomes a child of the field, so it moves and scales with it.
    /// </summary>
    public void AddEntity(Entity entity)
    {
        entity.transform.parent = transform;
    }

    /// <summary>
    /// Takes the entity off the field, so it is not destroyed with it.
    /// </summary>
    public void RemoveEntity(Entity entity)
    {
        entity.transform.parent = null;
    }

    public bool IsOnPlayField(Vector3 position)
    {
        Vector3 localPosition = transform.InverseTransformPoint(position);
        return Mathf.Abs(localPosition.x) <= size.x && Mathf.Abs(localPosition.z) <= size.y;
    }

    public Vector3 RestrictToPlayField(Vector3 position)
    {
        Vector3 localPosition = transform.InverseTransformPoint(position);
        localPosition.x = Mathf.Clamp(localPosition.x, -size.x, size.x);
        localPosition.z = Mathf.Clamp(localPosition.z, -size.y, size.y);
        return transform.TransformPoint(localPosition);
    }

    /// <summary>
    /// Grants a control-marker slot while fewer than AllowedControlMarkers are held.
    /// </summary>
    public bool RequestAcknowledgement()
    {
        if (UsedControlMarkers >= allowedControlMarkers)
        {
            return false;
        }
        UsedControlMarkers++;
        return true;
    }

    public void FreeAcknowledgement()
    {
        UsedControlMarkers--;
    }

    /// <summary>
    /// Resets the receivers on the field, then lets every emitter on it send its lasers.
    /// </summary>
    public void GameUpdate(float elapsedGameTime)
    {
        BroadcastMessage("OnMessageBeforeEmitting", SendMessageOptions.DontRequireReceiver);

        foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
        {
            ILaserEmitter laserEmitter = behaviour as ILaserEmitter;
            if (laserEmitter != null)
            {
                laserEmitter.EmitLaser();
            }
        }
    }

    /// <summary>
    /// Takes the beam's damage per second, scaled by the frame's time as the enemy scales it.
    /// </summary>
    public void EnemyHitByLaser(float damage)
    {
        damageDealt += damage * Time.deltaTime;
    }

    /// <summary>
    /// The game is won once every expected enemy has died, unless the base died before.
    /// </summary>
    public void EnemyDied(EnemyEntity enemy, bool wasKilled)
    {
        diedEnemies++;
        if (wasKilled)
        {
            killedEnemies++;
        }

        if (diedEnemies >= TotalEnemyCount && baseEntity.Health > 0)
        {
            gameManager.GameOver = true;
            Debug.Log("Game won!");
        }
    }

    /// <summary>
    /// The base lost its last hit point.
    /// </summary>
    public void GameOver()
    {
        if (!gameManager.DebugGameOverDeactivated)
        {
            gameManager.GameOver = true;
        }
        baseEntity.Die();
        Debug.Log("Game lost!");
    }

    public void FlipTextsX()
    {
        FlipTexts(-1, 1);
    }

    public void FlipTextsY()
    {
        FlipTexts(1, -1);
    }

    private void FlipTexts(float x, float y)
    {
        foreach (GameObject text in new GameObject[] { gameStartsText, howToStartText })
        {
            Vector3 scale = text.transform.localScale;
            text.transform.localScale = new Vector3(scale.x * x, scale.y * y, scale.z);
        }
    }

    public string GetDebugString()
    {
        return "Enemies killed/died/expected: " + killedEnemies + "/" + diedEnemies + "/" + TotalEnemyCount
                + "\nDamage dealt: " + damageDealt;
    }
}
