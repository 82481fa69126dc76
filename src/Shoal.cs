/*
 * Moves one fish forward each frame while turning it toward the manager's shared goal, pushed away
 * from a close neighbour and kept between the terrain and the water surface. Start takes the water
 * level and a random speed from the manager and varies animation speed per fish.
 */
using UnityEngine;

public class Shoal : MonoBehaviour
{
    public float speed;
    public int rotSpeed = 1;
    public ShoalManager manager;
    private float water;
    private Animator animator;

    private float animSpeed;
    private float animSpeedVariance;

    private void Start()
    {
        water = manager.waterLevel;
        speed = Random.Range(manager.minSpeed, manager.maxSpeed);
        animator = gameObject.GetComponent<Animator>();
        animSpeedVariance = Random.Range(0, 0.3f);
        animSpeed = manager.animationSpeed;

        animator.speed = animSpeed + animSpeedVariance;
    }

    private void Update()
    {
        var allFish = manager.allFish;

        var groupOfficialy = Vector3.zero;

        foreach (var fish in allFish)
        {
            if (fish != gameObject && (Vector3.Distance(fish.transform.position, transform.position) < 1f))
            {
                // Overwritten rather than summed, so only the last fish within 1 unit pushes this
                // one away.
                groupOfficialy = transform.position - fish.transform.position;
            }
        }

        var direction = manager.goalActual + groupOfficialy - transform.position;

        if (transform.position.y < Terrain.activeTerrain.SampleHeight(transform.position) + ShoalManager.terrainOffset + 2)
        {
            direction.y = 5f;
        }

        // Runs after the terrain check, so near the surface this downward push wins.
        if (transform.position.y > water - 2) direction.y = -1;
        
        // Integers 0–999, so about a 1% chance each frame of picking a new speed.
        if (Random.Range(0, 1000) < 10) speed = Random.Range(manager.minSpeed, manager.maxSpeed);

        transform.Translate(0, 0, Time.deltaTime * speed);
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), rotSpeed * Time.deltaTime);
    }
}
