/*
 * Links an object to a MainConsole and marks whether it is the engine switch.
 */
using UnityEngine;

public class MainConsolePoint : MonoBehaviour
{
    public MainConsole mainConsole;
    public bool IsEngineSwitch;


}
