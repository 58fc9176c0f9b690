/*
 * Adds a single laser to the LaserEmitter on the same GameObject, starting at a chosen child
 * transform and pointing along its forward axis, with a set color and power.
 */
using UnityEngine;

[RequireComponent(typeof(LaserEmitter))]
public class SingleLaserEmitterEntity : MonoBehaviour
{
    [SerializeField]
    private Transform laserStartPoint;
    [SerializeField]
    private FlexibleColor laserColor = FlexibleColor.ABC;
    [SerializeField]
    private float laserPower = 1;

    
    private LaserEmitter laserEmitter;

    
    void Awake()
    {
        laserEmitter = GetComponent<LaserEmitter>();
    }
    
	void Start ()
    {
        LaserEmitter.LaserData data = new LaserEmitter.LaserData();
        
        // Converts the start point's world position and forward direction into this object's local
        // space, where LaserData is expressed.
        data.LocalPosition = transform.InverseTransformPoint(laserStartPoint.position);
        data.LocalDirection = transform.InverseTransformDirection(laserStartPoint.TransformDirection(Vector3.forward));
        data.Power = laserPower;
        data.Color = laserColor;

        laserEmitter.LaserDataList.Add(data);
	}

}
