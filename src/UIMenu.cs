/*
 * Main menu panel. On Awake it fills the version label from Application.version. Its buttons open
 * character selection or settings and hide this menu, quit the application, or open an external
 * invite link.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class UIMenu : MonoBehaviour
{
    [SerializeField]
    private Text textApplicationVersion;

    private void Awake()
    {
        textApplicationVersion.text = "Sunkenland, Alpha " + Application.version + " Harbor Example Studio";
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
    public void ButtonNewGame()
    {
        Mainframe.code.uiCharacterSelection.Open();
        Close();
    }
    public void ButtonQuit()
    {
        Application.Quit();
    }
    public void ButtonSettings()
    {
        Mainframe.code.uiSettings.Open(true);
        Close();
    }
    public void ButtonDiscord()
    {
        Application.OpenURL("https://discord.com/invite/EXAMPLE");
    }
}
