/*
 * Prism that splits a mixed-color laser ray into separate primary-color rays fanned out from its
 * center axis. Rays with at most one primary color pass through unchanged when
 * ignorePrimaryColorRays is set. The fan is aimed by the ray's direction from the hit point toward
 * the center, and the mesh shows the used material until OnMessageBeforeEmitting restores the
 * unused one before the next emission.
 */
using UnityEngine;

class PrismEntity : LaserReceiverMonoBehaviour
{
    [SerializeField]
    private MeshRenderer meshRenderer;
    [SerializeField]
    private Material unusedMaterial;
    [SerializeField]
    private Material usedMaterial;
    [SerializeField]
    private Transform center;
    [SerializeField]
    private bool alwaysUseSameAngles = true;
    [SerializeField]
    private bool ignorePrimaryColorRays = true;
    
    public void OnMessageBeforeEmitting()
    {
        if (unusedMaterial != null)
        {
            meshRenderer.material = unusedMaterial;
        }
    }
    
    public override bool LaserHit(LaserThread laserThread, RaycastHit hit)
    {
        Entity entity = GetComponent<Entity>();

        // check if color is different from the three primaries
        FlexibleColor color = laserThread.Color;
        bool hasA = color.ContainsColor(FlexibleColor.A);
        bool hasB = color.ContainsColor(FlexibleColor.B);
        bool hasC = color.ContainsColor(FlexibleColor.C);
        
        // Counts which of the three primary colors the ray carries, from 0 to 3.
        int amountOfColors = (hasA?1:0) + (hasB?1:0) + (hasC?1:0);
        if (amountOfColors <= 1 && ignorePrimaryColorRays)
        {
            // if laser is same color or primary color, continue without modification
            return false;
        }
        
        
        laserThread.AddPosition(hit.point, Vector3.zero);
        
        // Point on the center transform's local y axis at the height of the hit, where the ray is
        // redirected and the new rays start.
        Vector3 centerPosition = center.TransformPoint(0, center.InverseTransformPoint(hit.point).y, 0);
        laserThread.AddPosition(centerPosition, Vector3.zero);
        Vector3 directionFromCenter = centerPosition - hit.point;
        Vector3 relativeDirectionFromCenter = transform.InverseTransformDirection(directionFromCenter);

        
        // Yaw of the direction toward the center, in the prism's own space, which points the
        // middle of the fan.
        float normalizedYawRad = Mathf.Atan2(relativeDirectionFromCenter.z, relativeDirectionFromCenter.x);
        
        int count = alwaysUseSameAngles ? 3 : amountOfColors;

        float separationYawRad = 45 * Mathf.Deg2Rad;
        // Moves the start back so the fan is centered: 3 rays go out at -45, 0 and +45 degrees, 2
        // rays at -22.5 and +22.5.
        switch(count)
        {
            case 3:
                normalizedYawRad -= separationYawRad;
                break;
            case 2:
                normalizedYawRad -= separationYawRad / 2;
                break;
            default:
                break;
        }
        
        if (hasA)
        {
            Vector3 direction = transform.TransformDirection(Mathf.Cos(normalizedYawRad), 0, Mathf.Sin(normalizedYawRad));
            laserThread.AddThread(centerPosition, direction, laserThread.Power, FlexibleColor.A, entity);
        }
        
        // With fixed angles every color keeps its slot; otherwise the angle moves on only after a
        // present color. Example: an AC ray without fixed angles sends A at -22.5 and C at +22.5
        // degrees.
        if (alwaysUseSameAngles || hasA)
        {
            normalizedYawRad += separationYawRad;
        }
        
        if (hasB)
        {
            Vector3 direction = transform.TransformDirection(Mathf.Cos(normalizedYawRad), 0, Mathf.Sin(normalizedYawRad));
            laserThread.AddThread(centerPosition, direction, laserThread.Power, FlexibleColor.B, entity);
        }

        if (alwaysUseSameAngles || hasB)
        {
            normalizedYawRad += separationYawRad;
        }
            
        if (hasC)
        {
            Vector3 direction = transform.TransformDirection(Mathf.Cos(normalizedYawRad), 0, Mathf.Sin(normalizedYawRad));
            laserThread.AddThread(centerPosition, direction, laserThread.Power, FlexibleColor.C, entity);
        }
        
        // Marks the prism as used until OnMessageBeforeEmitting swaps the unused material back.
        if (usedMaterial != null)
        {
            meshRenderer.material = usedMaterial;
        }
        

        
        return true;
    }
}
