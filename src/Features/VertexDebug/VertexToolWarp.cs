/*
 * Moves the selected vertices by the delta with a falloff by distance rank, not by distance: the
 * nearest moves delta/1.25, the next delta/1.5625, and each further one 1/1.25 as much again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VertexToolWarp
{
    public void Modify(List<VertexToolDriver.Vertex> vertices, Vector3 delta)
    {
        float distanceModifier = 1f;
        foreach (var vertex in vertices.OrderBy(v => v.Distance))
        {
            distanceModifier *= 1.25f;
            vertex.Position += delta * (1f / distanceModifier);
        }
    }
}
