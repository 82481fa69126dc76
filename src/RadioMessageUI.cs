/*
 * Shows one radio message entry and marks it read once the entry is fully visible. Init fills the
 * texts and the unread marker from the message. Every frame, Update checks whether all four world
 * corners of the message text lie inside the radio panel's content root. On the first frame they
 * do, it sets the message's IsRead flag and invokes onReadEvent.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class RadioMessageUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI tmpSenderName;
    [SerializeField] private TextMeshProUGUI tmpMessage;
    [SerializeField] private TextMeshProUGUI tmpDay;
    [SerializeField] private GameObject notReadIndicator;
    [SerializeField] private UnityEvent onReadEvent;
    /// <summary>
    /// Corner buffers filled by GetWorldCorners every frame and reused rather than allocated anew.
    /// </summary>
    private readonly Vector3[] _messageRectTransformCorners = new Vector3[4];
    private readonly Vector3[] _contentGroupRectTransformCorners = new Vector3[4];
    private RadioMessage _radioMessage;

    public void Init(RadioMessage radioMessage)
    {
        _radioMessage = radioMessage;
        tmpSenderName.text = radioMessage.senderName;
        tmpMessage.text = radioMessage.message;
        tmpDay.text = radioMessage.ReceivedDay.ToString();
        notReadIndicator.SetActive(!radioMessage.IsRead);
    }

    private void Update()
    {
        CheckIfOnScreen();
    }

    private void CheckIfOnScreen()
    {
        // Read messages skip the geometry work, and this early return is also what stops
        // onReadEvent from firing again.
        if (_radioMessage.IsRead) return;

        var contentGroupRectTransform = Global.code.uiRadio.RadioMessageContentRootRectTransform;
        var messageRectTransform = (RectTransform)tmpMessage.transform;

        messageRectTransform.GetWorldCorners(_messageRectTransformCorners);
        contentGroupRectTransform.GetWorldCorners(_contentGroupRectTransformCorners);
        // Corner 0 is the bottom-left corner and corner 2 the top-right, so this rect spans the
        // content root in world units.
        var effectiveContentGroupRect = new Rect(_contentGroupRectTransformCorners[0].x,
            _contentGroupRectTransformCorners[0].y,
            _contentGroupRectTransformCorners[2].x - _contentGroupRectTransformCorners[0].x,
            _contentGroupRectTransformCorners[2].y - _contentGroupRectTransformCorners[0].y);

        // A partly scrolled-out message does not count: a single corner outside the content rect
        // ends the check for this frame.
        foreach (var worldCorner in _messageRectTransformCorners)
        {
            if (!effectiveContentGroupRect.Contains(worldCorner)) return;
        }

        _radioMessage.IsRead = true;
        onReadEvent.Invoke();
    }
}
