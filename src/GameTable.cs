using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Any table that will play a game will have an instance of GameTable attached to it.
/// </summary>
public class GameTable : MonoBehaviour
{
    public bool TurnBased = true;
    public int NumberOfSides = 2;
    public List<string> PlayerNames = new List<string>();
    public int WhoseTurn = -1;

    void Start()
    {
    }

    void Update()
    {
    }
}
