/*
 * Trigger hitbox for the player's melee weapon. It starts inactive and ignores the player's own
 * colliders. On touching a target it applies the first matching effect among body-part damage,
 * chopping, scavenging or breaking, then switches itself off until it is activated again.
 */
using UnityEngine;

public class PlayerMeleeWeaponProcessor : MonoBehaviour
{
    public bool isBlade;
    public bool isPickaxe;

    public Transform fxSpawnerPoiont;

    RaycastHit[] hits;

    LayerMask layerMask;

    void Start()
    {
        gameObject.SetActive(false);
        Invoke("Initiate", 0.1f);

        layerMask = (1 << LayerMask.NameToLayer("Water")) | (1 << LayerMask.NameToLayer("Water Build Plane"));
        layerMask = ~layerMask;
    }

    void Initiate()
    {
        Collider col = GetComponent<Collider>();
        Collider[] cols = Global.code.Player.playerDummy.GetComponentsInChildren<Collider>();

        foreach (Collider col2 in cols)
        {
            // Without this, the hitbox would register hits against the player's own body.
            Physics.IgnoreCollision(col, col2);
        }
    }
   
    

    public void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.TryGetComponent<DamageableBodyPart>(out DamageableBodyPart enemy))
        {
            // MeleeAttackPoint scales damage as a fraction: weapon damage 20 with 0.5 gives 20 *
            // 1.5 = 30.
            enemy.ApplyDamage(new DamageInfo(Global.code.Player.weaponInHand.damage * (1 + Global.code.Player.MeleeAttackPoint), Global.code.Player.transform, true, null, fxSpawnerPoiont.position));
            HitEffect();
        }
        else if (col.gameObject.TryGetComponent<Choppable>(out Choppable chpObj))
        {
            chpObj.Chop(fxSpawnerPoiont.position, this, Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer.PlayerId);
            HitEffect();
        }
        else if (col.gameObject.TryGetComponent<Scavengeable>(out Scavengeable scv))
        {
            scv.Chop(fxSpawnerPoiont.position, this);
            HitEffect();
        }
        else if (col.gameObject.TryGetComponent<Breakable>(out Breakable brk))
        {
            brk.Chop(Global.code.Player.weaponInHand.damage * (1 + Global.code.Player.MeleeAttackPoint), fxSpawnerPoiont.position,this);
            HitEffect();
        }
       
    }

    /// <summary>
    /// Deactivating after one hit means each activation can strike only one target.
    /// </summary>
    void HitEffect()
    {
        if(Mainframe.code.SettingManager.EnableCameraShake)
        {
            RPGCamera.code.HitScreenEffect(30);
        }
        gameObject.SetActive(false);
    }
}
