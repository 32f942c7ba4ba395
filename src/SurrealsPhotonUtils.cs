/// <summary>
/// Photon helpers shared by the billiard hall.
/// </summary>
public static class SurrealsPhotonUtils {
    /// <summary>
    /// Whether a player with this Photon name is in the room (the billiard hall clean-up's check).
    /// </summary>
    public static bool IsPlayerConnected( string playerName ) {
        return BilliardHallCleanUpHelper.IsPlayerConnected( playerName );
    }
}
