/*
 * Stateless gameplay helpers: a spotting check that combines distance, view angle and line of
 * sight; signed angles and rounded direction vectors; in-place bubble sorts of transforms;
 * instantiation that keeps the source name; nearest and farthest lookups; and an awaitable request
 * for Fusion state authority. Within this class, the only call between methods is ContAngle taking
 * its sign from AngleDir. IsVisible reads WorldScene.code.darknessMultipier, so that object must
 * exist when it is called.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Fusion;
using System;


public static class Utility
{
    // Use this for checking if an enemy or the player is visible
    public static bool IsVisible(Transform target, Transform origin, float sightBonus, float targetCamouflage)
    {
        // Raycasting Layers that will be ignored when we check visibility
        int trackigLayers = 1 << LayerMask.NameToLayer("Weapon");
        int incubationLayer = 1 << LayerMask.NameToLayer("Incubation");
        int claymoreLayer = 1 << LayerMask.NameToLayer("Claymore");
        int zombieDetectSphereLayer = 1 << LayerMask.NameToLayer("ZombieDetectSphere");
        int VegetationLayer = 1 << LayerMask.NameToLayer("S_Vegetation");
        int VegetationLayer2 = 1 << LayerMask.NameToLayer("S_Vegetation_Big");
        int ItemLayer = 1 << LayerMask.NameToLayer("Item");
        int TransparentFX = 1 << LayerMask.NameToLayer("TransparentFX");
        // Inverting the combined mask makes the linecast hit every layer except these, so weapons,
        // vegetation, items and similar colliders never block sight.
        trackigLayers = ~(trackigLayers | incubationLayer | claymoreLayer | zombieDetectSphereLayer | VegetationLayer | VegetationLayer2 | TransparentFX | ItemLayer | TransparentFX);
        if (!origin)
        {
            return false;
        }
        if (!target)
        {
            return false;
        }
        RaycastHit hit;
        float distance = Vector3.Distance(target.transform.position, origin.transform.position);
        if (distance < 500)
        {
            // A hit means a collider on a tracked layer lies between the two positions; that draws
            // a red line to the hit point and returns false.
            if (!Physics.Linecast(origin.position, target.position, out hit, trackigLayers))
            {
                float sumOfMiddleAngle;
                float angleBetweenFwdAndTarget = Vector3.Angle(origin.transform.forward, target.transform.position - origin.transform.position);
                // The angle off the origin's forward axis adds a penalty: 0 under 30 degrees, then
                // 10, 15, and 25 from 90 degrees on.
                if (angleBetweenFwdAndTarget < 30)
                {
                    sumOfMiddleAngle = 0;
                }
                else if (angleBetweenFwdAndTarget < 60)
                {
                    sumOfMiddleAngle = 10;
                }
                else if (angleBetweenFwdAndTarget < 90)
                {
                    sumOfMiddleAngle = 15;
                }
                else
                {
                    sumOfMiddleAngle = 25;
                }

                // Example: distance 20 at 45 degrees scores 30; with sightBonus 10 and a darkness
                // multiplier of 1 the limit is 40, so the target is seen. Within 3 units the score
                // is halved, and at 500 or more the target is never seen.
                float spottingChance = distance + sumOfMiddleAngle;
                if (distance < 3)
                {
                    spottingChance *= 0.5f;
                }

                if (spottingChance < (30 + sightBonus) * WorldScene.code.darknessMultipier)
                {
                    Debug.DrawLine(origin.position, target.position, Color.blue, 1);
                    return true;
                }
                else
                {
                    Debug.DrawLine(origin.position, target.position, Color.yellow, 1);
                    return false;
                }
            }
            else
            {
                Debug.DrawLine(origin.position, hit.point, Color.red, 1);
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns sin and cos of the angle from _forward to _dir, signed by the dot of _forward with
    /// the cross of _dir and world up; identical vectors give (0, 1).
    /// </summary>
    public static Vector2 GetDirection(Vector3 _forward, Vector3 _dir)
    {
        //get angle between to objects
        float f_Angle = Vector3.Angle(_dir, _forward);
        if (Vector3.Dot(_forward, Vector3.Cross(_dir, Vector3.up)) < 0) { f_Angle = -1 * f_Angle; }
        else { f_Angle = 1 * f_Angle; }
        f_Angle = f_Angle * Mathf.Deg2Rad;

        float sin = Mathf.Sin(f_Angle);
        float cos = Mathf.Cos(f_Angle);

        // Rounding goes through a two-decimal string and back, so results step in 0.01 increments.
        sin = float.Parse(sin.ToString("f2"));
        cos = float.Parse(cos.ToString("f2"));

        return new Vector2(sin, cos);
    }

    /// <summary>
    /// The unsigned 0..180 angle is negated only when AngleDir reports -1; collinear vectors keep
    /// the positive angle.
    /// </summary>
    public static float ContAngle(Vector3 fwd, Vector3 targetDir, Vector3 upDir)
    {
        float angle = Vector3.Angle(fwd, targetDir);
        if (AngleDir(fwd, targetDir, upDir) == -1) { return -angle; }
        return angle;
    }

    /// <summary>
    /// The cross product of fwd and targetDir, projected on up, maps to 1, -1 or 0 by its sign.
    /// </summary>
    public static float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        float dir = Vector3.Dot(Vector3.Cross(fwd, targetDir), up);
        if (dir > 0f)
        {
            return 1;
        }
        else if (dir < 0f)
        {
            return -1;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// Sorts in place by ascending angle between each element's offset from origin and vector; only
    /// strictly greater pairs swap, so equal angles keep their order.
    /// </summary>
    public static void BubbleSortSmallestAngle(List<Transform> arr, Vector3 vector, Vector3 origin)
    {
        for (int i = arr.Count; i > 0; --i)
        {
            Transform tmp;
            for (int j = 0; j < i - 1; ++j)
            {
                if (Vector3.Angle(arr[j].position - origin, vector) > Vector3.Angle(arr[j + 1].position - origin, vector))
                {
                    tmp = arr[j];
                    arr[j] = arr[j + 1];
                    arr[j + 1] = tmp;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern, ordered by ascending distance to origin.
    /// </summary>
    public static void BubbleSortClosestDist(Transform[] arr, Transform origin)
    {
        for (int i = arr.Length; i > 0; --i)
        {
            Transform tmp;
            for (int j = 0; j < i - 1; ++j)
            {
                if (Vector3.Distance(arr[j].position, origin.position) > Vector3.Distance(arr[j + 1].position, origin.position))
                {
                    tmp = arr[j];
                    arr[j] = arr[j + 1];
                    arr[j + 1] = tmp;
                }
            }
        }
    }

    /// <summary>
    /// Descending by Item.GetPrice; every element is expected to carry an Item component.
    /// </summary>
    public static void BubbleSortHighestPrice(Transform[] arr)
    {
        for (int i = arr.Length; i > 0; --i)
        {
            Transform tmp;
            for (int j = 0; j < i - 1; ++j)
            {
                if (arr[j].GetComponent<Item>().GetPrice() < arr[j + 1].GetComponent<Item>().GetPrice())
                {
                    tmp = arr[j];
                    arr[j] = arr[j + 1];
                    arr[j + 1] = tmp;
                }
            }
        }
    }
    /// <summary>
    /// Swaps when the left price is greater, giving ascending price.
    /// </summary>
    public static void BubbleSortLowestPrice(Transform[] arr)
    {
        for (int i = arr.Length; i > 0; --i)
        {
            Transform tmp;
            for (int j = 0; j < i - 1; ++j)
            {
                if (arr[j].GetComponent<Item>().GetPrice() > arr[j + 1].GetComponent<Item>().GetPrice())
                {
                    tmp = arr[j];
                    arr[j] = arr[j + 1];
                    arr[j + 1] = tmp;
                }
            }
        }
    }

    /// <summary>
    /// Each slot is compared with every later slot and swapped whenever string.Compare ranks the
    /// later name first, leaving names in ascending culture-sensitive order.
    /// </summary>
    public static void SortArray(Transform[] goArray)
    {
        Transform gameObject;
        for (int i = 0; i < goArray.Length; i++)
        {
            for (int j = i + 1; j < goArray.Length; j++)
            {
                if (string.Compare(goArray[i].name, goArray[j].name) > 0)
                {
                    gameObject = goArray[i];
                    goArray[i] = goArray[j];
                    goArray[j] = gameObject;
                }
            }
        }
    }

    /// <summary>
    /// Clones at the world origin, restores the source name so Unity's (Clone) suffix is dropped,
    /// and tags the copy Insta, a tag the project must define; a null source returns null.
    /// </summary>
    public static Transform Instantiate(Transform obj, Transform parent = null)
    {
        if (obj)
        {
            string name = obj.name;
            obj = UnityEngine.Object.Instantiate(obj, Vector3.zero, Quaternion.identity) as Transform;
            obj.name = name;
            obj.tag = "Insta";
            // SetParent keeps world position by default, so the copy stays at the world origin
            // while local rotation and scale are reset.
            if (parent)
            {
                obj.SetParent(parent);
                obj.localEulerAngles = Vector3.zero;
                obj.localScale = Vector3.one;
            }

            return obj;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same cloning and name restore, but no tag and no parent.
    /// </summary>
    public static T Instantiate<T>(T obj) where T : MonoBehaviour
    {
        if (obj)
        {
            string name = obj.name;
            obj = UnityEngine.Object.Instantiate(obj, Vector3.zero, Quaternion.identity) as T;
            obj.name = name;
            return obj;
        }
        return null;
    }

    /// <summary>
    /// A distance equal to range counts as out of range.
    /// </summary>
    public static bool IsInRange(Vector3 from, Vector3 to, float range)
    {
        if (Vector3.Distance(from, to) < range)
        {
            return true;
        }
        return false;
    }

    public static bool IsLookingAtTarget(Transform origin, Transform target, float _angle)
    {
        if (!target || !origin)
        {
            return false;
        }
        // Only the offset is flattened; origin.forward is used as is, so any tilt of the origin
        // enters the angle.
        Vector3 direction = Vector3.ProjectOnPlane((target.position - origin.position), Vector3.up);
        Vector3 originDir = origin.forward;
        if (Vector3.Angle(direction, originDir) < _angle)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Closest non-null entry not tagged D and within distance inclusive, excluding origin itself;
    /// ties keep the earlier entry, and no match returns null.
    /// </summary>
    public static Transform GetNearestObject(List<Transform> _object, Transform origin, float distance = 10000)
    {
        float dist = Mathf.Infinity;
        Transform nearest = null;

        foreach (Transform obj in _object)
        {
            if (obj)
            {
                if (obj.tag != "D")
                {
                    float curDist = Vector3.Distance(obj.position, origin.position);
                    if (curDist <= distance && curDist < dist)
                    {
                        if (obj != origin)
                        {
                            nearest = obj;
                            dist = curDist;
                        }
                    }
                }
            }
        }

        if (nearest != null)
        {
            return nearest;
        }
        return null;
    }

    /// <summary>
    /// Same filter and cap, but with no origin transform to exclude.
    /// </summary>
    public static Transform GetNearestObject(List<Transform> _object, Vector3 origin, float distance = 10000)
    {
        float dist = Mathf.Infinity;
        Transform nearest = null;

        foreach (Transform obj in _object)
        {
            if (obj)
            {
                if (obj.tag != "D")
                {
                    float curDist = Vector3.Distance(obj.position, origin);
                    if (curDist <= distance && curDist < dist)
                    {
                        nearest = obj;
                        dist = curDist;
                    }
                }
            }
        }

        if (nearest != null)
        {
            return nearest;
        }
        return null;
    }

    /// <summary>
    /// No distance cap or tag filter; null pieces and the piece whose transform is origin are
    /// skipped.
    /// </summary>
    public static Transform GetNearestObject(List<BuildingPiece> _object, Transform origin)
    {
        float dist = Mathf.Infinity;
        Transform nearest = null;

        foreach (BuildingPiece piece in _object)
        {
            if (piece)
            {
                float curDist = Vector3.Distance(piece.transform.position, origin.position);
                if (curDist < dist && piece.transform != origin)
                {
                    nearest = piece.transform;
                    dist = curDist;
                }
            }
        }

        if (nearest != null)
        {
            return nearest;
        }
        return null;
    }

    /// <summary>
    /// Entries are not null-checked; one at origin's exact position is never chosen because its
    /// distance must exceed 0, and an empty list returns null.
    /// </summary>
    public static Transform GetFarestObject(List<Transform> _object, Transform origin)
    {
        float dist = 0;
        Transform farest = null;

        foreach (Transform obj in _object)
        {
            float curDist = Vector3.Distance(obj.position, origin.position);
            if (curDist > dist)
            {
                if (obj != origin)
                {
                    farest = obj;
                    dist = curDist;
                }
            }
        }

        if (farest != null)
        {
            return farest;
        }
        return null;
    }

    /// <summary>
    /// Requests state authority, then polls with one-millisecond delays until authority arrives or
    /// maxWaitTime seconds of scaled Time.time pass, returning whether authority is held at the
    /// end.
    /// </summary>
    public static async Task<bool> WaitForStateAuthority(this NetworkObject o, float maxWaitTime = 8f)
    {
        var waitStartTime = Time.time;
        o.RequestStateAuthority();
        while (!o.HasStateAuthority && Time.time - waitStartTime < maxWaitTime)
        {
            await Task.Delay(1);
        }

        return o.HasStateAuthority;
    }
}
