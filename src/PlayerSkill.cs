/*
 * Keeps a level and an experience counter for each PlayerSkillType. Awake loads them from the
 * serialized skills array into a dictionary so other methods can look entries up by type. The
 * dictionary holds the same entry objects as the array, so a change made through either shows in
 * both. AddSkillExp adds experience and then rechecks every skill for a level-up, and
 * GetSkillLevel reads a level back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 玩家技能：存取每个技能熟练度等级，提供接口增加技能熟练度经验等
/// </summary>
public sealed class PlayerSkill : MonoBehaviour
{
    [Serializable]
    public sealed class PlayerSkillEntry
    {
        public PlayerSkillType skillType;
        public int skillLevel;
        /// <summary>
        /// Progress toward the next level. It is reset to 0 on each level-up, so any excess is
        /// discarded.
        /// </summary>
        public int skillExp;
    }

    /// <summary>
    /// Needs one entry per PlayerSkillType, because a duplicate type makes Add in Awake throw.
    /// </summary>
    [Header("技能点")] [SerializeField] private PlayerSkillEntry[] skills; //玩家每个技能的等级

    private readonly Dictionary<PlayerSkillType, PlayerSkillEntry> _skillDict =
        new Dictionary<PlayerSkillType, PlayerSkillEntry>();

    /// <summary>
    /// The view is read-only, but the entries it returns can still be changed.
    /// </summary>
    public IReadOnlyDictionary<PlayerSkillType, PlayerSkillEntry> SkillDict => _skillDict;

    private void OnValidate()
    {
        var enumValues = (PlayerSkillType[])Enum.GetValues(typeof(PlayerSkillType));
        foreach (var value in enumValues)
        {
            // Only reports missing types; duplicates are not checked here.
            if (!skills.Any(x => x.skillType == value))
            {
                Debug.LogError($"PlayerSkillType {value} is not found in PlayerSkill");
            }
        }
    }

    private void Awake()
    {
        // Clearing first means a rerun rebuilds from the array instead of hitting duplicate keys.
        _skillDict.Clear();
        foreach (var skill in skills)
        {
            _skillDict.Add(skill.skillType, skill);
        }

        var enumValues = (PlayerSkillType[])Enum.GetValues(typeof(PlayerSkillType));
        foreach (PlayerSkillType value in enumValues)
        {
            // A missing type is only logged. Later lookups for it, including those in
            // CalculateSkillLevelUp, throw KeyNotFoundException.
            if (!_skillDict.ContainsKey(value))
            {
                Debug.LogError($"PlayerSkillType {value} is not found in PlayerSkill");
            }
        }
    }

    public void AddSkillExp(PlayerSkillType skillType, int expAmount)
    {
        // No experience is added while the death UI is showing.
        if (Global.code.uiDeath.gameObject.activeSelf) return; //死亡了就别尝试增加
        // expAmount is not checked, so a negative value lowers the counter.
        _skillDict[skillType].skillExp += expAmount;
        // Every skill is rechecked, not just skillType, and each gains at most one level per call
        // however far its experience passes the threshold.
        CalculateSkillLevelUp();
    }

    private void CalculateSkillLevelUp()
    {
        var constitution = _skillDict[PlayerSkillType.Constitution];
        // Experience must exceed 5 + 2×level. At level 0, 6 exp levels up; at level 3, it takes
        // 12.
        if (constitution.skillExp > 5 + constitution.skillLevel * 2)
        {
            constitution.skillExp = 0;
            constitution.skillLevel += 1;
        }

        var lungCapacity = _skillDict[PlayerSkillType.LungCapacity];
        if (lungCapacity.skillExp > 5 + lungCapacity.skillLevel * 2)
        {
            lungCapacity.skillExp = 0;
            lungCapacity.skillLevel += 1;
        }

        var swimming = _skillDict[PlayerSkillType.Swimming];
        if (swimming.skillExp > 5 + swimming.skillLevel * 2)
        {
            swimming.skillExp = 0;
            swimming.skillLevel += 1;
        }

        var running = _skillDict[PlayerSkillType.Running];
        if (running.skillExp > 5 + running.skillLevel * 2)
        {
            running.skillExp = 0;
            running.skillLevel += 1;
        }

        var jumping = _skillDict[PlayerSkillType.Jumping];
        if (jumping.skillExp > 5 + jumping.skillLevel * 2)
        {
            jumping.skillExp = 0;
            jumping.skillLevel += 1;
        }

        var stamina = _skillDict[PlayerSkillType.Stamina];
        if (stamina.skillExp > 5 + stamina.skillLevel * 2)
        {
            stamina.skillExp = 0;
            stamina.skillLevel += 1;
        }

        var scavenging = _skillDict[PlayerSkillType.Scavenging];
        // At scavenging level 2, exp must pass 26, so 27 levels up.
        if (scavenging.skillExp > 20 + scavenging.skillLevel * 3)
        {
            scavenging.skillExp = 0;
            scavenging.skillLevel += 1;
        }

        var trading = _skillDict[PlayerSkillType.Trading];
        // At trading level 1, exp must pass 56.
        if (trading.skillExp > 50 + trading.skillLevel * 6)
        {
            trading.skillExp = 0;
            trading.skillLevel += 1;
        }

        var survival = _skillDict[PlayerSkillType.Survival];
        // At survival level 0, exp must pass 60.
        if (survival.skillExp > 60 + survival.skillLevel * 10)
        {
            survival.skillExp = 0;
            survival.skillLevel += 1;
        }

        var archery = _skillDict[PlayerSkillType.Archery];
        if (archery.skillExp > 5 + archery.skillLevel * 2)
        {
            archery.skillExp = 0;
            archery.skillLevel += 1;
        }

      
        var pistol = _skillDict[PlayerSkillType.Pistol];
        if (pistol.skillExp > 5 + pistol.skillLevel * 2)
        {
            pistol.skillExp = 0;
            pistol.skillLevel += 1;
        }

        var shotgun = _skillDict[PlayerSkillType.Shotgun];
        if (shotgun.skillExp > 5 + shotgun.skillLevel * 2)
        {
            shotgun.skillExp = 0;
            shotgun.skillLevel += 1;
        }

        var submachineGun = _skillDict[PlayerSkillType.SubmachineGun];
        if (submachineGun.skillExp > 5 + submachineGun.skillLevel * 2)
        {
            submachineGun.skillExp = 0;
            submachineGun.skillLevel += 1;
        }

        var rifle = _skillDict[PlayerSkillType.Rifle];
        if (rifle.skillExp > 5 + rifle.skillLevel * 2)
        {
            rifle.skillExp = 0;
            rifle.skillLevel += 1;
        }

        var sniper = _skillDict[PlayerSkillType.Sniper];
        if (sniper.skillExp > 5 + sniper.skillLevel * 2)
        {
            sniper.skillExp = 0;
            sniper.skillLevel += 1;
        }

        var melee = _skillDict[PlayerSkillType.Melee];
        // Melee scales by 1 per level: at level 4, exp must pass 10.
        if (melee.skillExp > 6 + melee.skillLevel)
        {
            melee.skillExp = 0;
            melee.skillLevel += 1;
        }

        var explosives = _skillDict[PlayerSkillType.Explosives];
        if (explosives.skillExp > 5 + explosives.skillLevel * 2)
        {
            explosives.skillExp = 0;
            explosives.skillLevel += 1;
        }

        var armor = _skillDict[PlayerSkillType.Armor];
        if (armor.skillExp > 5 + armor.skillLevel * 2)
        {
            armor.skillExp = 0;
            armor.skillLevel += 1;
        }

        // The clamp runs after all checks. A skill at level 100 that passes its threshold still
        // has its exp reset to 0 while its level stays at 100.
        for (var i = 0; i < skills.Length; i++)
        {
            skills[i].skillLevel = Mathf.Clamp(skills[i].skillLevel, 0, 100);
        }
    }

    /// <summary>
    /// 获取指定技能当前熟练度等级
    /// </summary>
    /// <param name="skillType">技能</param>
    /// <returns>技能等级</returns>
    public int GetSkillLevel(PlayerSkillType skillType)
    {
        // Throws KeyNotFoundException for a type with no entry.
        return _skillDict[skillType].skillLevel;
    }
}
