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
        public int skillExp;
    }

    [Header("技能点")] [SerializeField] private PlayerSkillEntry[] skills; //玩家每个技能的等级

    private readonly Dictionary<PlayerSkillType, PlayerSkillEntry> _skillDict =
        new Dictionary<PlayerSkillType, PlayerSkillEntry>();

    public IReadOnlyDictionary<PlayerSkillType, PlayerSkillEntry> SkillDict => _skillDict;

    private void OnValidate()
    {
        var enumValues = (PlayerSkillType[])Enum.GetValues(typeof(PlayerSkillType));
        foreach (var value in enumValues)
        {
            if (!skills.Any(x => x.skillType == value))
            {
                Debug.LogError($"PlayerSkillType {value} is not found in PlayerSkill");
            }
        }
    }

    private void Awake()
    {
        _skillDict.Clear();
        foreach (var skill in skills)
        {
            // Add throws on a duplicate skill type, so each type may appear only once in skills.
            _skillDict.Add(skill.skillType, skill);
        }

        var enumValues = (PlayerSkillType[])Enum.GetValues(typeof(PlayerSkillType));
        foreach (PlayerSkillType value in enumValues)
        {
            // Missing types are only logged; the dictionary lookups below and GetSkillLevel throw
            // for them.
            if (!_skillDict.ContainsKey(value))
            {
                Debug.LogError($"PlayerSkillType {value} is not found in PlayerSkill");
            }
        }
    }

    public void AddSkillExp(PlayerSkillType skillType, int expAmount)
    {
        // No experience is taken while the death screen is shown.
        if (Global.code.uiDeath.gameObject.activeSelf) return; //死亡了就别尝试增加
        _skillDict[skillType].skillExp += expAmount;
        CalculateSkillLevelUp();
    }

    private void CalculateSkillLevelUp()
    {
        var skill = _skillDict[PlayerSkillType.Constitution];
        // Level goes up by at most one per call and leftover experience is discarded; at level 3
        // more than 11 experience is needed.
        if (skill.skillExp > 5 + skill.skillLevel * 2)
        {
            skill.skillExp = 0;
            skill.skillLevel += 1;
        }

        var skill1 = _skillDict[PlayerSkillType.LungCapacity];
        if (skill1.skillExp > 5 + skill1.skillLevel * 2)
        {
            skill1.skillExp = 0;
            skill1.skillLevel += 1;
        }

        var skill23 = _skillDict[PlayerSkillType.Swimming];
        if (skill23.skillExp > 5 + skill23.skillLevel * 2)
        {
            skill23.skillExp = 0;
            skill23.skillLevel += 1;
        }

        var skill2 = _skillDict[PlayerSkillType.Running];
        if (skill2.skillExp > 5 + skill2.skillLevel * 2)
        {
            skill2.skillExp = 0;
            skill2.skillLevel += 1;
        }

        var skill3 = _skillDict[PlayerSkillType.Jumping];
        if (skill3.skillExp > 5 + skill3.skillLevel * 2)
        {
            skill3.skillExp = 0;
            skill3.skillLevel += 1;
        }

        var skill6 = _skillDict[PlayerSkillType.Stamina];
        if (skill6.skillExp > 5 + skill6.skillLevel * 2)
        {
            skill6.skillExp = 0;
            skill6.skillLevel += 1;
        }

        var skill12 = _skillDict[PlayerSkillType.Scavenging];
        // Scavenging needs more than 20 plus 3 per level: at level 0, 21 experience.
        if (skill12.skillExp > 20 + skill12.skillLevel * 3)
        {
            skill12.skillExp = 0;
            skill12.skillLevel += 1;
        }

        var skill4 = _skillDict[PlayerSkillType.Trading];
        // Trading needs more than 50 plus 6 per level: at level 2, 63 experience.
        if (skill4.skillExp > 50 + skill4.skillLevel * 6)
        {
            skill4.skillExp = 0;
            skill4.skillLevel += 1;
        }

        var skill5 = _skillDict[PlayerSkillType.Survival];
        // Survival needs more than 60 plus 10 per level: at level 1, 71 experience.
        if (skill5.skillExp > 60 + skill5.skillLevel * 10)
        {
            skill5.skillExp = 0;
            skill5.skillLevel += 1;
        }

        var skill13 = _skillDict[PlayerSkillType.Archery];
        if (skill13.skillExp > 5 + skill13.skillLevel * 2)
        {
            skill13.skillExp = 0;
            skill13.skillLevel += 1;
        }

      
        var skill24 = _skillDict[PlayerSkillType.Pistol];
        if (skill24.skillExp > 5 + skill24.skillLevel * 2)
        {
            skill24.skillExp = 0;
            skill24.skillLevel += 1;
        }

        var skill25 = _skillDict[PlayerSkillType.Shotgun];
        if (skill25.skillExp > 5 + skill25.skillLevel * 2)
        {
            skill25.skillExp = 0;
            skill25.skillLevel += 1;
        }

        var skill26 = _skillDict[PlayerSkillType.SubmachineGun];
        if (skill26.skillExp > 5 + skill26.skillLevel * 2)
        {
            skill26.skillExp = 0;
            skill26.skillLevel += 1;
        }

        var skill27 = _skillDict[PlayerSkillType.Rifle];
        if (skill27.skillExp > 5 + skill27.skillLevel * 2)
        {
            skill27.skillExp = 0;
            skill27.skillLevel += 1;
        }

        var skill28 = _skillDict[PlayerSkillType.Sniper];
        if (skill28.skillExp > 5 + skill28.skillLevel * 2)
        {
            skill28.skillExp = 0;
            skill28.skillLevel += 1;
        }

        var skill29 = _skillDict[PlayerSkillType.Melee];
        // Melee grows by 1 per level instead of 2: at level 4, 11 experience.
        if (skill29.skillExp > 6 + skill29.skillLevel)
        {
            skill29.skillExp = 0;
            skill29.skillLevel += 1;
        }

        var skill30 = _skillDict[PlayerSkillType.Explosives];
        if (skill30.skillExp > 5 + skill30.skillLevel * 2)
        {
            skill30.skillExp = 0;
            skill30.skillLevel += 1;
        }

        var skill31 = _skillDict[PlayerSkillType.Armor];
        if (skill31.skillExp > 5 + skill31.skillLevel * 2)
        {
            skill31.skillExp = 0;
            skill31.skillLevel += 1;
        }

        for (var i = 0; i < skills.Length; i++)
        {
            // Levels are kept between 0 and 100 after the rises above.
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
        // Throws KeyNotFoundException when the type is absent from skills.
        return _skillDict[skillType].skillLevel;
    }
}
