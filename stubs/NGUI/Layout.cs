// Replacement for NGUI's UIGrid, UICenterOnChild, UIProgressBar and UISlider (small working version for the console host).
using System.Collections.Generic;
using UnityEngine;

/// <summary>Holds the cell size used to lay out children (src places them itself).</summary>
public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
}

/// <summary>Centres a child of a scroll view; here it only reports the centred child.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public OnCenterCallback onCenter;

    public void CenterOn(Transform target)
    {
        if (target == null) return;
        if (onCenter != null) onCenter(target.gameObject);
    }
}

/// <summary>A bar with a value from 0 to 1; a change runs onChange.</summary>
public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private float m_Value = 1f;

    public float value
    {
        get { return m_Value; }
        set
        {
            float v = NGUITools.Clamp01(value);
            if (v == m_Value) return;
            m_Value = v;
            EventDelegate.Execute(onChange);
        }
    }
}

/// <summary>A progress bar the player can drag.</summary>
public class UISlider : UIProgressBar
{
}
