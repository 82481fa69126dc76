/*
 * Treasure map panel. Open closes other UI, opens the main UI with index 2, shows the icon group
 * and clears its existing children. Clicking an icon shows its sprite in the large image, hides
 * the group and plays a sound. ButtonCloseImage switches back to the group.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITreasuresPanel : MonoBehaviour
{
    public Transform treasureIconPrefab;
    public GameObject treasureGroup;
    public Image largeImage;
    public AudioClip sndOpenMap;
    public void Open()
    {
        Global.code.CloseAllUI(false);
        Global.code.uiMain.Open(2);
        largeImage.gameObject.SetActive(false);
        treasureGroup.SetActive(true);

        gameObject.SetActive(true);

        // Clears every child of the icon group; Destroy takes effect at the end of the frame.
        foreach(Transform child in treasureGroup.transform)
        {
            Destroy(child.gameObject);
        }

    }

    public void Close()
    {
        Global.code.uiMain.Close();
        gameObject.SetActive(false);
    }

    public void ButtonCloseImage()
    {
        largeImage.gameObject.SetActive(false);
        treasureGroup.SetActive(true);
    }
    public void ClickImage(Image image)
    {
        EnlargeTreasureMap(image.sprite);
    }
    public void EnlargeTreasureMap(Sprite sprite)
    {
        largeImage.sprite = sprite;
        largeImage.gameObject.SetActive(true);
        treasureGroup.SetActive(false);
        // Plays the open sound at full volume 1.
        RM.code.PlayOneShot(sndOpenMap, 1f);
    }
}
