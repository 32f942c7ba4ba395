/*
 * Shared hall limits and names; a table's state key is KEY_GAME_STATE plus its index, e.g.
 * billiardGame2 for table 2.
 */
using UnityEngine;

public class BilliardHallConstants  {
    public const int MAX_PLAYER_COUNT = 10;
    public const int NUM_BILLIARD_TABLES = 4;
    public const string BILLIARD_HALL_SCENE_NAME = "Breakers";
    public const string KEY_GAME_STATE = "billiardGame";
    public static string GetKeyForBilliardTable( int tableIndex ) {
        return KEY_GAME_STATE + tableIndex;
    }
}
