using UnityEngine;

/// <summary>
/// Spawns a shoal of fish around itself and now and then moves the goal they swim toward. Each
/// fish's Shoal reads its speeds, the water level and the goal from here.
/// </summary>
public class ShoalManager : MonoBehaviour
{
    public static float terrainOffset = 1f;

    [SerializeField] private GameObject fishPrefab;
    [SerializeField] private int fishCount = 10;
    [SerializeField] private Vector3 swimLimits = new Vector3(10f, 3f, 10f);

    public float waterLevel;
    public float minSpeed = 0.5f;
    public float maxSpeed = 2f;
    public float animationSpeed = 1f;
    public GameObject[] allFish = new GameObject[0];
    public Vector3 goalActual;

    private void Start()
    {
        goalActual = transform.position;
        if (!fishPrefab) return;

        allFish = new GameObject[fishCount];
        for (var i = 0; i < fishCount; i++)
        {
            var fish = Instantiate(fishPrefab, RandomPointInLimits(), Quaternion.identity, transform);
            if (fish.TryGetComponent(out Shoal shoal))
                shoal.manager = this;
            allFish[i] = fish;
        }
    }

    private void Update()
    {
        // About a 0.5% chance each frame of a new goal.
        if (Random.Range(0, 1000) < 5)
            goalActual = RandomPointInLimits();
    }

    private Vector3 RandomPointInLimits()
    {
        return transform.position + new Vector3(Random.Range(-swimLimits.x, swimLimits.x),
            Random.Range(-swimLimits.y, swimLimits.y), Random.Range(-swimLimits.z, swimLimits.z));
    }
}
