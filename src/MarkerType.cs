/*
 * Six map marker kinds with implicit values 0 to 5.
 */
using UnityEngine;

public enum MarkerType
{
	Buoy,
	Boat,
	DeathBox,
	Storage,
	Flag,
	Fishnet
}
