/// <summary>
/// A Leap hand controller on a child of the avatar; IKActioner finds it and relays OnAnimatorIK to it.
/// </summary>
public class IKLeapHandController : HandController
{
}
