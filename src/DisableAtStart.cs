/*
 * Deactivates every GameObject in m_Objects when the component starts.
 */
using UnityEngine;

public class DisableAtStart : MonoBehaviour
{
	[SerializeField] private GameObject[] m_Objects;
	
	private void Start()
	{
		foreach (var obj in m_Objects)
		{
			obj.SetActive(false);
		}
	}
}
