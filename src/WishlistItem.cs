/*
 * Serializable entry holding a craftable, a research flag and an Id.
 */
using System;

[Serializable]
public class WishlistItem
{
    public Craftable craftable;
    public bool isResearchItem = false;
    public int Id = 0;
}
