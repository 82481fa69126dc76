/*
 * A read-only skills sheet. RefreshPanel reads every skill level from the local player's
 * PlayerSkill and writes each one as plain text into its own legacy UI Text. Nothing updates on
 * its own, so the values shown are those from the last RefreshPanel call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkillsPanel : MonoBehaviour {
  /// <summary>
  /// Each field pairs with the PlayerSkillType of the same name. RefreshPanel writes to every
  /// field, so all of them must be assigned in the inspector.
  /// </summary>
  [SerializeField]
  private Text txtConstitution;

  [SerializeField]
  private Text txtLungCapacity;

  [SerializeField]
  private Text txtSwimming;

  [SerializeField]
  private Text txtRunning;

  [SerializeField]
  private Text txtJumping;

  [SerializeField]
  private Text txtStamina;

  [SerializeField]
  private Text txtScavenging;

  [SerializeField]
  private Text txtTrading;

  [SerializeField]
  private Text txtSurvival;

  [SerializeField]
  private Text txtArchery;

  [SerializeField]
  private Text txtPistol;

  [SerializeField]
  private Text txtShotgun;

  [SerializeField]
  private Text txtSubmachineGun;

  [SerializeField]
  private Text txtRifle;

  [SerializeField]
  private Text txtSniper;

  [SerializeField]
  private Text txtMelee;

  [SerializeField]
  private Text txtExplosives;

  [SerializeField]
  private Text txtArmor;

  /// <summary>
  /// Each line looks up one skill through Global.code.Player, so the player must exist when this
  /// runs; a level of 3 shows as "3". Adding a skill means adding a field above and a matching line
  /// here.
  /// </summary>
  public void RefreshPanel() {
    txtConstitution.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Constitution).ToString();
    txtLungCapacity.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.LungCapacity).ToString();
    txtSwimming.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Swimming).ToString();
    txtRunning.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Running).ToString();
    txtJumping.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Jumping).ToString();
    txtStamina.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Stamina).ToString();
    txtScavenging.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Scavenging).ToString();
    txtTrading.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Trading).ToString();
    txtSurvival.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Survival).ToString();
    // The rows follow the field order above, with one GetSkillLevel call per skill and eighteen in
    // all.
    txtArchery.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Archery).ToString();
    txtPistol.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Pistol).ToString();
    txtShotgun.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Shotgun).ToString();
    txtSubmachineGun.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.SubmachineGun).ToString();
    txtRifle.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Rifle).ToString();
    txtSniper.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Sniper).ToString();
    txtMelee.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Melee).ToString();
    txtExplosives.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Explosives).ToString();
    txtArmor.text = Global.code.Player.PlayerSkill.GetSkillLevel(PlayerSkillType.Armor).ToString();
  }
}
