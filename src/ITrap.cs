/*
 * A trap contract exposing triggered state, the items a reset requires, and trigger and reset
 * calls.
 */
using System.Collections.Generic;

public interface ITrap
{
	bool IsTriggered { get; }

	IReadOnlyList<ItemEntry> ResetTrapRequiredItems { get; }

	void TriggerTrap();

	void ResetTrap();
}
