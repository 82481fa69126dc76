// Stand-in for QuickOutline (outline highlight asset): a component the game switches on and off; draws nothing. Not the real asset.
using UnityEngine;

public class Outline : MonoBehaviour { }
