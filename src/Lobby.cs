/*
 * Keeps a static flag that is set when the lobby scene wakes. MaybeLoadLobby then loads
 * "BilliardLobby" only if the lobby never loaded, and returns whether it started that load.
 */
using UnityEngine;


public class Lobby : MonoBehaviour
{
    public static bool wasLobbyEverLoaded = false;

    public void Awake()
    {
        L.i("");
        L.i("");
        L.i("");
        L.i("====================[Lobby]=====================");
        wasLobbyEverLoaded = true;
    }

    public static bool MaybeLoadLobby()
    {
        L.i("MaybeLoadLobby");

        if (!wasLobbyEverLoaded)
        {
            Application.LoadLevel("BilliardLobby");
            return true;
        }
        else {
            return false;
        }
    }
}
