/// <summary>
/// Enumerations for networking and sync: cloud regions, connection states, authentication, join and
/// lobby kinds, which rigidbody or transform data is serialized, and ownership handling.
/// </summary>
public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    /// <summary>
    /// au is 5 while none is 4, so numeric order differs from declaration order.
    /// </summary>
    au = 5,
    none = 4,
}

[System.Flags]
public enum CloudRegionFlag
{
    /// <summary>
    /// Each region is a distinct power of two, so several can be combined with bitwise OR.
    /// </summary>
    eu = 1,
    us = 2,
    asia = 4,
    jp = 8,
    au = 16,
}

public enum ConnectionState
{
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Disconnecting = 3,
    InitializingApplication = 4,
}

public enum CustomAuthenticationType : byte
{
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    /// <summary>
    /// None takes 255, the largest byte value.
    /// </summary>
    None = byte.MaxValue,
}

internal enum JoinType
{
    CreateGame = 0,
    JoinGame = 1,
    JoinRandomGame = 2,
    JoinOrCreateOnDemand = 3,
}

public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3,
}

public enum OnSerializeRigidBody
{
    OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2,
}

public enum OnSerializeTransform
{
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
    PositionAndRotation = 3,
    All = 4,
}

public enum OwnershipOption
{
    Fixed = 0,
    Takeover = 1,
    Request = 2,
}
