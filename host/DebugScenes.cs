using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug scenes: procedural generation (a castle printed as text, the deformed ellipse terrain as a curve)
/// and the vertex tool (drag the mouse near an ellipse's control points to move them).
/// </summary>
public static class DebugScenes
{
    public const ulong Seed = 20160101;

    public static void ProcGen()
    {
        var canvas = Build.UI("Canvas", null, typeof(Canvas));
        var driver = Build.Object("ProcGen Driver", null, typeof(ProcGenDriver)).GetComponent<ProcGenDriver>();
        Build.Set(driver, "_rngSeed", Seed);
        Build.Set(driver, "_debugView", Build.Text("Debug View", canvas.transform, ""));
        Build.Set(driver, "_castleParams", new Castle.Params());
        Build.Set(driver, "_hudMaterial", new Material(Shader.Find("Sprites/Default")) { name = "HUD" });
    }

    public static void VertexTool()
    {
        var camera = Build.Object("Main Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.GetComponent<Camera>().orthographicSize = 6;
        var canvas = Build.UI("Canvas", null, typeof(Canvas));
        Build.UI("Cursor", canvas.transform, typeof(Image), typeof(VertexToolCursor));
        Build.Object("Curve", null, typeof(CurveDebugRenderer));
        Build.Object("Vertex Tool", null, typeof(VertexToolDriver));
    }
}
