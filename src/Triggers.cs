/*
 * Eight lowercase trigger kinds with implicit values 0 to 7.
 */
using UnityEngine;

public enum Triggers
{
	start,
	active,
	inactive,
	click,
	enter,
	exit,
	interact,
	range
}
