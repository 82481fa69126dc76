/*
 * Extension helpers for Unity transforms, lists, arrays, textures and ScriptableObjects. They
 * destroy children or listed objects, zero local position and rotation, copy assets, switch a
 * Rigidbody between held and loose physics, shuffle and prune lists, and check array indices. The
 * methods keep no state and work independently, except that InitAsInventoryItem calls
 * ResetLocalPosition first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
public static class ExtensionMethods
{

	public static void DestroyAllChildren(this Transform t)
	{
		// Destroy is deferred to the end of the frame, so the children stay in the hierarchy while
		// this loop enumerates them.
		foreach (Transform item in t)
		{
			if (item && item.gameObject)
			{
				GameObject.Destroy(item.gameObject);

			}
		}
	}


	public static void ResetLocalPosition(this Transform t)
	{
		t.localPosition = Vector3.zero;
	}


	public static void ResetTransformExceptScale(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
	}


	public static T Clone<T>(this T scriptableObject) where T : ScriptableObject
	{
		if (scriptableObject == null)
		{
			Debug.LogError(string.Format("ScriptableObject was null. Returning default {0} object.", (typeof(T))));
			return (T)ScriptableObject.CreateInstance(typeof(T));
		}

		T instance = UnityEngine.Object.Instantiate(scriptableObject);
		// Instantiate gives the copy a "(Clone)" suffix, so the source name is copied back.
		instance.name = scriptableObject.name;
		return instance;
	}


	public static void InitAsInventoryItem(this Transform t)
	{
		t.ResetLocalPosition();

		Rigidbody rb;
		if (!t.TryGetComponent<Rigidbody>(out rb))
		{
			// Without a Rigidbody, only the local position reset applies.
			return;
		}

		rb.isKinematic = true;
		rb.useGravity = false;
		rb.detectCollisions = false;
	}


	public static void InitAsWorldItem(this Transform t)
	{
		Rigidbody rb;
		if (!t.TryGetComponent<Rigidbody>(out rb))
		{
			return;
		}

		rb.isKinematic = false;
		rb.useGravity = true;
		rb.detectCollisions = true;
	}


	public static void Shuffle<T>(this IList<T> list)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			// The integer Range excludes its upper bound, so k falls in 0..n; for three items n
			// goes 2 then 1, a Fisher-Yates shuffle.
			int k = UnityEngine.Random.Range(0, n+1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	
	public static void AddIfNotContains<T>(this List<T> list, T item)
	{
		if (!list.Contains(item))
			list.Add(item);
	}



	public static void DestroyAllGameObject(this List<Transform> list)
	{
		foreach (Transform go in list)
		{
			if (go)
				GameObject.Destroy(go.gameObject);
		}
	}
	public static void DestroyAllGameObject(this List<GameObject> list)
	{
		foreach (GameObject go in list)
		{
			if (go)
				GameObject.Destroy(go.gameObject);
		}
	}


	public static void RemoveNullIndex(this List<Transform> list)
	{
		for (int idx = 0; idx < list.Count; ++idx)
		{
			// Unity's bool conversion treats destroyed objects as null, so those entries are
			// removed too.
			if (!list[idx]) // If it is not valid,
			{
				list.RemoveAt(idx); // Remove it from the list
				--idx; // Decrement the index, since the Count has changed.
			}
		}
	}


	public static Sprite ConvertToSprite(this Texture2D texture)
	{
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
	}


	public static bool IsIndexValid<T>(this T[] array, int index)
	{
		return array != null && array.Length > 0 && index >= 0 && index < array.Length;
	}
}
