/*
 * Drives the menu's 3D scene. Each frame it eases the camera toward a close character view while
 * any of eight Mainframe setup panels is open, and back to the wide menu view otherwise. It also
 * spawns a male or female dummy at characterLocator for preview. Start hides the loading screen
 * that Mainframe.LoadScene opened.
 */
#define ENABLE_LOGS
using UnityEngine;

public sealed class MenuCharacterModelDisplay : StaticInstance<MenuCharacterModelDisplay>
{
    public Transform cam;

    /// <summary>
    /// Cached in Awake from cam and used to blend the field of view.
    /// </summary>
    Camera _characterRenderCamera;

    public Transform cameraLocatorMenu;
    public Transform cameraLocatorCharacter;
    public Transform characterLocator;
    public Transform maleDummy;
    public Transform femaleDummy;
    public Transform generatedCharacter;

    protected override void Awake()
    {
        base.Awake();
        _characterRenderCamera = cam.GetComponent<Camera>();
    }

    private void Start()
    {
        Mainframe.code.uiLoadingScreen.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Skips the frame until the Mainframe singleton exists.
        if (!Mainframe.code) return;
        if (Mainframe.code.uiCharacterSelection.gameObject.activeSelf ||
            Mainframe.code.uiCharacterCreation.gameObject.activeSelf ||
            Mainframe.code.uiWorldSelection.gameObject.activeSelf ||
            Mainframe.code.uiLoadingScreen.gameObject.activeSelf ||
            Mainframe.code.UISaveFileSelection.gameObject.activeSelf ||
            Mainframe.code.UIJoinServer.gameObject.activeSelf ||
            Mainframe.code.UIWorldModification.gameObject.activeSelf ||
            Mainframe.code.UIWorldCreation.gameObject.activeSelf)
        {
            // Lerp with Time.deltaTime * 6 moves a fixed share of the gap each frame: at 60 fps
            // that is 6/60 = 0.1, so position, angles and field of view close 10% of the gap per
            // frame toward the locator and 45 degrees.
            cam.position = Vector3.Lerp(cam.position, cameraLocatorCharacter.position, Time.deltaTime * 6);
            cam.eulerAngles = Vector3.Lerp(cam.eulerAngles, cameraLocatorCharacter.eulerAngles, Time.deltaTime * 6);
            _characterRenderCamera.fieldOfView = Mathf.Lerp(_characterRenderCamera.fieldOfView, 45f, Time.deltaTime * 6);
        }
        else
        {
            // The menu view uses rate 4, about 4/60 ≈ 0.067 of the gap per frame at 60 fps, and
            // widens the field of view toward 80 degrees.
            cam.position = Vector3.Lerp(cam.position, cameraLocatorMenu.position, Time.deltaTime * 4);
            cam.eulerAngles = Vector3.Lerp(cam.eulerAngles, cameraLocatorMenu.eulerAngles, Time.deltaTime * 4);
            _characterRenderCamera.fieldOfView = Mathf.Lerp(_characterRenderCamera.fieldOfView, 80f, Time.deltaTime * 4);
        }
    }

    public void DestroyCharacterRendering()
    {
        if (generatedCharacter)
        {
            // Destroy is deferred to the end of the frame, and the field keeps pointing at the
            // object until then.
            Destroy(generatedCharacter.gameObject);
        }
    }

    public void GenerateCharacter(bool isFemale)
    {
        BrideBexLogger.Log(this, $"GenerateCharacter(bool isFemale): {isFemale}");
        if (generatedCharacter)
        {
            // DestroyImmediate removes the old model at once, before the new one is created; the
            // parameterless overload uses deferred Destroy instead.
            DestroyImmediate(generatedCharacter.gameObject);
        }

        // With worldPositionStays true the new instance keeps the prefab's world pose, so the next
        // line snaps it to the locator.
        generatedCharacter = Instantiate(isFemale ? femaleDummy : maleDummy, characterLocator, true);
        generatedCharacter.SetPositionAndRotation(characterLocator.position, characterLocator.rotation);
        generatedCharacter.GetComponent<PlayerDummy>().RefreshCharacterModel();
    }

    public void GenerateCharacter()
    {
        // Takes the gender from SaveManager's character customization instead of a parameter.
        BrideBexLogger.Log(this, $"GenerateCharacter(): {Mainframe.code.SaveManager.CharacterCustomization.IsFemale}");
        if (generatedCharacter)
        {
            Destroy(generatedCharacter.gameObject);
        }

        generatedCharacter = Instantiate(
            Mainframe.code.SaveManager.CharacterCustomization.IsFemale ? femaleDummy : maleDummy, characterLocator, true);
        generatedCharacter.SetPositionAndRotation(characterLocator.position, characterLocator.rotation);
        generatedCharacter.GetComponent<PlayerDummy>().RefreshCharacterModel();
    }
}
