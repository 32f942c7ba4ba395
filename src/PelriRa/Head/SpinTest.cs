/*
 * Test motion for a head: moves this object around a circle of OrbitRadius in its local XZ plane,
 * one revolution every OrbitDuration milliseconds, while tilting it. For example, at 1000 ms of
 * 4000, the ratio is pi/2, giving position (0.15, 0, 0) and forward (-0.6, 0, 1) before
 * normalizing.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace PelriRa.Head
{
  public class SpinTest : MonoBehaviour
  {
    private const float Pi = (float)Math.PI;
    private Stopwatch vTimer;

    public float OrbitDuration = 4000;
    public float OrbitRadius = 0.15f;

    public float NoseLeftRight = 0.6f;
    public float ChinUpDown = 0.4f;
    public float EarUpDown = 0.2f;

    public void Awake()
    {
      vTimer = Stopwatch.StartNew();
    }

    public void Update()
    {

      var vTransform = gameObject.transform;
      var vMillisElapsed = (float)vTimer.Elapsed.TotalMilliseconds;
      var vRatio = vMillisElapsed / OrbitDuration * Pi * 2;
      var vRadius = OrbitRadius;

      var vFwd = new Vector3(-(float)Math.Sin(vRatio) * NoseLeftRight, -(float)Math.Cos(vRatio) * ChinUpDown, 1);
      var vUp = new Vector3(1, (float)Math.Sin(vRatio) * EarUpDown, 0);

      vTransform.localPosition = new Vector3((float)Math.Sin(vRatio) * vRadius, 0, (float)Math.Cos(vRatio) * vRadius);
      // Applied right-to-left: right is first turned toward vUp, then forward toward vFwd.
      vTransform.localRotation = Quaternion.FromToRotation(Vector3.forward, vFwd.normalized) * Quaternion.FromToRotation(Vector3.right, vUp.normalized);
    }
  }
}
