/*
 * Objective that completes when its building event channel reports a piece whose BuildingID
 * matches the target building. OnEnableQuestObjective subscribes to that channel and registers a
 * completion listener that unsubscribes again; OnDestroy also unsubscribes. Both display strings
 * take the target building's name as argument 0, refreshed on every read.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Events;
using System.ComponentModel;

namespace QuestSystem
{
    [CreateAssetMenu(fileName = "QuestObjective BuildBuilding", menuName = "ScriptableObject/QuestObjective/BuildBuilding",
        order = 0)]
    public sealed class QuestObjectiveBuildBuilding : QuestObjective
    {
        private string _cachedBuildingName;
        [SerializeField] private LocalizedString localizedDisplayName;
        [SerializeField] private LocalizedString localizedDescription;
        [SerializeField] private BuildingEventChannel buildingEventChannel;
        [SerializeField] private BuildingPiece targetBuilding;

        public override string DisplayName
        {
            get
            {
                if (localizedDisplayName.IsEmpty)
                {
                    return string.Empty;
                }

                RefreshLocalizedDisplay();
                return localizedDisplayName.GetLocalizedString();
            }
        }

        public override string Description
        {
            get
            {
                if (localizedDescription.IsEmpty)
                {
                    return string.Empty;
                }

                RefreshLocalizedDisplay();
                return localizedDescription.GetLocalizedString();
            }
        }

        private void RefreshLocalizedDisplay()
        {
            // Skips the refresh unless the target and both strings are set. In that case the
            // strings are read with whatever arguments they already hold.
            if (!targetBuilding || localizedDisplayName.IsEmpty || localizedDescription.IsEmpty)
            {
                return;
            }

            //为了正确传递动态参数需要手动传入目标建筑名字
            _cachedBuildingName = targetBuilding.DisplayName;

            // An argument array is created only when none exists; otherwise slot 0 is overwritten
            // and any other arguments are kept.
            if (localizedDisplayName.Arguments == null || localizedDisplayName.Arguments.Count == 0)
            {
                localizedDisplayName.Arguments = new object[] { _cachedBuildingName };
            }

            localizedDisplayName.Arguments[0] = _cachedBuildingName;
            // RefreshString re-evaluates the text with the new argument so the following read
            // returns the current name.
            localizedDisplayName.RefreshString();


            if (localizedDescription.Arguments == null || localizedDescription.Arguments.Count == 0)
            {
                localizedDescription.Arguments = new object[] { _cachedBuildingName };
            }

            localizedDescription.Arguments[0] = _cachedBuildingName;
            localizedDescription.RefreshString();
        }

        private void OnValidate()
        {
        }

        private void OnEnable()
        {
        }

        private void OnDestroy()
        {
            buildingEventChannel.OnBuildBuilding -= OnBuildBuilding;
        }

        public override Vector3? Position
        {
            get => null;
            set { }
        }

        private void OnBuildBuilding(BuildingPiece piece)
        {
            if (!piece)
            {
                return;
            }

            // Compares by BuildingID rather than by reference, so any placed instance of the
            // target building type counts.
            if (piece.BuildingID != targetBuilding.BuildingID)
            {
                return;
            }

            Status = QuestObjectiveStatus.Completed;
        }

        public override void OnEnableQuestObjective()
        {
            // Removing first keeps a single channel subscription even if this runs more than once,
            // since removing an absent handler does nothing.
            buildingEventChannel.OnBuildBuilding -= OnBuildBuilding;
            buildingEventChannel.OnBuildBuilding += OnBuildBuilding;
            
            // Unsubscribes once the objective completes, so later builds cannot set its status
            // again.
            onQuestObjectiveCompletedActions.AddListener(() => 
            {
                buildingEventChannel.OnBuildBuilding -= OnBuildBuilding;
            });
        }
    }
}
