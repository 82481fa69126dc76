/*
 * A drop target contract whose TryDropItem returns true, false or null.
 */
using UnityEngine;

public interface IDropItemHandler
{
	GameObject GameObject { get; }

	bool? TryDropItem(Item draggingItem);
}
