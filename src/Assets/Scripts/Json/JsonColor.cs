/*
 * Holds a Unity Color as four public float fields and converts it back with ToUnityColor; the
 * empty constructor leaves all four at zero.
 */
using UnityEngine;

/// <summary>A colour as Json.NET writes it.</summary>
public class JsonColor
{
    public float r, g, b, a;

    public JsonColor()
    {
    }

    public JsonColor(Color c)
    {
        r = c.r;
        g = c.g;
        b = c.b;
        a = c.a;
    }

    public Color ToUnityColor()
    {
        return new Color(r, g, b, a);
    }
}
