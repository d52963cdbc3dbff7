// Replacement for NGUI's NGUITools (small working version for the console host).
using UnityEngine;

public static class NGUITools
{
    /// <summary>Copies the prefab (or makes an empty object) under parent, with a reset local transform and the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    internal static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
}
