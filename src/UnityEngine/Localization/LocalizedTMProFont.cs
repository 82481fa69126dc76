using System;
using TMPro;

namespace UnityEngine.Localization
{
    /// <summary>
    /// Localized asset class for TMP_FontAsset.
    /// </summary>
    [Serializable]
    public class LocalizedTMProFont : LocalizedAsset<TMP_FontAsset> {}
}
