/*
 * Colored lens that filters laser rays: any primary color of the ray not in the lens's target
 * color is removed and each removal raises the ray's power. The ray ends at the lens and, if any
 * color is left, a new ray continues in the same direction. Lens and frame get their own tinted
 * material copies, and the frame spins faster or slower depending on whether a laser hit it since
 * the last emission.
 */
using UnityEngine;

class LensEntity : LaserReceiverMonoBehaviour
{
    [SerializeField]
    private GameObject lensMesh;
    [SerializeField]
    private GameObject frameMesh;
    [SerializeField]
    private FlexibleColor targetColor;
    [SerializeField]
    private float rotationSpeedWhenNotActivated;
    [SerializeField]
    private float rotationSpeedWhenActivated;
    [SerializeField]
    private float addPowerPerFilteredColor = 0.25f;
    private bool usedByLaser;

	void Start()
    {
        Color color = GameManager.FindInstance().GetColor(targetColor);
        // Alpha 0.7 makes both meshes translucent in the target color.
        color.a = 0.7f;
        // New material copies keep the tint on this lens only.
        Material material = new Material(lensMesh.renderer.material);
        material.color = color;
        lensMesh.renderer.material = material;
        
        material = new Material(frameMesh.renderer.material);
        material.color = color;
        frameMesh.renderer.material = material;

        usedByLaser = false;
	}
	
	void Update()
    {
        float rotationSpeed = usedByLaser ? rotationSpeedWhenActivated : rotationSpeedWhenNotActivated;
        if (rotationSpeed > 0)
        {
            frameMesh.transform.RotateAround(frameMesh.transform.position, frameMesh.transform.right, rotationSpeed * Time.deltaTime);
        }
	}
	
	void OnMessageBeforeEmitting()
	{
	    // Cleared before each emission so only hits from the following emission mark the lens as
	    // used.
	    usedByLaser = false;
	}
	
	public override bool LaserHit(LaserThread laserThread, RaycastHit hit)
	{
	    usedByLaser = true;
	    Entity entity = GetComponent<Entity>();
	    
	    Vector3 direction = laserThread.CurrentDirection;
	    FlexibleColor color = laserThread.Color;
	    float power = laserThread.Power;
	    
	    // loop through all primary colors and check if present in targetColor
        // if not, boost power and remove color
	    AddPowerAndRemoveTestColorIfTestColorPresent(ref color, ref power, FlexibleColor.A);
        AddPowerAndRemoveTestColorIfTestColorPresent(ref color, ref power, FlexibleColor.B);
        AddPowerAndRemoveTestColorIfTestColorPresent(ref color, ref power, FlexibleColor.C);
	    
	    // The current ray always ends at the hit point, and true reports the hit as handled.
	    laserThread.AddPosition(hit.point, Vector3.zero);
        // If every color was filtered out, no ray continues past the lens.
        if (color != FlexibleColor.None)
        {
            laserThread.AddThread(hit.point, direction, power, color, entity);
        }
        
        return true;
	}
	
	private void AddPowerAndRemoveTestColorIfTestColorPresent(
            ref FlexibleColor color,  ref float power, FlexibleColor testColor)
    {
        // Example: target A, incoming ABC with power 1 and a bonus of 0.25 removes B and C, so an
        // A ray leaves with power 1.5; an incoming B ray on that lens becomes None and stops here.
        if (!targetColor.ContainsColor(testColor) && color.ContainsColor(testColor))
        {
            power += addPowerPerFilteredColor;
            color &= ~testColor;
        }
    }
}
