/*
 * Pairs a localized label with a localized sprite for one dropdown entry.
 */
using System;
using UnityEngine.Localization;

[Serializable]
public class LocalizedDropdownOption
{
    public LocalizedString text;
    public LocalizedSprite sprite;
}
