/*
 * Static icon-drawing helpers that do no work; GetTex returns null for every name.
 */
using UnityEngine;
public class FHierarchyIcons {
    
    static FHierarchyIcons() {
    }

    static void EvaluateIcons(int instanceId, Rect selectionRect) {
    }

    static void DrawIcon(string texName, Rect rect) {
    }

    static Texture2D GetTex(string name) {
        return null;
    }
}
