/*
 * Holds inspector-assigned effect and item prefab lists, makes the UIRoot panel fully opaque on
 * start, and on destruction unloads unused assets and forces a garbage collection.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;
using SnakeSence;

public class SnakeRescoures : MonoBehaviour
{
    public List<GameObject> m_EffectList;
    public List<GameObject> m_ItemList;

    [HideInInspector]
    public bool isLoadOver = false;

    // Use this for initialization
    void Start()
    {
        if (GameObject.Find("UIRoot") != null)
            GameObject.Find("UIRoot").GetComponent<UIPanel>().alpha = 1;
    }

    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}
