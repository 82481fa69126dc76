using System;
using UnityEngine;

namespace Ballistics
{
    /// <summary>
    /// Stand-in for the Ballistics kit's BulletHandler: holds the shared settings, of which the
    /// game reads the default material for surfaces that have none.
    /// </summary>
    public class BulletHandler : MonoBehaviour
    {
        [Serializable]
        public class Settings
        {
            public BallisticMaterial DefaultBallisticMaterial;
        }

        public Settings settings = new Settings();

        public Settings GetSettings() => settings;
    }
}
