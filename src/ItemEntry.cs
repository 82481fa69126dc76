/*
 * Serializable pairing of an item and an amount; Unity serializes the private fields, and the
 * init-only properties fix the values after construction.
 */
using System;
using UnityEngine;

[Serializable]
public sealed record ItemEntry
{
	[SerializeField]
	private Item item;

	[SerializeField]
	private int amount;

	public Item Item
	{
		get { return item; }
		init { item = value; }
	}
	
	public int Amount
	{
		get { return amount; }
		init { amount     = value; }
	}

	public ItemEntry(Item item, int amount)
	{
		Item = item;
		Amount   = amount;
	}
}
