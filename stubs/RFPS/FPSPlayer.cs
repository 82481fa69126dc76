// Stand-in for the Realistic FPS Prefab kit's player classes (FPSPlayer, FPSRigidBodyWalker, MouseLook) with the members the game added (static code, SwimmerMove, stopOnTheBuilding, SetDirction/ResetDirtion...). Plain: holds state, walks the player by the game's move input at walking or sprinting speed (no physics), and turns the view by the mouse. Not the real kit.
using System;
using UnityEngine;

public class FPSPlayer : MonoBehaviour
{
    public static FPSPlayer code;

    public Transform myTransform;
    public Transform footLocator;
    public FPSRigidBodyWalker FPSWalkerComponent;
    public MouseLook MouseLookComponent;
    public GameObject seaWaterModel;
    public bool SwimmerMove;
    public bool zoomed;
    public bool dead;

    void Awake()
    {
        code = this;
        myTransform = transform;
        if (footLocator == null) footLocator = transform;
        if (FPSWalkerComponent == null) FPSWalkerComponent = GetComponent<FPSRigidBodyWalker>();
        if (MouseLookComponent == null) MouseLookComponent = GetComponentInChildren<MouseLook>();
    }

    public void Die()
    {
        dead = true;
        zoomed = false;
        SwimmerMove = false;
        if (FPSWalkerComponent) FPSWalkerComponent.enabled = false;
        if (MouseLookComponent) MouseLookComponent.enabled = false;
    }

    public void Revive()
    {
        dead = false;
        if (FPSWalkerComponent) FPSWalkerComponent.enabled = true;
        if (MouseLookComponent) MouseLookComponent.enabled = true;
    }
}

public class FPSRigidBodyWalker : MonoBehaviour
{
    public static FPSRigidBodyWalker code;

    public float walkSpeed = 4f, sprintSpeed = 6f, jumpSpeed = 1f, swimSpeed = 3f;
    public float eyeHeight = 1.6f;
    public bool isUnderWater, isInWater, isFloating, isSwimming;
    public bool crouched, climbing, sprintActive;
    public bool isGrounded = true;
    public bool stopOnTheBuilding;
    public Vector3 SwimmerShowFoece;
    public CharacterController characterController;
    // The move input (x right, y forward) that the walker reads: the kit reads the game's input manager; the host points it there.
    public static Func<Vector2> MoveInput;

    void Awake()
    {
        code = this;
        if (characterController == null) characterController = GetComponent<CharacterController>();
    }

    // Water state from the height against the sea surface (y = 0): feet in water, or eyes under it.
    void Update()
    {
        var y = transform.position.y;
        isInWater = y < 0f;
        isUnderWater = y + eyeHeight < 0f;
        isSwimming = isInWater && y + eyeHeight * 0.5f < 0f;
        isFloating = isSwimming && !isUnderWater;
        isGrounded = !isSwimming;
        if (!isSwimming) SwimmerShowFoece = Vector3.zero;
        else if (FPSPlayer.code && FPSPlayer.code.SwimmerMove) SwimmerShowFoece = transform.forward * swimSpeed;
        var move = MoveInput?.Invoke() ?? Vector2.zero;
        // The kit moves the player through its character controller, which a seat or a vehicle switches off.
        if (move != Vector2.zero && (characterController == null || characterController.enabled))
        {
            var speed = isSwimming ? swimSpeed : sprintActive ? sprintSpeed : walkSpeed;
            transform.position += (transform.right * move.x + transform.forward * move.y).normalized * speed * Time.deltaTime;
        }
    }
}

public class MouseLook : MonoBehaviour
{
    public Quaternion lookBase = Quaternion.identity;
    public bool directionSet;
    // Degrees of turn for a unit of mouse movement.
    public float sensitivity = 1f;
    float yaw, pitch;

    // Each frame the view is set from the look so far plus the mouse's movement ("Mouse X" right, "Mouse Y" up), so a
    // shake of the camera lasts one frame. Looking freely, the mouse turns the body (the camera's parent) round.
    void Update()
    {
        var x = Input.GetAxisRaw("Mouse X") * sensitivity;
        pitch = Mathf.Clamp(pitch + Input.GetAxisRaw("Mouse Y") * sensitivity, -89f, 89f);
        if (directionSet || transform.parent == null) yaw += x;
        else transform.parent.Rotate(0f, x, 0f);
        transform.localRotation = lookBase * Quaternion.Euler(-pitch, yaw, 0f);
    }

    // Takes the camera's current facing as the base of looking (used when the player takes a seat or vehicle).
    public void SetDirction()
    {
        lookBase = transform.localRotation;
        yaw = pitch = 0f;
        directionSet = true;
    }

    // Back to free looking from the body.
    public void ResetDirtion()
    {
        lookBase = Quaternion.identity;
        yaw = pitch = 0f;
        directionSet = false;
    }
}
