/*
 * Shows the player's X and Z world position, each offset by 10000 and formatted to one decimal,
 * every frame.
 */
using TMPro;
using UnityEngine;

public class Coordinator : MonoBehaviour
{
    public TextMeshProUGUI XPos;
    
    public TextMeshProUGUI ZPos;
    
    private void Update()
    {
        XPos.text = (FPSPlayer.code.transform.position.x + 10000).ToString("f1");
        ZPos.text = (FPSPlayer.code.transform.position.z + 10000).ToString("f1");
    }
}
