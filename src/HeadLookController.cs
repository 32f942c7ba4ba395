using UnityEngine;

/// <summary>
/// Marks an avatar whose head may be turned to look at things; Movement only checks that one
/// is attached.
/// </summary>
public class HeadLookController : MonoBehaviour
{
}
