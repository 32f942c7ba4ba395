using UnityEngine;

/// <summary>
/// Drives an Animator's walk blend from a navigation agent: Do feeds the "Speed" and "Direction"
/// floats (direction is the heading in degrees, 0 straight ahead), eased in over the damp times
/// so the blend does not jump between frames.
/// </summary>
public class Locomotion
{
	private Animator animator;

	public float SpeedDampTime = 0.25f;
	public float DirectionDampTime = 0.25f;

	public Locomotion(Animator anim)
	{
		animator = anim;
	}

	public void Do(float speed, float direction)
	{
		// Each frame the floats move deltaTime/dampTime of the way to the wanted values.
		float fSpeedStep = Mathf.Clamp01(Time.deltaTime / SpeedDampTime);
		float fDirectionStep = Mathf.Clamp01(Time.deltaTime / DirectionDampTime);
		animator.SetFloat("Speed", Mathf.Lerp(animator.GetFloat("Speed"), speed, fSpeedStep));
		animator.SetFloat("Direction", Mathf.Lerp(animator.GetFloat("Direction"), direction, fDirectionStep));
	}

	/// <summary>
	/// The agent's stopping distance plus the ground still covered while the eased speed runs
	/// down to zero (speed times the damp time).
	/// </summary>
	public float stoppingdistance(NavMeshAgent agent)
	{
		return agent.stoppingDistance + animator.GetFloat("Speed") * SpeedDampTime;
	}
}
