/*
 * Turns the turret object toward Target when one is set, and otherwise spins it continuously.
 */
using UnityEngine;

public class Turret : MonoBehaviour
{
    public GameObject turret;
    public float turretRotationSpeed = 25f;
    private Vector3? target;

    public Vector3? Target { get => target; set => target = value; }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Target.HasValue)
        {
            Vector3 dir = Target.Value - turret.transform.position;
            // Flattening the direction keeps the rotation to yaw only.
            dir.y = 0;
            Quaternion target_r = Quaternion.LookRotation(dir);
            // The blend factor depends on the frame: at 60 fps and speed 25 it is about 0.42, so
            // that share of the remaining angle is covered each frame.
            turret.transform.rotation = Quaternion.Slerp(turret.transform.rotation, target_r, Time.deltaTime * turretRotationSpeed);
        }
        else
        {
            turret.transform.Rotate(new Vector3(0, 1, 0), turretRotationSpeed * Time.deltaTime);
        }
        
    }
}
