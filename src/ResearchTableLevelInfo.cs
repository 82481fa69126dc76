/*
 * A serializable wrapper around one list of crafting item requirements.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct ResearchTableLevelInfo
{
	public List<CraftingItemRequirement> NeedMaterials;
}
