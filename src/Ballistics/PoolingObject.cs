/*
 * Pooled component that stores its prefab's ID. On ReAwake it plays an optional RandomSound and
 * schedules Deactivate, which returns it to the manager.
 */
using UnityEngine;

namespace Ballistics
{
	public class PoolingObject : MonoBehaviour
	{
		private int parentID;

		private PoolingManager poolingManager;

		private RandomSound randomSound;
		
		private void Awake()
		{
			randomSound = GetComponent<RandomSound>();
		}

		public void SetID(GameObject parent)
		{
			parentID = parent.GetInstanceID();
		}
		
		public int GetID()
		{
			return parentID;
		}
		
		public virtual void Deactivate()
		{
			if (!poolingManager)
			{
				poolingManager = PoolingManager.instance;
			}
			
			poolingManager.AddObject(this);
		}
		
		public virtual void ReAwake(float lifeTime)
		{
			if (randomSound)
			{
				randomSound.Do();
			}
			
			// Invoke looks up the method by this string, so it must match Deactivate's name.
			Invoke("Deactivate", lifeTime);
		}
    }
}
