/// <summary>
/// Kinds of Leap device, with Invalid as the zero default.
/// </summary>
public enum LeapDeviceType
{
    Invalid = 0,
    Peripheral = 1,
}
