/*
 * Handles a world object that tools wear down. Chop subtracts damage when the tool type fits,
 * plays a random chop sound and a hit effect facing the camera, and calls Break at zero health.
 * Break disables the collider and raises a global destroy event. Explode plays break feedback and
 * then either shatters the object or destroys it.
 */
using Ballistics;
using UnityEngine;

public sealed class Breakable : MonoBehaviour, IInteractionIndicator
{
    public Transform fxDestroy;

    public Transform fxCutTree;
    public bool acceptBlade;
    public bool acceptPickaxe;
    public float health = 200;

    public AudioClip sndBreak;
    public AudioClip[] sndChop;

    private void Start()
    {
        if (WorldScene.code) WorldScene.code.worldBreakables.AddIfNotContains(this);
    }

    public void Chop(float damage, Vector3 chopPosition, PlayerMeleeWeaponProcessor processor)
    {
        // Once health is spent, this stops further hits, sounds and a second Break.
        if (health <= 0)
            return;

        var canChop = false;
        if (acceptBlade && processor.isBlade) canChop = true;
        if (acceptPickaxe && processor.isPickaxe) canChop = true;
        // With both flags set, any tool deals damage; otherwise the tool must match a set flag.
        // The sound and effect below play either way.
        if (acceptBlade && acceptPickaxe) canChop = true;

        if (canChop)
            health -= damage;

        if (sndChop.Length != 0)
            PlayAudioAtPos.PlayClipAt(sndChop[Random.Range(0, sndChop.Length)], transform.position);

        var fx = PoolingManager.instance.Get(fxCutTree.gameObject, chopPosition);
        fx.transform.forward = -RPGCamera.code.transform.forward;

        if (GetComponent<FIMSpace.Jiggling.FJiggling_Simple>())
            GetComponent<FIMSpace.Jiggling.FJiggling_Simple>().StartJiggle();

        if (health <= 0) Break();
        StartCoroutine(RPGCamera.code.MeleeHitLeft(3));
    }

    public void Break()
    {
        GetComponent<Collider>().enabled = false;
        Mainframe.code.CreateGlobalEventDestroyWorldObject(transform);
    }

    public void Explode(bool needToExplode)
    {
        if (sndBreak)
            PlayAudioAtPos.PlayClipAt(sndBreak, transform.position);

        if (fxDestroy)
        {
            var fx = PoolingManager.instance.Get(fxDestroy.gameObject, transform.position);
        }

        if (needToExplode)
        {
            var exploderObject = Exploder.Utils.ExploderSingleton.Instance;
            exploderObject.transform.position = transform.position;
            exploderObject.ExplodeObject(gameObject);
        }
        else DestroyEntity();
    }

    private void DestroyEntity()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (WorldScene.code) WorldScene.code.worldBreakables.Remove(this);
    }

    /// <summary>
    /// Each read creates a new indicator instance.
    /// </summary>
    public InteractionIndicator InteractionIndicator => Utility.Instantiate<InteractionIndicator>(RM.code.AxeInteractionIndicator);
}
