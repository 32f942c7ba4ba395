/*
 * Builds flat ring arcs in the XZ plane, which BaseButton uses to draw its progress ring.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PelriRa.Buttons
{
    public static class MeshUtil
    {
        /// <summary>
        /// Angle 0 points along +z and grows toward +x: radius 0.1 at a quarter turn gives (0.1, 0,
        /// 0).
        /// </summary>
        public static Vector3 GetRingPoint(float pRadius, float pAngle)
        {
            var x = (float)Math.Sin(pAngle);
            var z = (float)Math.Cos(pAngle);
            return new Vector3(x * pRadius, 0, z * pRadius);
        }

        /// <summary>
        /// Places pSteps + 1 inner and outer vertex pairs across the sweep and joins each pair to
        /// the previous one with two triangles, so 36 steps give 74 vertices and 72 triangles. U
        /// runs 0 to 1 along the arc, and V is 0 inside and 1 outside; a zero sweep gives zero-area
        /// triangles.
        /// </summary>
        public static void BuildRingMesh(Mesh pMesh, float pInnerRadius, float pOuterRadius, float pAngle0, float pAngle1, int pSteps)
        {
            float sweep = pAngle1 - pAngle0;
            float angleStep = sweep / pSteps;
            var angle = pAngle0;

            var vertsList = new List<Vector3>();
            var uvList = new List<Vector2>();
            var triList = new List<int>();

            for (var i = 0; i <= pSteps; i++)
            {
                var baseVertIndex = vertsList.Count;
                var percentage = (float)i / pSteps;
                vertsList.Add(GetRingPoint(pInnerRadius, angle));
                vertsList.Add(GetRingPoint(pOuterRadius, angle));
                uvList.Add(new Vector2(percentage, 0));
                uvList.Add(new Vector2(percentage, 1));

                if (i > 0)
                {
                    triList.Add(baseVertIndex - 1);
                    triList.Add(baseVertIndex - 2);
                    triList.Add(baseVertIndex + 0);

                    triList.Add(baseVertIndex + 1);
                    triList.Add(baseVertIndex - 1);
                    triList.Add(baseVertIndex + 0);
                }
                angle += angleStep;
            }
            pMesh.Clear();
            pMesh.vertices = vertsList.ToArray();
            pMesh.uv = uvList.ToArray();
            pMesh.triangles = triList.ToArray();
            pMesh.RecalculateNormals();
            pMesh.RecalculateBounds();
            pMesh.Optimize();
        }
    }
}
