/*
 * Panel shown while a reconnect is pending; its cancel button abandons the reconnect and returns
 * to the menu scene. Cancelling replaces the Reconnect handler on MenuSceneLoaded with the normal
 * back-to-menu handler and this panel's own close. It then loads the menu, shuts down the network
 * runner if one exists and destroys Global's object.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class UIReconnect : MonoBehaviour, ISunkenlandUI
{
    [SerializeField] private Button btnCancel;

    private void Awake()
    {
        btnCancel.onClick.AddListener(ButtonCancel);
    }

    private void BackFromUIReconnect()
    {
        Close();
        // Re-enabled here after the menu has loaded, undoing the lock set in ButtonCancel.
        btnCancel.interactable = true;
    }

    private void ButtonCancel()
    {
        // Blocks repeated clicks while the menu scene loads.
        btnCancel.interactable = false;
        // Unhooking Reconnect stops the menu load from starting another reconnect.
        Mainframe.code.MenuSceneLoaded -= Mainframe.code.Reconnect;
        Mainframe.code.NetworkManager.LastExtraShutdownReason = RunnerShutdownExtraReason.UserManualDisconnect;
        // Removing before adding leaves a single subscription when the handler was already
        // attached once.
        Mainframe.code.MenuSceneLoaded -= Mainframe.code.BackFromWorldToMenu;
        Mainframe.code.MenuSceneLoaded += Mainframe.code.BackFromWorldToMenu;
        Mainframe.code.MenuSceneLoaded -= BackFromUIReconnect;
        Mainframe.code.MenuSceneLoaded += BackFromUIReconnect;
        Mainframe.code.LoadScene(GameScene.Menu.ToString());
        if (Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner)
        {
            Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.Shutdown();
        }
        
        if (Global.code)
        {
            Destroy(Global.code.gameObject);
        }
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
