/*
 * Draws a zoomable, draggable map of the world in a UI panel. Each discovered location gets its
 * own icon, and each undiscovered location gets a placeholder. The local player gets a marker, and
 * when the map is shared other players do too. Opening the map, a quest change, or another player
 * joining or leaving destroys every child of mapDragRoot and builds them all again. Every frame,
 * the player markers are moved to match their current world positions. World X/Z positions are
 * converted to anchored positions inside mapDragRoot using worldSouthWestCorner and worldSize.
 */
using Fusion;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public sealed partial class UIMap : MonoBehaviour, ISunkenlandUI, IScrollHandler
{
    // Fields
    private bool isDrivingBoat;

    /// <summary>
    /// The x value spans world X and the y value spans world Z. Together with worldSouthWestCorner
    /// it sets the world rectangle that is stretched over the whole of mapDragRoot.
    /// </summary>
    [SerializeField] private Vector2 worldSize;
    [SerializeField] private Vector3 worldSouthWestCorner;

    [Header("Map")]
    [SerializeField] private UIMapIcon pfUIMapIcon;
    [SerializeField] private UIMapIcon pfPlayerIcon;
    /// <summary>
    /// Parent of every icon. Panning moves its anchoredPosition, zooming changes its localScale,
    /// and each rebuild destroys all of its children.
    /// </summary>
    [SerializeField] private RectTransform mapDragRoot;

    [Header("Coordinates")]
    [SerializeField] private TextMeshProUGUI tmpHorizontalCoordinate;
    [SerializeField] private TextMeshProUGUI tmpVerticalCoordinate;

    [SerializeField] private Sprite undiscoveredLocationIcon;
    [SerializeField] private Sprite defaultLocationIcon;
    [SerializeField] private Sprite questObjectiveIcon;
    [SerializeField] private Sprite spritePlayerIcon;
    [SerializeField] private Button btnCenterToPlayer;

    [Header("Player")]
    [SerializeField] private Color localPlayerColor = Color.green;
    [SerializeField] private Color otherPlayerColor = Color.red;
    [SerializeField] private float playerIconSize = 50f;

    /// <summary>
    /// The local icon comes first, with an empty name. Other icons are named after the character,
    /// and UpdatePlayerIcons finds them by that name.
    /// </summary>
    private List<UIMapIcon> _playersIcons = new List<UIMapIcon>();

    [Header("Scroll Zoom")]
    [SerializeField] private float scrollZoomSpeed = 0.02f;
    [SerializeField] private float scrollZoomMin = 0.5f;
    [SerializeField] private float scrollZoomMax = 1.5f;

    /// <summary>
    /// Tracks the x of mapDragRoot's localScale. Centering multiplies its offset by this value
    /// because child positions grow with the zoom.
    /// </summary>
    private float _currentMapScale = 1f;

    /// <summary>
    /// Cached local marker. It is looked up again by its empty name whenever the cached object has
    /// been destroyed by a rebuild.
    /// </summary>
    private UIMapIcon _playerIcon;

    public void Open()
    {
        Global.code.CloseAllUI(false);
        Global.code.uiMain.Open(UIMain.TabType.bookmark);
        gameObject.SetActive(true);

        // Icons are built before centering, because CenterMapToPlayer needs the local marker to
        // already exist.
        Refresh();

        UpdatePlayerIcons();

        CenterMapToPlayer();
    }

    public void Close()
    {
        Global.code.uiMain.Close();
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        btnCenterToPlayer.onClick.AddListener(CenterMapToPlayer);

        // Removing the handler before adding it keeps it subscribed only once, even if it was
        // already added.
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft -= OnPlayerChanged;
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft += OnPlayerChanged;

        Mainframe.code.NetworkRunnerCallbackManager.PlayerJoined -= OnPlayerChanged;
        Mainframe.code.NetworkRunnerCallbackManager.PlayerJoined += OnPlayerChanged;
    }

    /// <summary>
    /// Only rebuilds for another player's join or leave, and only when the world shares the map,
    /// since otherwise nothing about other players is drawn.
    /// </summary>
    private void OnPlayerChanged(NetworkRunner runner, PlayerRef playerRef)
    {
        if (!runner)
            return;

        if (runner.LocalPlayer == playerRef)
            return;

        if (!Mainframe.code.WorldManager.IsMapShared)
            return;

        Refresh();
    }

    private void Start()
    {
        CenterMapToPlayer();

        // A change to in-progress quests or to the tracked quest rebuilds the whole map.
        Mainframe.code.QuestManager.OnUpdateInProgressQuests += Refresh;
        Mainframe.code.QuestManager.OnUpdateCurrentTrackingQuest += RefreshMap;

        Refresh();
    }

    private void OnDestroy()
    {
        // Removes all four subscriptions made in Awake and Start, so the managers do not call into
        // a destroyed component.
        Mainframe.code.NetworkRunnerCallbackManager.PlayerLeft -= OnPlayerChanged;
        Mainframe.code.NetworkRunnerCallbackManager.PlayerJoined -= OnPlayerChanged;
        Mainframe.code.QuestManager.OnUpdateInProgressQuests -= Refresh;
        Mainframe.code.QuestManager.OnUpdateCurrentTrackingQuest -= RefreshMap;
    }

    private void Update()
    {
        UpdatePlayerPositionCoordinates();

        UpdatePlayerIcons();
    }

    public void Refresh()
    {
        RefreshMap();
    }

    private void RefreshMap()
    {
        // Removes location and player icons alike, so both must be created again right after.
        mapDragRoot.transform.DestroyAllChildren();

        RefreshLocationMapIcon();

        RefreshPlayerIcons();
    }

    public Vector3 WorldSouthWestCorner => worldSouthWestCorner;
    public Vector2 WorldSize => worldSize;

    private void RefreshLocationMapIcon()
    {
        foreach (var location in WorldScene.code.locationsList)
        {
            // Computed before the discovered check because both branches place their icon at this
            // position.
            var anchordPosition = GetIconAnchoredPositionFromWorldPosition(location.mapLocator.position);
            if (location.IsDiscovered)
            {
                // A discovered location with no MapIcon prefab gets no icon at all.
                if (location.MapIcon)
                {
                    var icon = Instantiate(location.MapIcon, mapDragRoot.transform);
                    var iconName = location.DisplayName.IsEmpty ? location.locationName : location.DisplayName.GetLocalizedString();
                    var additionalText = $"{iconName}\n{location.ScavengedPercentage}";

                    icon.Init(location.locationIcon, additionalText, anchordPosition);
                    icon.name = location.name;

                    // Locations with faction Player or none keep their default colors. Any other
                    // faction gets a red tint, passed twice as two colors.
                    switch ((FactionType)location.FactionID)
                    {
                        case FactionType.Player:
                        case FactionType.none:
                            icon.Init(location.locationIcon, additionalText, anchordPosition);
                            break;

                        default:
                            icon.Init(location.locationIcon, additionalText, anchordPosition, Color.red, Color.red);
                            break;
                    }

                    icon.name = location.name;
                }
            }
            else
            {
                // Undiscovered locations use the generic prefab with the placeholder sprite and no
                // text.
                var icon = Instantiate(pfUIMapIcon, mapDragRoot.transform);
                icon.name = location.name;
                icon.Init(undiscoveredLocationIcon, string.Empty, anchordPosition);
            }
        }
    }

    public bool IsPointerOnMap { get; set; } = false;

    /// <summary>
    /// Player count seen at the last rebuild. UpdatePlayerIcons compares it with the current count
    /// to detect a join or leave.
    /// </summary>
    private int PlayerIconAmountLastRefresh { get; set; } = 0;
    private UIMapIcon LocalPlayerIcon { get; set; } = null;

    /// <summary>
    /// Spawn a player icon to map. If multiplayer, spawn all player icon that are online.
    /// </summary>
    private void RefreshPlayerIcons()
    {
        foreach (var item in _playersIcons)
        {
            Destroy(item.gameObject);
        }

        _playersIcons.Clear();

        PlayerIconAmountLastRefresh = WorldScene.code.allPlayerDummies.items.Count;

        // Local Player
        LocalPlayerIcon = Instantiate(pfPlayerIcon, mapDragRoot.transform);
        LocalPlayerIcon.Init(spritePlayerIcon);
        // The empty name is how CenterMapToPlayer and UpdatePlayerPositionCoordinates find the
        // local marker.
        LocalPlayerIcon.name = string.Empty;
        LocalPlayerIcon.ImgIcon.color = localPlayerColor;
        LocalPlayerIcon.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(playerIconSize, playerIconSize);
        _playersIcons.Add(LocalPlayerIcon);

        // Other Players
        if (Mainframe.code.WorldManager.IsMapShared)
        {
            foreach (var item in WorldScene.code.allPlayerDummies.items.ToList())
            {
                // Skips entries that are destroyed, inactive, or that have no PlayerDummy with a
                // network object.
                if (item && item.gameObject.activeSelf && item.TryGetComponent(out PlayerDummy playerDummy) && playerDummy.Object)
                {
                    // Skip the local player.
                    if (playerDummy == Global.code.Player.playerDummy)
                        continue;

                    // In battle royale only teammates are shown.
                    if (Mainframe.code.isBattleRoyale && !WorldScene.code.IsTeammates(playerDummy.PlayerRef))
                        continue;

                    var icon = Instantiate(pfPlayerIcon, mapDragRoot.transform);
                    icon.Init(spritePlayerIcon, playerDummy.CharacterName);
                    icon.name = playerDummy.CharacterName;
                    icon.ImgIcon.color = otherPlayerColor;
                    icon.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(playerIconSize, playerIconSize);
                    _playersIcons.Add(icon);
                }
            }
        }

        UpdatePlayerIcons();
    }

    private void UpdatePlayerIcons()
    {
        // A different count means a player joined or left, so the icons are rebuilt instead of
        // moved.
        if (PlayerIconAmountLastRefresh != WorldScene.code.allPlayerDummies.items.Count)
        {
            RefreshPlayerIcons();
            return;
        }

        foreach (var item in WorldScene.code.allPlayerDummies.items.ToList())
        {
            if (item && item.TryGetComponent(out PlayerDummy playerDummy) && playerDummy.Object)
            {
                // The local player is matched by character name and placed from the FPS player's
                // transform rather than from its dummy.
                if (playerDummy.CharacterName == Global.code.Player.CharacterName)
                {
                    var anchoredPosition = GetIconAnchoredPositionFromWorldPosition(FPSPlayer.code.myTransform.position);
                    LocalPlayerIcon.transform.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
                    // The yaw is negated because a positive UI z rotation turns counterclockwise,
                    // while a positive world y rotation turns clockwise seen from above.
                    LocalPlayerIcon.ImgIcon.rectTransform.rotation = Quaternion.Euler(0f, 0f, -FPSPlayer.code.myTransform.eulerAngles.y);
                    continue;
                }

                var icon = _playersIcons.Find(icon => icon.name == playerDummy.CharacterName);

                if (icon)
                {
                    var anchoredPosition = GetIconAnchoredPositionFromWorldPosition(item.position);
                    icon.transform.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
                    icon.ImgIcon.rectTransform.rotation = Quaternion.Euler(0f, 0f, -item.eulerAngles.y);
                }
            }
        }
    }

    /// <summary>
    /// Normalizes X/Z into 0..1 of the world rectangle and scales that by the rect size. Dividing
    /// and multiplying by the half size cancel out. Example: corner x -1000, size x 2000, rect
    /// width 4000, world x 0 gives 0.5, then 2000.
    /// </summary>
    private Vector2 GetIconAnchoredPositionFromWorldPosition(Vector3 position)
    {
        var rect = mapDragRoot.rect;
        var pivot = mapDragRoot.sizeDelta / 2f;

        var positionX01 = (position.x - worldSouthWestCorner.x) / this.worldSize.x;
        var positionZ01 = (position.z - worldSouthWestCorner.z) / this.worldSize.y;

        var tempX = (positionX01 * rect.width) / pivot.x;
        var tempY = (positionZ01 * rect.height) / pivot.y;

        var anchordPositionX = tempX * pivot.x;
        var anchordPositionY = tempY * pivot.y;

        return new Vector2(anchordPositionX, anchordPositionY);
    }

    /// <summary>
    /// Reverses the anchored-position mapping back to world X/Z. Height is not stored, so the
    /// returned y is always 0.
    /// </summary>
    public Vector3 GetWorldPositionFromIconAnchoredPosition(Vector2 anchoredPosition)
    {
        var rect = mapDragRoot.rect;
        var pivot = mapDragRoot.sizeDelta / 2f;

        var positionX01 = anchoredPosition.x / pivot.x;
        var positionZ01 = anchoredPosition.y / pivot.y;

        var tempX = (positionX01 * pivot.x) / rect.width;
        var tempY = (positionZ01 * pivot.y) / rect.height;

        var positionX = tempX * this.worldSize.x + this.worldSouthWestCorner.x;
        var positionZ = tempY * this.worldSize.y + this.worldSouthWestCorner.z;

        return new Vector3(positionX, 0f, positionZ);
    }

    /// <summary>
    /// Moves the viewport to player's position.
    /// </summary>
    private void CenterMapToPlayer()
    {
        if (!_playerIcon)
            _playerIcon = _playersIcons.FirstOrDefault(icon => icon.name == string.Empty);

        if (!_playerIcon)
            return;

        var playerDummy = Global.code.Player.playerDummy;
        if (!playerDummy)
            return;

        // Shifts mapDragRoot opposite to the player's icon offset, adjusted by half the rect, then
        // scales the shift by the current zoom.
        var anchoredPosition = GetIconAnchoredPositionFromWorldPosition(playerDummy.transform.position);
        var rect = mapDragRoot.rect;

        var targetAnchoredPosition = new Vector2(-(anchoredPosition.x - rect.height / 2f),
                                               -(anchoredPosition.y - rect.width / 2f));
        targetAnchoredPosition *= _currentMapScale;

        mapDragRoot.anchoredPosition = targetAnchoredPosition;
    }

    private void UpdatePlayerPositionCoordinates()
    {
        if (!_playerIcon)
            _playerIcon = _playersIcons.FirstOrDefault(icon => icon.name == string.Empty);

        if (!_playerIcon)
            return;

        var anchoredPosition = _playerIcon.transform.GetComponent<RectTransform>().anchoredPosition;
        var rect = mapDragRoot.rect;

        // Divides the marker's offset by the rect size and multiplies by worldSize, shown
        // truncated to int. Example: x 1000, width 4000, size 2000 gives 500.
        var positionX01 = anchoredPosition.x / rect.width;
        var positionZ01 = anchoredPosition.y / rect.height;

        this.tmpHorizontalCoordinate.text = ((int)(positionX01 * worldSize.x)).ToString();
        this.tmpVerticalCoordinate.text = ((int)(positionZ01 * worldSize.y)).ToString();
    }

    /// <summary>
    /// Uses the same centering math as CenterMapToPlayer, for a given anchored position.
    /// </summary>
    public void CenterMapToAnchoredPosition(Vector2 anchoredPosition)
    {
        var rect = mapDragRoot.rect;

        var targetAnchoredPosition = new Vector2(-(anchoredPosition.x - rect.height / 2f),
                                               -(anchoredPosition.y - rect.width / 2f));
        targetAnchoredPosition *= _currentMapScale;

        mapDragRoot.anchoredPosition = targetAnchoredPosition;
    }

    public void CenterMapToWorldPosition(Vector3 worldPosition)
    {
        var anchoredPosition = GetIconAnchoredPositionFromWorldPosition(worldPosition);
        CenterMapToAnchoredPosition(anchoredPosition);
    }

    public float CurrentMapScale => _currentMapScale;

    /// <summary>
    /// Each scroll step changes the scale by scrollDelta.y times scrollZoomSpeed, clamped to
    /// scrollZoomMin..scrollZoomMax. Example: scale 1, delta 5, speed 0.02 gives 1.1.
    /// </summary>
    public void OnScroll(PointerEventData eventData)
    {
        var delta = eventData.scrollDelta.y;
        var scale = mapDragRoot.transform.localScale + new Vector3(delta * scrollZoomSpeed, delta * scrollZoomSpeed, 0);
        scale.x = Mathf.Clamp(scale.x, scrollZoomMin, scrollZoomMax);
        scale.y = Mathf.Clamp(scale.y, scrollZoomMin, scrollZoomMax);

        // Scales the pan offset by the same ratio as the zoom, so the content under the parent's
        // pivot stays in place.
        mapDragRoot.anchoredPosition *= scale.x / _currentMapScale;

        _currentMapScale = scale.x;
        mapDragRoot.transform.localScale = scale;
    }
}

[System.Serializable] 
public sealed partial class UIMapIconData
{
    [SerializeField] private string iconName;
    public string IconName => iconName;

    [SerializeField] private Vector3 worldPosition;
    public Vector3 WorldPosition => worldPosition;

    [SerializeField] private Sprite icon;
    public Sprite Icon => icon;

    /// <summary>
    /// Every argument is optional, so an empty entry has an empty name, the zero position and no
    /// sprite.
    /// </summary>
    public UIMapIconData(string iconName = "", Vector3 worldPosition = default, Sprite icon = null)
    {
        this.iconName = iconName;
        this.worldPosition = worldPosition;
        this.icon = icon;
    }
}
