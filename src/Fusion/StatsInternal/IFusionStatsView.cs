namespace Fusion.StatsInternal {
  using UnityEngine;

  /// <summary>
  /// Interface for all classes that can present a given NetworkStatsInfo object
  /// </summary>
  public interface IFusionStatsView {
    void Initialize();
    void CalculateLayout();
    void Refresh();

    /// <summary>
    /// Lowercase names match Unity Behaviour members, so a MonoBehaviour fulfils these as is.
    /// </summary>
    bool isActiveAndEnabled { get; }
    Transform transform { get; }
  }
}
