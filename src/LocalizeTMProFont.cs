using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;

using TMPro;



/// <summary>
/// Event that signals when the Font has changed.<br/>
/// This is for Font Assets on a Text Mesh Pro - Text component.
/// </summary>
[Serializable]
public class UnityEventFont : UnityEvent<TMP_FontAsset> {}

/// <summary>
/// Localized version of a font supporting Text Mesh Pro.<br/>
/// This component listens for locale changes and then updates the event.
/// </summary>
[AddComponentMenu("Localization/Asset/Localize TMPro Font Event")]
// ReSharper disable once InconsistentNaming
public class LocalizeTMProFontEvent : LocalizedAssetEvent<TMP_FontAsset, LocalizedTMProFont, UnityEventFont>
{
}
