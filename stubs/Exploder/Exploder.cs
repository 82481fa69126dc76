// Stand-in for Exploder (mesh destruction asset): "exploding" an object just deactivates it. Not the real asset.
using UnityEngine;

namespace Exploder
{
    public class ExploderObject : MonoBehaviour
    {
        public void ExplodeObject(GameObject obj)
        {
            if (obj != null) obj.SetActive(false);
        }
    }
}

namespace Exploder.Utils
{
    public static class ExploderSingleton
    {
        static ExploderObject instance;

        public static ExploderObject Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("Exploder").AddComponent<ExploderObject>();
                return instance;
            }
        }
    }
}
