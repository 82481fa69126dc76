/*
 * Buff holds a timed set of stat bonuses as inspector data, and BuffInstance copies one into a
 * component attached to the player, removing it when time runs out. InitBuff must run first: it
 * copies every value, resets the timer, adds the instance to the player's Buffs list once and
 * places it at the player's origin. When the name is set it also shows a hint. Update then adds
 * frame time, and once Countdown is reached it takes the instance out of the list and destroys the
 * hint and its own object.
 */
using Fusion;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
[System.Serializable]
public class Buff
{
    [Header("需要配置的参数")]
    public float Countdown;                 //Buff的总时间
    public LocalizedString localizedItemName;  //Buff的名字
    public float AdditionalEnergy;              //额外精力
    public float AdditionalAir;                 //额外氧气
    public float AdditionalMaxHealth;           //额外血量
    public float AdditionalHealthRecoveryRate;  //额外血量恢复速率
    public float AdditionalStaminaRecoveryRate; //额外耐力恢复
    public float AdditionalMeleeAttackPoint;    //额外物理攻击力
    public float AdditionalDefence;             //额外防御力
    public float AdditionalSwimSpped;           //额外游泳速度
    public float AdditionalWalkSpped;           //额外行走速度
    public float AdditionalFoodConsumtionRate;  //额外食物消耗速率
    public float AdditionalEnergyConsumptionRate;//额外能量消耗速率
    public float AdditionalAirConsumtionRate;   //额外氧气消耗速率
}
public class BuffInstance : MonoBehaviour
{
    [Header("需要配置的参数")]
    public float Countdown;                 //Buff的总时间
    public LocalizedString localizedItemName;  //Buff的名字
    public float AdditionalEnergy;              //额外精力
    public float AdditionalAir;                 //额外氧气
    public float AdditionalMaxHealth;           //额外血量
    public float AdditionalHealthRecoveryRate;  //额外血量恢复速率
    public float AdditionalStaminaRecoveryRate; //额外耐力恢复
    public float AdditionalMeleeAttackPoint;    //额外物理攻击力
    public float AdditionalDefence;             //额外防御力
    public float AdditionalSwimSpped;           //额外游泳速度
    public float AdditionalWalkSpped;           //额外行走速度
    public float AdditionalFoodConsumtionRate;  //额外食物消耗速率
    public float AdditionalEnergyConsumptionRate;//额外能量消耗速率
    public float AdditionalAirConsumtionRate;   //额外氧气消耗速率


    public float timer;

    /// <summary>
    /// Stays false until InitBuff, so an instance that was never initialised does nothing in Update
    /// and never expires on its own.
    /// </summary>
    bool StartWorking;

    GameObject BuffHint;
    public void InitBuff(Buff buff)
    {
        

        Countdown = buff.Countdown;
        localizedItemName = buff.localizedItemName;
        AdditionalEnergy = buff.AdditionalEnergy;
        AdditionalAir = buff.AdditionalAir;
        AdditionalMaxHealth = buff.AdditionalMaxHealth;
        AdditionalHealthRecoveryRate = buff.AdditionalHealthRecoveryRate;
        AdditionalStaminaRecoveryRate = buff.AdditionalStaminaRecoveryRate;
        AdditionalMeleeAttackPoint = buff.AdditionalMeleeAttackPoint;
        AdditionalDefence = buff.AdditionalDefence;
        AdditionalSwimSpped = buff.AdditionalSwimSpped;
        AdditionalWalkSpped = buff.AdditionalWalkSpped;
        AdditionalFoodConsumtionRate = buff.AdditionalFoodConsumtionRate;
        AdditionalEnergyConsumptionRate = buff.AdditionalEnergyConsumptionRate;
        AdditionalAirConsumtionRate = buff.AdditionalAirConsumtionRate;


        timer = 0;
        StartWorking = true;

        // The Contains check keeps a second InitBuff on the same instance from listing it twice;
        // the timer still restarts.
        if(!Global.code.Player.Buffs.Contains(this))
        {
            Global.code.Player.Buffs.Add(this);
        }

        transform.SetParent(Global.code.Player.transform);
        transform.localPosition = Vector3.zero;

        Debug.Log("InitBuff 11");

        // No hint is made for a buff with an empty name, so on expiry only the list entry and the
        // object are cleaned up.
        if(!localizedItemName.IsEmpty)
        {
            Debug.Log("InitBuff 222");

            BuffHint = Global.code.uiCombat.AddBuffHint(localizedItemName.GetLocalizedString(LocalizationSettings.SelectedLocale),null,RM.code.sndAddWishlist);
        }

    }

    // Update is called once per frame
    public virtual void Update()
    {
        if(StartWorking)
        {
            timer += Time.deltaTime;
            // A Countdown of zero or less ends the buff on the first frame after InitBuff.
            if(timer>=Countdown)
            {
                if(Global.code.Player.Buffs.Contains(this))
                {
                    Global.code.Player.Buffs.Remove(this);
                }

                if(BuffHint)
                {
                    Destroy(BuffHint.gameObject);
                }
                
                Destroy(gameObject);
            }
        }
    }

    
}
