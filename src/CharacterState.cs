/// <summary>
/// Locomotion states for a character, from standing still through faster gaits to jumping.
/// </summary>
public enum CharacterState
{
    Idle = 0,
    Walking = 1,
    Trotting = 2,
    Running = 3,
    Jumping = 4,
}
