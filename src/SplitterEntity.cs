/*
 * Beam splitter that ends an incoming ray at the hit point and sends out two rays, one straight on
 * and one mirrored off the surface normal.
 */
using UnityEngine;

public class SplitterEntity : LaserReceiverMonoBehaviour
{
    public override bool LaserHit(LaserThread laserThread, RaycastHit hit)
    {
        Entity entity = GetComponent<Entity>();
        Vector3 incomingDirection = laserThread.CurrentDirection;
        Vector3 normal = hit.normal;
        laserThread.AddPosition(hit.point, Vector3.zero);
        // Each branch gets half the power, so a ray of power 1 becomes two rays of 0.5.
        laserThread.AddThread(hit.point, incomingDirection, laserThread.Power / 2, laserThread.Color, entity);
        laserThread.AddThread(hit.point, Vector3.Reflect(incomingDirection, normal), laserThread.Power / 2, laserThread.Color, entity);
        return true;
    }
}
