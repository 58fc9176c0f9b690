/*
 * Places one health orb on a circle around the BaseEntity's orb container each frame, rotating
 * over time and bobbing up and down, and hides it when Die is called.
 */
using UnityEngine;

public class HealthOrb : MonoBehaviour
{
    public BaseEntity BaseEntity { get; set; }
    public float BaseAngle { get; set; }
    public bool IsDead { get; private set; }
    
	void Awake ()
    {
        IsDead = false;
    }

	void Update ()
    {
        UpdatePosition();
    }

    public void UpdatePosition()
    {
        Vector3 position = new Vector3();
        // The angle grows with Time.time, so all orbs turn together and keep the spacing set by
        // their BaseAngle.
        float angle = BaseAngle + Time.time * BaseEntity.HealthOrbRotationSpeed;
        position.x = Mathf.Cos(angle) * BaseEntity.HealthOrbDistance;
        position.z = Mathf.Sin(angle) * BaseEntity.HealthOrbDistance;
        // Height follows the same angle scaled by the float multiplier, so the bob can run faster
        // or slower than the orbit.
        position.y = Mathf.Cos(angle * BaseEntity.HealthOrbFloatAngleMultiplier) * BaseEntity.HealthOrbFloatDistance;
        transform.localPosition = position;
    }

    public void Die()
    {
        IsDead = true;
        // Dying hides the mesh and stops the particle system from looping; the object itself stays
        // in place.
        GetComponent<MeshRenderer>().enabled = false;
        if (particleSystem != null)
        {
            particleSystem.loop = false;
        }
    }
}
