/*
 * Holds a player's starting status values in an editor-created asset and defines PlayerStatusData,
 * the serializable form of those values. The asset constructor copies each value one to one,
 * except Air, which has no counterpart in PlayerStatusData.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = nameof(PlayerDefaultStatus),
    menuName = "ScriptableObject/PlayerDefault/Status"
)]
public sealed class PlayerDefaultStatus : ScriptableObject
{
    // Start of PlayerStatus
    [SerializeField, Header("Player Status")] private float health; public float Health => health;
    [SerializeField] private float targetHealth; public float TargetHealth => targetHealth;
    [SerializeField] private float hunger; public float Hunger => hunger;
    [SerializeField] private float thirst; public float Thirst => thirst;
    [SerializeField] private float bodyTemperature; public float BodyTemperature => bodyTemperature;
    [SerializeField] private float targetBodyTemperature; public float TargetBodyTemperature => targetBodyTemperature;
    [SerializeField] private float stamina; public float Stamina => stamina;
    [SerializeField] private float energy; public float Energy => energy;
    [SerializeField] private float wet; public float Wet => wet;
    [SerializeField] private float air; public float Air => air;
    // End of PlayerStatus
}

/// <summary>
/// Fields are public so the serializer can read and write them. A new default added to the asset
/// needs a field here and a line in the constructor to carry it over.
/// </summary>
[System.Serializable]
public sealed class PlayerStatusData
{
    public float health;
    public float targetHealth;
    public float hunger;
    public float thirst;
    public float bodyTemperature;
    public float targetBodyTemperature;
    public float stamina;
    public float energy;
    public float wet;

    public override string ToString()
    {
        return $"Health: {health}, TargetHealth: {targetHealth}, Hunger: {hunger}, Thirst: {thirst}, BodyTemperature: {bodyTemperature}, TargetBodyTemperature: {targetBodyTemperature}, Stamina: {stamina}, Energy: {energy}, Wet: {wet}";
    }

    /// <summary>
    /// Leaves every value at 0 for a serializer to fill.
    /// </summary>
    public PlayerStatusData(){ }
    /// <summary>
    /// The fields are floats, so this is a plain value copy and later changes to the data leave the
    /// asset untouched.
    /// </summary>
    public PlayerStatusData(PlayerDefaultStatus defaultStatus)
    {
        health = defaultStatus.Health;
        targetHealth = defaultStatus.TargetHealth;
        hunger = defaultStatus.Hunger;
        thirst = defaultStatus.Thirst;
        bodyTemperature = defaultStatus.BodyTemperature;
        targetBodyTemperature = defaultStatus.TargetBodyTemperature;
        stamina = defaultStatus.Stamina;
        energy = defaultStatus.Energy;
        wet = defaultStatus.Wet;
    }
}
