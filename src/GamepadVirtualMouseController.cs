using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// The on-screen cursor a gamepad drives (through the VirtualMouseInput beside it); UI code reads
/// its position and puts it back where it was when a panel reopens.
/// </summary>
[RequireComponent(typeof(VirtualMouseInput))]
public class GamepadVirtualMouseController : MonoBehaviour
{
    private VirtualMouseInput _virtualMouseInput;

    public Mouse VirtualMouse => _virtualMouseInput.virtualMouse;

    private void Awake()
    {
        _virtualMouseInput = GetComponent<VirtualMouseInput>();
    }

    public void ChangeVirtualMousePosition(Vector2 position)
    {
        if (VirtualMouse == null) return;
        VirtualMouse.position.HostSet(position);
        if (_virtualMouseInput.cursorTransform)
            _virtualMouseInput.cursorTransform.anchoredPosition = position;
    }
}
