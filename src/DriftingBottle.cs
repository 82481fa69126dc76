/*
 * Places a message bottle near the player and, when it is picked up, shows its localized text and
 * then records its tutorial step.
 */
using UnityEngine;

public class DriftingBottle:MonoBehaviour
{
    [SerializeField] private AudioClip OpenDriftingBottleClip;
    
    public DriftingBottleData DriftingBottleData;
    public void Init(DriftingBottleData driftingBottleData)
    {
        DriftingBottleData = driftingBottleData;
        // Spawns 10 units above the player and 10 units along the player's facing direction.
        transform.position = FPSPlayer.code.transform.position + new Vector3(0, 10, 0) +
                             FPSPlayer.code.transform.forward.normalized * 10;
    }
    
    public void PickUp()
    {
        RM.code.PlayOneShot(OpenDriftingBottleClip, 1);
        // The callback given to the panel stores the bottle's index as the tutorial index and then
        // destroys the bottle.
        Global.code.uiCombat.OpenDriftingBottlePenal(DriftingBottleData.Content.GetLocalizedString(),
            () =>
            {
                Mainframe.code.M_GlobalData.SetTutorialIndex(DriftingBottleData.Index);
                Destroy(gameObject);
            });
    }
}
