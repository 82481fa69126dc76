/*
 * Makes an object interactable. While enabled, it stays registered in the scene's interactable
 * list. When focused, it shows an outline and a screen-space indicator, and it resolves a
 * localized display name. The indicator is built lazily in RefreshDisplay, parented under the
 * combat UI and placed by projecting the object's world position through the main camera.
 * Disabling or destroying the object unregisters it, clears the player's focus if that pointed
 * here, and destroys the indicator.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public sealed class Interaction : MonoBehaviour
{
    public Transform    root;
    [Header   ("Display")] 
    [SerializeField]
    private float displayMaxDistance = 10f;
    private Outline     _outline;
    public float        InteractionTime = 0.1f;

    private Transform   myTransform;
    [SerializeField]
    private float       displayMinDistance;
    private Camera      _mainCamera => RPGCamera.code.cam;
    private Transform   mainCameraTransform;
    [SerializeField]
    private InteractionIndicator pfInteractionIndicator;
    public Sprite DIYIndicatorIcon;
    
    public InteractionIndicator _interactionIndicator;
    [SerializeField]
    private LocalizedString interactionName;
    public InteractionIndicator InteractionIndicator => _interactionIndicator;
    private Transform interactionIndicatorTransform;
    private GameObject interactionIndicatorGameObject;
    public string printName;
    [HideInInspector]
    public InteractionIndicator FirstIndicator;
    [HideInInspector]
    public InteractionIndicator WiresIndicator;

    public void RefreshDisplay()
    {
        if (!enabled) return;
        if (!Global.code) return;
        // Without an explicit root, the object's own transform is used; the root is also where a
        // custom indicator provider is looked up.
        if (!root)
            root = myTransform;
        if (!_interactionIndicator)
        {
            // A custom icon takes the DIY indicator. Otherwise the root's indicator provider wins,
            // then the serialized prefab, then the global default.
            if (DIYIndicatorIcon)
            {
                _interactionIndicator = Utility.Instantiate(RM.code.DIYIndicator);
            }
            else
            {
                if (root.TryGetComponent<IInteractionIndicator>(out var interactionIndicator))
                    _interactionIndicator = interactionIndicator.InteractionIndicator;
                else
                    _interactionIndicator = Utility.Instantiate(pfInteractionIndicator? pfInteractionIndicator : RM.code.DefaultInteractionIndicator);
            }
            interactionIndicatorTransform = _interactionIndicator.transform;
            interactionIndicatorGameObject = _interactionIndicator.gameObject;
            // A new indicator starts hidden under the combat UI root at unit scale until Focus
            // shows it.
            interactionIndicatorTransform.SetParent(Global.code.uiCombat.interactionIndicatorRoot);
            interactionIndicatorTransform.localScale = Vector3.one;
            interactionIndicatorGameObject.SetActive(false);
            FirstIndicator = _interactionIndicator;
        }
        _interactionIndicator.Refresh(this);
    }
    
    private void Awake()
    {
        _outline = GetComponent<Outline>();
        myTransform = transform;
        // The localized name is resolved in Awake so DisplayName is usable before any locale
        // change.
        GetCurrentLocaleAndRefresh();
    }
    
    private void OnEnable()
    {
        if (WorldScene.code)
            WorldScene.code.interactableItems.AddItemDifferentObject(transform);
        if (Global.code)
            Global.code.Player.CheckNearbyInteractions();
        LocalizationSettings.SelectedLocaleChanged += RefreshLocale;
    }

    private void Start()
    {
        mainCameraTransform = RPGCamera.code.cam.transform;
        // If the world scene is not ready yet, registration is retried once after five seconds.
        if (WorldScene.code)
            SetSceneInteractableItems();
        else
             Invoke(nameof(SetSceneInteractableItems), 5);
        RefreshDisplay();
        // The indicator stays hidden until the player focuses this interaction.
        Unfocus();
        Global.code.Player.CheckNearbyInteractions();
    }

    private void OnDisable()
    {
        if (WorldScene.code)
            WorldScene.code.interactableItems.RemoveItem(myTransform);
        if (Global.code && Global.code.Player && Global.code.Player.FocusedInteraction && Global.code.Player.FocusedInteraction == this)
            Global.code.Player.FocusedInteraction = null;
        // Once the indicator is destroyed, the Unity null check in RefreshDisplay builds a fresh
        // one on the next call.
        if (interactionIndicatorGameObject)
            Destroy(interactionIndicatorGameObject);
        LocalizationSettings.SelectedLocaleChanged -= RefreshLocale;
    }

    private void OnDestroy()
    {
        if (!Global.code) return;
        if (Global.code.Player && Global.code.Player.FocusedInteraction && Global.code.Player.FocusedInteraction == this)
            Global.code.Player.FocusedInteraction = null;
        if (WorldScene.code)
            WorldScene.code.interactableItems.RemoveItem(myTransform);
        if (interactionIndicatorGameObject)
            Destroy(interactionIndicatorGameObject);
        LocalizationSettings.SelectedLocaleChanged -= RefreshLocale;
    }

    private void UpdateDisplay()
    {
        if (!Global.code) return;
        if (!_interactionIndicator) return;
        interactionIndicatorGameObject.SetActive(true);
        interactionIndicatorTransform.SetParent(Global.code.uiCombat.interactionIndicatorRoot);
        // Projects the world position to pixel coordinates and drops depth so the indicator sits
        // flat on the UI.
        Vector3 targetPosition = _mainCamera.WorldToScreenPoint(myTransform.position);
        targetPosition.z = 0;
        interactionIndicatorTransform.position = targetPosition;
    }

    private bool ShouldShowIndicator()
    {
        // A limit of zero or less turns that distance check off. With a maximum of 10, an object
        // 12 units away is hidden.
        if (displayMaxDistance > 0f && Vector3.Distance(myTransform.position, mainCameraTransform.position) > displayMaxDistance) 
            return false;
        if (displayMinDistance > 0f && Vector3.Distance(mainCameraTransform.position, myTransform.position) < displayMinDistance) 
            return false;
        // Anything more than 90 degrees off the camera's forward direction is behind the viewer.
        if (Vector3.Angle(mainCameraTransform.forward, myTransform.position - mainCameraTransform.position) > 90) 
            return false;
        return true;
    }

    private void SetSceneInteractableItems()
    {
        if (WorldScene.code)
            WorldScene.code.interactableItems.AddItemDifferentObject(myTransform);
    }

    public Transform GetRoot()
    {
        if (!root)
            return myTransform;
        return root;
    }

    public void Focus()
    {
        if (_outline)
            _outline.enabled = true;
        if (interactionIndicatorGameObject)
            interactionIndicatorGameObject.SetActive(true);
        // UpdateDisplay only positions an existing indicator. RefreshDisplay then creates one if
        // it is missing and refreshes its contents.
        UpdateDisplay();
        RefreshDisplay();
    }

    public void Unfocus()
    {
        if (_outline)
            _outline.enabled = false;
        if (interactionIndicatorGameObject)
            interactionIndicatorGameObject.SetActive(false);
    }
    
    public string DisplayName
    {
        get
        {
            // With a localized name set, every read re-resolves it for the current locale.
            // Otherwise the value last assigned through the setter is returned.
            if(!interactionName.IsEmpty)
                GetCurrentLocaleAndRefresh();
            return _displayName;
        }
        set => _displayName = value;
    }

    private void GetCurrentLocaleAndRefresh()
    {
        RefreshLocale(LocalizationSettings.SelectedLocale);
    }
    
    private void RefreshLocale(Locale locale)
    {
        // An empty localized name leaves a manually assigned display name untouched.
        if (!interactionName.IsEmpty)
        {
            DisplayName = interactionName.GetLocalizedString(locale);
        }
    }
    
    private string _displayName;
}
