/*
 * A preset asset of graphics values (vsync, shadows, texture quality, field of view) that
 * SettingManager pushes to the engine through its setters; SetValue copies all six fields from
 * another profile into this one.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GraphicSettingProfile", menuName = "ScriptableObject/Setting/GraphicSettingProfile", order = 0)]
public sealed class GraphicSettingProfile : ScriptableObject
{
    [Range(0, 4)]public int vSyncCount;

    public ShadowQuality shadowQuality;
    public ShadowResolution shadowResolution;
    public float shadowDistance;
    
    /// <summary>
    /// SettingManager maps 0..3 onto a texture mip limit of 3..0, so 3 means full-size textures.
    /// </summary>
    [Range(0, 3)] public int textureQuality;
    
    [Range(60f, 80f)]
    public float fieldOfView;


    public void SetValue(GraphicSettingProfile graphicSettingProfile)
    {
        // A null or destroyed source leaves every field unchanged.
        if (!graphicSettingProfile) return;
        vSyncCount = graphicSettingProfile.vSyncCount;
        shadowQuality = graphicSettingProfile.shadowQuality;
        shadowResolution = graphicSettingProfile.shadowResolution;
        shadowDistance = graphicSettingProfile.shadowDistance;
        textureQuality = graphicSettingProfile.textureQuality;
        fieldOfView = graphicSettingProfile.fieldOfView;
    }
}
