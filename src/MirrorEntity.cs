using UnityEngine;
using System.Collections.Generic;

class MirrorEntity : LaserReceiverMonoBehaviour
{
    /// A laser ray might hit twice the same mirror, maybe by its mirror or frame.
    /// If it hits the mirror, and the mirror is already used, the following happens,
    /// depending on the setting.
    private enum SecondTimeLaserHitsBehaviour
    {
        /// The laser is reflected again.
        ReflectLaser,
        /// The ray continues unaffected, i.e. is not reflected a second time.
        IgnoreLaser,
        /// The laser ray stops at the mirror. Once you hit it, you cannot see behind.
        BlockLaser
    }
    
    [SerializeField]
    private SecondTimeLaserHitsBehaviour secondTimeLaserHitsBehaviour;
    
    public override bool LaserHit(LaserThread laserThread, RaycastHit hit)
    {
        // The frame is told apart from the glass only by the collider's object name.
        if (hit.collider.name == "ColliderFrame")
        {
            return LaserHitFrame(laserThread, hit);
        }
        else
        {
            return LaserHitMirror(laserThread, hit);
        }
    }
    
    private bool LaserHitMirror(LaserThread laserThread, RaycastHit hit)
    {
        // Checked before AddPosition so an ignored hit adds no point to the ray.
        if (secondTimeLaserHitsBehaviour == SecondTimeLaserHitsBehaviour.IgnoreLaser
                && laserThread.IsEntityAlreadyUsed(this))
        {
            // if already used, ignore laser and continue laser ray
            return false;
        }
        
        Vector3 incomingDirection = laserThread.CurrentDirection;
        Vector3 normal = hit.normal;
        laserThread.AddPosition(hit.point, Vector3.zero);

        // strong second time behaviour
        if (secondTimeLaserHitsBehaviour == SecondTimeLaserHitsBehaviour.BlockLaser
                && laserThread.IsEntityAlreadyUsed(this))
        {
            // stop laser ray and do not create a new thread
            return true;
        }
        
        // A copy of the used list, so this branch's record of the mirror does not alter the parent
        // thread's list.
        List<LaserReceiverMonoBehaviour> usedEntities = new List<LaserReceiverMonoBehaviour>(laserThread.UsedEntities);
        usedEntities.Add(this);
        laserThread.AddThread(new LaserThread(
                hit.point, 
                Vector3.Reflect(incomingDirection, normal), 
                laserThread.Power,
                laserThread.Color,
                usedEntities));
        return true;
    }
    
    private bool LaserHitFrame(LaserThread laserThread, RaycastHit hit)
    {
        // The frame absorbs the beam: the ray ends at the hit point and no new thread is created.
        laserThread.AddPosition(hit.point, Vector3.zero);
        return true;
    }
}
