using UnityEngine;

namespace UltimateSurvival
{
    /// <summary>
    /// Stand-in for UltimateSurvival's PlayerEventHandler: the building events the BuildController
    /// answers. Lives in src because it carries the project's BuildingPiece; Value and Attempt are
    /// in stubs/UltimateSurvival.
    /// </summary>
    public class PlayerEventHandler : MonoBehaviour
    {
        public Value<BuildingPiece> SelectedBuildable = new Value<BuildingPiece>(null);
        public Attempt PlaceObject = new Attempt();
        public Attempt<float> RotateObject = new Attempt<float>();
        public Value<bool> CanShowObjectPreview = new Value<bool>(true);
        public Value<bool> ViewLocked = new Value<bool>(false);
    }
}
