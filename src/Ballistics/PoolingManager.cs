/*
 * Keeps inactive objects in queues keyed by the instance ID of the prefab they came from. Get
 * reuses a queued object or instantiates the prefab, then places it and calls ReAwake. Objects
 * come back through AddObject, which parents them under the manager and disables them. Clear and
 * ClearAll destroy queued objects and drop their queues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Ballistics
{
    public class PoolingManager : MonoBehaviour
    {
	    private static PoolingManager _instance;

	    /// <summary>
	    /// Lazy singleton that uses a manager already in the scene, or else creates a GameObject
	    /// named Pool to hold one.
	    /// </summary>
	    public static PoolingManager instance
	    {
		    get
		    {
			    if (_instance == null)
			    {
				    _instance = FindObjectOfType<PoolingManager>();

				    if (_instance == null)
				    {
					    GameObject poolingmanager = new GameObject("Pool");
					    _instance = poolingmanager.AddComponent<PoolingManager>();
				    }
			    }

			    return _instance;
		    }
	    }

	    /// <summary>
	    /// An instance stores its prefab's ID through SetID, so AddObject files it under the same
	    /// key that Get looks up for that prefab.
	    /// </summary>
	    private Dictionary<int, Queue<PoolingObject>> Pool = new Dictionary<int, Queue<PoolingObject>>();
        
        public void AddObject<T> (T prefabInstance) where T : PoolingObject
        {
	        Queue<PoolingObject> objectPool;

	        if (!Pool.TryGetValue(prefabInstance.GetID(), out objectPool))
	        {
		        objectPool = new Queue<PoolingObject>();
		        Pool.Add(prefabInstance.GetID(), objectPool);
	        }
	        
	        objectPool.Enqueue(prefabInstance);

	        prefabInstance.transform.SetParent(transform);
	        prefabInstance.gameObject.SetActive(false);
        }

        public PoolingObject Get(GameObject prefab, Vector3 position, float lifeTime = 2f)
        {
	        Queue<PoolingObject> objectPool;

	        PoolingObject instance = null;

	        if (Pool.TryGetValue(prefab.GetInstanceID(), out objectPool) && objectPool.Count > 0)
	        {
		        instance = objectPool.Dequeue();
		        instance.gameObject.SetActive(true);
	        }
	        else
	        {
		        GameObject instantiateObject = Instantiate(prefab);

		        instance = instantiateObject.GetComponent<PoolingObject>();

		        // A PoolingObject is added when the prefab lacks one, so every returned instance
		        // can be timed and pooled.
		        if (instance == null)
		        {
			        instance = instantiateObject.AddComponent<PoolingObject>();
		        }
		        
		        instance.SetID(prefab);
	        }
	        
            // Undoes the parenting to the manager that AddObject applied when the object was
            // pooled.
            instance.transform.SetParent(null);
            instance.transform.position = position;
            instance.ReAwake(lifeTime);
	        return instance;
        }

        public void ClearAll()
        {
	        // The keys are copied first because Clear removes dictionary entries, which would
	        // break enumeration over Keys.
	        var allPool = new List<int>(Pool.Keys);
	        
	        foreach (int id in allPool)
	        {
		        Clear(id);
	        }
        }

        public void Clear(GameObject prefab)
        {
	        Clear(prefab.GetInstanceID());
        }

        public void Clear(int id)
        {
	        Queue<PoolingObject> objectpool;

	        if (Pool.TryGetValue(id, out objectpool))
	        {
		        // Only queued objects are destroyed; instances handed out by Get are untouched and
		        // recreate the queue when they are added back.
		        while (objectpool.Count > 0)
		        {
			        Destroy(objectpool.Dequeue().gameObject);
		        }
		        
		        Pool.Remove(id);
	        }
        }
    }
}
