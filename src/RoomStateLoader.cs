/*
 * Turns a JSON room description into one BilliardGameState per table and reports the result
 * through callbacks. OnHttpGetResultReturned deserializes the text with JsonFx into
 * BilliardRoomJsonObject. A parse or type error sends the raw text to the error callback.
 * Otherwise each of four table keys is looked up, any missing table gets a fresh state, and then
 * the success callback runs. SetCallbacks must be called before a result arrives.
 */
using System;
using JsonFx.Json;
using UnityEngine;

public class RoomStateLoader
{
    private readonly MonoBehaviour monoBehaviour;
    private Action<System.Collections.Generic.Dictionary<string, BilliardGameState>> onRoomDataDownloadSuccess;
    private Action<string> onRoomDataDownloadError;


    public class BilliardRoomJsonObject
    {
        /// <summary>
        /// Table keys are this prefix plus the table index, from "billiardGame0" to
        /// "billiardGame3".
        /// </summary>
        public const string BILLIARD_TABLE_GAMESTATE_PREFIX = "billiardGame";
        public string roomName;
        public string state;

        public System.Collections.Generic.Dictionary<string, BilliardGameState> tableGameStates;
    }

    public RoomStateLoader(MonoBehaviour monoBehaviour)
    {
        this.monoBehaviour = monoBehaviour;

        if (this.monoBehaviour != null)
        {
        }
    }


    /**
     * onRoomDataDownloadSuccess := For *every* billiardHall table of this room, there will be a billiardGameState available.
     * In the end, the Game Object which called this retrieval method must use these billiardGameStates to set up the table.
     * But this is *not done* in this method, but somewhere else. 
     */
    public RoomStateLoader SetCallbacks(
        Action<System.Collections.Generic.Dictionary<string, BilliardGameState>> onRoomDataDownloadSuccess,
        Action<string> onRoomDataDownloadError)
    {
        this.onRoomDataDownloadSuccess = onRoomDataDownloadSuccess;
        this.onRoomDataDownloadError = onRoomDataDownloadError;
        // Returning this lets construction and callback setup be chained in one expression.
        return this;
    }




    private void OnHttpGetResultReturned(string result)
    {
        BilliardRoomJsonObject roomObject = null;


        try
        {
            var r = new JsonReader(result);
            roomObject = r.Deserialize<BilliardRoomJsonObject>();
        }
        catch (JsonDeserializationException)
        {
            ReturnJsonParsingError(result);
            return;
        }
        catch (JsonTypeCoercionException)
        {
            ReturnJsonParsingError(result);
            return;
        }


        var gamesForTables = new System.Collections.Generic.Dictionary<string, BilliardGameState>();

        // This field can be null when the JSON leaves it out. Replacing it with an empty map sends
        // every table to the fresh-state branch below.
        if (roomObject.tableGameStates == null)
        {
            roomObject.tableGameStates = new System.Collections.Generic.Dictionary<string, BilliardGameState>();
        }

        // Exactly four tables are filled, so the result always has keys for indices 0 to 3. Any
        // other entries in the JSON are not copied.
        for (var tableId = 0; tableId < 4; tableId++)
        {
            var key = BilliardRoomJsonObject.BILLIARD_TABLE_GAMESTATE_PREFIX + tableId;
            try
            {
                var gameState = roomObject.tableGameStates[key];


                gamesForTables[key] = gameState;
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                L.i("GameState not found, creating new one." + e.Message);

                // A missing table gets a default state, so the caller receives a state for each of
                // the four tables.
                gamesForTables[key] = new BilliardGameState();
            }
        }


        

        // Reached only after a successful parse, because both error branches return first.
        this.onRoomDataDownloadSuccess(gamesForTables);
    }

    private void ReturnJsonParsingError(string result)
    {
        // The raw response is included in full in the message.
        this.onRoomDataDownloadError("Could not download billiard hall gamestate: " + "Could not JSON-parse this:" + result);
    }


}
