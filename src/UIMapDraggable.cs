/*
 * Lets the player drag a map panel and shows a floating indicator with the game-world coordinates
 * under the cursor. Drag start records the pointer and panel world positions, and each drag event
 * moves the panel by the pointer's offset from that start. Pointer enter and exit toggle the
 * indicator and a flag on the owning map UI. Update recomputes the coordinate readout every frame
 * from the mouse position, the panel's anchored position, and the map UI's scale and world size.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public partial class UIMapDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler,
    IPointerExitHandler
{
    [SerializeField] private UIMap uiQuestAndMap;

    [SerializeField] private UIMapLocationInfoIndicator pfUIMapLocationInfoIndicator;
    private UIMapLocationInfoIndicator _uiMapLocationInfoIndicator;
    private Vector3 _mouseStartPosition, _mapStartPosition;

    private void Start()
    {
        // The indicator is parented to the map UI rather than the dragged panel, so dragging does
        // not carry it along; as the last sibling it draws above the other children.
        _uiMapLocationInfoIndicator =
            Instantiate(pfUIMapLocationInfoIndicator, uiQuestAndMap.transform);
        _uiMapLocationInfoIndicator.transform.SetAsLastSibling();
        _uiMapLocationInfoIndicator.gameObject.SetActive(false);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Projects the screen point onto the panel's plane; if the projection fails, no start
        // positions are recorded.
        if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform,
                eventData.position, eventData.pressEventCamera,
                out var mousePositionWorldPoint))
        {
            return;
        }

        _mouseStartPosition = mousePositionWorldPoint;
        _mapStartPosition = transform.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Only the left button moves the map, although OnBeginDrag records start positions for any
        // button.
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // Example: a drag that started with the pointer at (100,50) and the panel at (0,0), with
        // the pointer now at (130,40), moves the panel to (30,-10), so the grabbed point stays
        // under the cursor.
        if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform,
                eventData.position, eventData.pressEventCamera,
                out var mousePositionWorldPoint))
        {
            return;
        }

        (transform as RectTransform).position = _mapStartPosition + (mousePositionWorldPoint - _mouseStartPosition);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _mouseStartPosition = Vector3.zero;
        _mapStartPosition = Vector3.zero;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        uiQuestAndMap.IsPointerOnMap = true;
        _uiMapLocationInfoIndicator.gameObject.SetActive(true);
        // Places the indicator at the entry point immediately instead of waiting for the next
        // Update.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform,
                eventData.position, eventData.pressEventCamera,
                out var mousePositionWorldPoint))
        {
            _uiMapLocationInfoIndicator.transform.position = mousePositionWorldPoint;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        uiQuestAndMap.IsPointerOnMap = false;
        _uiMapLocationInfoIndicator.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Runs every frame, even while the indicator is hidden.
        CalculateAndSetMouseCorrespondingMapCoordinate();
    }
    
    
    private void CalculateAndSetMouseCorrespondingMapCoordinate()
    {
        // With the Input System, Mouse.current is null when no mouse device is present.
        if (Mouse.current == null)
        {
            return;
        }

        var mousePosition = Mouse.current.position.ReadValue();
        // A null camera is what RectTransformUtility expects for a Screen Space Overlay canvas;
        // the pointer handlers use the event's press camera instead.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform,
                mousePosition, null,
                out var mousePositionWorldPoint))
        {
            _uiMapLocationInfoIndicator.transform.position = mousePositionWorldPoint;
        }

        var mousePositionWorldPoint2 = (Vector2)mousePositionWorldPoint;

        var mapTransform = transform as RectTransform;
        var mapRect = mapTransform.rect;
        var mapWorldPosition = (Vector2)mapTransform.position;
        var mapAnchoredPosition = mapTransform.anchoredPosition;

        // Maps the panel's anchored position back to an unscaled map-space point. Example: scale
        // 2, anchored (-200,-100) and a 1000x1000 rect give (100+500, 50+500) = (600,550).
        Vector2 GetMapCenterIconAnchoredPositionFromMapAnchoredPosition()
        {
            var mapScale = uiQuestAndMap.CurrentMapScale;
            var mapAnchoredPositionX = -(mapAnchoredPosition.x / mapScale) + mapRect.height/2;
            var mapAnchoredPositionY = -(mapAnchoredPosition.y / mapScale) + mapRect.width/2;
            return new Vector2(mapAnchoredPositionX, mapAnchoredPositionY);
        }

        // Calculate the delta between the mouse position and map world position
        
        var mapWorldScale = transform.localScale.x;
        var mapCenterIconAnchoredPosition = GetMapCenterIconAnchoredPositionFromMapAnchoredPosition();
        // Subtracts the anchored offset from the panel's world position.
        var mapCenterIconWorldPosition = mapWorldPosition - mapAnchoredPosition;
        var mousePositionToMapWorldPositionDelta = mousePositionWorldPoint2 - mapCenterIconWorldPosition;
        // Uses the x scale for both axes when converting the world delta into panel units.
        mousePositionToMapWorldPositionDelta /= mapWorldScale;
        var mousePositionToMapCenterAnchoredPositionDelta =
            mapCenterIconAnchoredPosition + mousePositionToMapWorldPositionDelta;

        var mapWidth = mapRect.width;
        var mapHeight = mapRect.height;
        // Divides by the rect size to get a fraction of the map, which is then scaled by
        // WorldSize. Example: point (600,550), a 1000x1000 rect and WorldSize (4000,4000) give
        // (2400,2200).
        var ratioToMapWidth = mousePositionToMapCenterAnchoredPositionDelta.x / mapWidth;
        var ratioToMapHeight = mousePositionToMapCenterAnchoredPositionDelta.y / mapHeight;

        var mapSize = uiQuestAndMap.WorldSize;
        _uiMapLocationInfoIndicator.SetCoordinates(
            ratioToMapWidth * mapSize.x,
            ratioToMapHeight * mapSize.y);
    }
}
