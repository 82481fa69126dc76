using UnityEngine;

/// <summary>
/// Empty component; it has no behaviour yet.
/// </summary>
public class MessageManager : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
