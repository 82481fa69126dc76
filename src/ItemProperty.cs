/*
 * Boxed item property value that holds an int or a string. It offers implicit conversions in both
 * directions and stores bools as 1 or 0. ItemPropertyNetworkStruct is the networked form, which
 * carries only int values.
 */
using Fusion;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;

[Serializable]
public sealed class ItemProperty
{
	[SerializeField]
	private object value;

	public ItemProperty()
	{

	}

	public ItemProperty(object value)
	{
		this.value = value;
	}

	public object PropertyValue => value;

	/// <summary>
	/// Throws NullReferenceException when the parameterless constructor has left value null.
	/// </summary>
	public Type PropertyType => value.GetType();

	public bool IsInt => value is int;

    /// <summary>
    /// Reading the wrong type through any implicit conversion throws InvalidCastException, for
    /// example a string property read as an int.
    /// </summary>
    public static implicit operator int(ItemProperty itemProperty)
    {
        if (itemProperty.value is int val)
        {
            return val;
        }
        throw new InvalidCastException();
    }

	public static implicit operator ItemProperty(int v)
	{
		return new ItemProperty { value = v };
	}

	public bool IsString => value is string;

	public static implicit operator string(ItemProperty itemProperty)
	{
		if (itemProperty.value is string val)
		{
			return val;
		}
		throw new InvalidCastException();
	}

	public static implicit operator ItemProperty(string v)
	{
		return new ItemProperty { value = v };
	}

	public static implicit operator ItemProperty(bool b)
	{
		return new ItemProperty { value = b ? 1 : 0 };
	}

	public void Set(bool b)
	{
        value = b ? 1 : 0;
	}

	/// <summary>
	/// Any nonzero int reads as true, so a property set to 5 is true.
	/// </summary>
	public static implicit operator bool(ItemProperty itemProperty)
	{
		if (itemProperty.value is int val)
		{
			return val != 0;
		}
		throw new InvalidCastException();
	}

	/// <summary>
	/// Bools are rejected both here and by Convert, which throws ArgumentException for anything
	/// other than an int or a string.
	/// </summary>
	public static bool Support(object obj)
	{
		return obj is int || obj is string;
    }

	public static ItemProperty Convert(object obj)
	{
		if(obj is int val)
		{
			return val;
		}
		else if(obj is string val2)
		{
			return val2;
		}
        throw new ArgumentException("Invalid Object type, not supported.");
	}
}

[Serializable]
public struct ItemPropertyNetworkStruct : INetworkStruct
{
	[Networked]
	public bool IsInt { get; set; }
	public int intValue { get; set; }

	/// <summary>
	/// Non-int properties, strings included, arrive as IsInt false with intValue 0.
	/// </summary>
	public ItemPropertyNetworkStruct(ItemProperty itemProperty)
	{
		IsInt = false;
		intValue = 0;
		if(itemProperty.IsInt)
		{
			IsInt = true;
			intValue = itemProperty;
		}
	}
}
