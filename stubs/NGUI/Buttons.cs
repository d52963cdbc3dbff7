// Replacement for NGUI's UIButtonColor, UIButton and UIEventListener (small working version for the console host).
using UnityEngine;

/// <summary>Keeps the visual state of a button (normal, hover, pressed, disabled).</summary>
public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    private State m_State = State.Normal;
    public State state { get { return m_State; } set { m_State = value; } }
}

/// <summary>A tappable button. When isEnabled is false the host sends it no taps.</summary>
public class UIButton : UIButtonColor
{
    private string m_NormalSprite = "";
    private bool m_IsEnabled = true;

    /// <summary>Sprite shown in the normal state; also set on a UISprite of the same object.</summary>
    public string normalSprite
    {
        get { return m_NormalSprite; }
        set
        {
            m_NormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    /// <summary>False: taps are ignored, state is Disabled, the collider (if any) is switched off.</summary>
    public virtual bool isEnabled
    {
        get
        {
            if (!enabled || !m_IsEnabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            m_IsEnabled = value;
            state = value ? State.Normal : State.Disabled;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
        }
    }
}

/// <summary>Receives the tap messages of its object and forwards them to a delegate.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    /// <summary>The listener on the object, added if missing.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    // Answers the "OnClick" message that a tap sends to the object.
    private void OnClick()
    {
        if (onClick != null) onClick(gameObject);
    }
}
