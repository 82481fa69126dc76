/*
 * Chooses between connect and disconnect prompts for a wire component. It hides both when a
 * generator is present and connections have reached maxConnections.
 */
using UnityEngine;

public class WireIndicator : InteractionIndicator
{
    [Header("和电器交互")] public GameObject WirePenal;

    public GameObject ConnectGroup;

    public GameObject DisconnectGroup;

    /// <summary>
    /// Kept between refreshes. When there are connections and a generator is present, neither
    /// branch changes it, so the last value stays.
    /// </summary>
    private bool connect;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var wireComponent = interaction.root.GetComponent<WireComponent>();
        if (wireComponent.connections.Count > 0)
        {
            // ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
            if (!wireComponent.M_ElectricGenerator)
            {
                connect = false;
            }
        }
        else
        {
            connect = true;
        }

        ConnectGroup.SetActive(connect);
        DisconnectGroup.SetActive(!connect);

        // ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (wireComponent.M_ElectricGenerator && wireComponent.connections.Count >= wireComponent.maxConnections)
        {
            ConnectGroup.SetActive(false);
            DisconnectGroup.SetActive(false);
        }
    }
}
