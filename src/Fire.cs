/*
 * Once a second, starting one second after Start, damages every character within radius of this
 * fire and sets their onFire value to 5. This only happens while HasDamage is set and the object
 * is active.
 */
using UnityEngine;

public sealed class Fire : MonoBehaviour
{
    GameObject go;
    public float radius;
    public float damage;
    public bool HasDamage;

    private void Awake()
    {
        go = gameObject;
    }
    
    private void Start()
    {
        InvokeRepeating(nameof(CS), 1, 1);
    }

    private void CS()
    {
        if (!HasDamage) return;
        if (!go.activeSelf) return;
        foreach (Transform c in WorldScene.code.allCharacters.items)
        {
            // Null entries in the character list are skipped.
            if (c == null)
                continue;
            if ((Vector3.Distance(transform.position, c.position) < radius))
            {
                var cc = c.GetComponent<Character>();
                if (cc)
                {
                    cc.TakeDamage(new DamageInfo(damage, transform, false, null, Vector3.zero));
                    cc.onFire = 5;
                }
            }
        }
    }
}
