/*
 * Serializable record holding a named key's current and default Unity KeyCode.
 */
using System;
using UnityEngine;

[Serializable()]
public class KeyAction {
    public string keyName;
    public KeyCode keyCode;
    public KeyCode defaultKeyCode;
}
