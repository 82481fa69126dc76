/*
 * Steers a rigidbody boat with forces toward a random point near movingTarget and drops off its
 * listed enemies once that point is close. CS picks the point every 10 seconds, starting 10
 * seconds after Awake. FixedUpdate turns with torque and pushes forward only when roughly facing
 * the point, and each tick it also eases the rotation back toward upright. Disembark unparents the
 * passengers, enables their NavMeshAgents and turns on the navmesh link group.
 */
using System;
using UnityEngine.AI;
using UnityEngine;
using System.Collections.Generic;

public partial class EnemyBoat : MonoBehaviour
{
    private Transform myTransform;
    private Rigidbody rigid;

    public Transform movingTarget;
    public Transform landingTarget;
    public Transform engineForward;
    public GameObject navmeshLinkGroup;

    private float angle;
    private Vector3 destination;
    public float turningAngelThreshold = 40;
    public float enginePower = 1000;
    public float steeringForce = 500;
    public List<Transform> enemiesOnBoat;

    // Use this for initialization
    void Awake()
    {
        if (myTransform == null)
        {
            myTransform = GetComponent<Transform>();
        }
        if (rigid == null)
        {
            rigid = GetComponent<Rigidbody>();
        }

        InvokeRepeating("CS", 10, 10);
    }

    private void Start()
    {
        if (navmeshLinkGroup)
            navmeshLinkGroup.SetActive(false);
    }

    void CS()
    {
        if (movingTarget)
        {
            // The integer Random.Range excludes its top, so the x and z offsets run from -40 to
            // 39.
            destination = movingTarget.position + new Vector3(UnityEngine.Random.Range(-40, 40), 0, UnityEngine.Random.Range(-40, 40));

            // The distance is measured to the newly jittered point, not to movingTarget itself.
            if (Vector3.Distance(transform.position, destination) < 40)
            {
                Disembark();
            }
        }
    }

    void Disembark()
    {
        // With a link group this runs only while the group is inactive, so only once. Without one
        // it runs every call, but the list is already empty by then.
        if (!navmeshLinkGroup || !navmeshLinkGroup.activeSelf)
        {
            foreach (var item in enemiesOnBoat)
            {
                if (item)
                {
                    item.SetParent(null);
                    // Re-enabling the agent lets each enemy path on its own once it is detached
                    // from the boat.
                    item.GetComponent<NavMeshAgent>().enabled = true;
                }
            }

            if (navmeshLinkGroup)
                navmeshLinkGroup.SetActive(true);
            enemiesOnBoat.Clear();
        }
    }

    void Tactics()
    {
        if (transform.parent)
        {
            if (transform.parent.gameObject.activeSelf) { }
        }
    }

    public void FixedUpdate()
    {
        // destination stays Vector3.zero until the first CS with a movingTarget, so no steering or
        // thrust is applied before then.
        if (destination != Vector3.zero)
        {
            float disToDestination = Vector3.Distance(transform.position, destination);

            //转弯处理
            angle = Utility.ContAngle(engineForward.transform.forward, (destination - transform.position), Vector3.up);
            // Torque follows the sign of ContAngle's result; an angle of exactly 0 adds none.
            if (angle > 0)
            {
                rigid.AddTorque(steeringForce * engineForward.transform.up);
            }
            else if (angle < 0)
            {
                rigid.AddTorque(-steeringForce * engineForward.transform.up);
            }

            //推进处理
            if (disToDestination > 10 && Math.Abs(angle) < turningAngelThreshold)
            {
                rigid.AddForce(enginePower * engineForward.transform.forward);
            }
        }

        //校正手段，依靠重力调直
        myTransform.rotation = Quaternion.Lerp(myTransform.rotation, new Quaternion(0, myTransform.rotation.y, 0, myTransform.rotation.w), Time.deltaTime);
    }
}
