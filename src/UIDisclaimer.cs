/*
 * Disclaimer screen whose Continue button hides itself, shows the loading hint and starts loading
 * the Menu scene asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class UIDisclaimer : MonoBehaviour
{
    [SerializeField]
    private Button btnContinue;

    [SerializeField]
    private GameObject loadingHint;

    private void Awake()
    {
        btnContinue.onClick.AddListener(ButtonContinue);
        loadingHint.SetActive(false);
    }

    private void ButtonContinue()
    {
        // Hiding the button blocks a second load request.
        btnContinue.gameObject.SetActive(false);
        loadingHint.SetActive(true);
        SceneManager.LoadSceneAsync("Menu");
    }
}
