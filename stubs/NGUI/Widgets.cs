// Replacement for NGUI's widgets (UIWidget, UILabel, UIBasicSprite, UISprite, UITexture, UIPanel, UIRoot), small working version for the console host.
using UnityEngine;

/// <summary>Base of everything drawn by the interface: a colour and a size in pixels.</summary>
public class UIWidget : MonoBehaviour
{
    private Color m_Color = new Color(1f, 1f, 1f, 1f);
    private int m_Width = 100;
    private int m_Height = 100;

    public Color color { get { return m_Color; } set { m_Color = value; } }

    /// <summary>Reads and writes the alpha channel of <see cref="color"/>.</summary>
    public float alpha
    {
        get { return m_Color.a; }
        set { Color c = m_Color; c.a = NGUITools.Clamp01(value); m_Color = c; }
    }

    public int width { get { return m_Width; } set { m_Width = value < 2 ? 2 : value; } }
    public int height { get { return m_Height; } set { m_Height = value < 2 ? 2 : value; } }
}

/// <summary>A line of text.</summary>
public class UILabel : UIWidget
{
    private string m_Text = "";
    public int fontSize = 16;
    public int spacingX = 0;

    public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
}

/// <summary>Common part of sprites and textures: how much of the picture is shown.</summary>
public class UIBasicSprite : UIWidget
{
    private float m_FillAmount = 1f;
    public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = NGUITools.Clamp01(value); } }
}

/// <summary>A picture taken from an atlas by name.</summary>
public class UISprite : UIBasicSprite
{
    public string spriteName { get; set; } = "";
}

/// <summary>A picture drawn from a whole texture.</summary>
public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }
}

/// <summary>Groups widgets; its alpha fades all of them.</summary>
public class UIPanel : MonoBehaviour
{
    private float m_Alpha = 1f;
    public float alpha { get { return m_Alpha; } set { m_Alpha = NGUITools.Clamp01(value); } }
}

/// <summary>Top of the interface; activeHeight is the virtual screen height in interface units.</summary>
public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
    public int activeHeight { get { return manualHeight; } set { manualHeight = value; } }
}
