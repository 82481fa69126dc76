// Stand-in for FIMSpace Jiggling (scale wobble asset): a short decaying scale wobble around a rest scale. Not the real asset.
using UnityEngine;

namespace FIMSpace.Jiggling
{
    public class FJiggling_Simple : MonoBehaviour
    {
        public float JiggleDuration = 0.5f;
        public float JiggleAmount = 0.1f;
        Vector3 restScale;
        float jiggleLeft;
        bool hasRest;

        // Takes the current scale as the one to wobble around.
        public void SetScale()
        {
            restScale = transform.localScale;
            hasRest = true;
        }

        public void StartJiggle()
        {
            if (!hasRest) SetScale();
            jiggleLeft = JiggleDuration;
        }

        void Update()
        {
            if (jiggleLeft <= 0f) return;
            jiggleLeft -= Time.deltaTime;
            if (jiggleLeft <= 0f) { transform.localScale = restScale; return; }
            var k = jiggleLeft / JiggleDuration;
            transform.localScale = restScale * (1f + JiggleAmount * k * Mathf.Sin(k * 20f));
        }
    }
}
