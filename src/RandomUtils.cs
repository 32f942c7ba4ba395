using UnityEngine;

public static class RandomUtils
{
    /// <summary>
    /// Returns one of the options, each with the same chance.
    /// </summary>
    public static T PickOneOf<T>(params T[] options)
    {
        return options[Random.Range(0, options.Length)];
    }
}
