/*
 * Starts the object's legacy animation clip at a random normalized time, so copies don't play in
 * step.
 */
using UnityEngine;

public class RandomAnimationStart : MonoBehaviour
{
    void Awake()
    {
        Animation n = GetComponent<Animation>();
        float nstartleft = UnityEngine.Random.Range(0.0f, 1.0f);
        n[n.clip.name].normalizedTime = nstartleft;
    }
}
