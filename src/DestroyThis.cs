/*
 * Each time the object is enabled, it may roll chance, then after time seconds it hides the
 * renderer, deactivates the object or removes it. distroyRenderer takes precedence over disable.
 * Network objects are despawned only while the helper reports a server in a game session; other
 * objects are destroyed.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class DestroyThis : MonoBehaviour
{
    public bool disable;
    public bool distroyRenderer;
    public float time;

    public float decaySpeed;
    public float chance;

    public void OnEnable()
    {
        Do();
    }

    public void CancelDestroy()
    {
        CancelInvoke("Destroy");
    }

    public void Do()
    {
        // A chance of 0 means always. Otherwise chance 0.3 schedules only when the roll is at most
        // 0.3, about 30% of enables.
        if (chance != 0)
        {
            float rand = Random.Range(0f, 1f);
            if (rand > chance)
            {
                return;
            }
        }

        // Cancelling first keeps one pending Destroy, so re-enabling restarts the timer.
        CancelInvoke("Destroy");
        Invoke("Destroy", time);
    }

    public void Destroy()
    {
        if (distroyRenderer)
        {
            GetComponent<Renderer>().enabled = false;
        }
        else if (disable)
        {
            gameObject.SetActive(false);
        }
        else
        {
            if (GetComponent<Fusion.NetworkObject>())
            {
                if (Mainframe.code.GlobalNetworkingHelper.IsServerAndInGameSession)
                {
                    Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Despawn(GetComponent<Fusion.NetworkObject>());
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
