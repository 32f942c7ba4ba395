/*
 * Shares an inspector-set curve statically; Start stores this instance, so
 * GetActorDistanceAdjustmentCurve works only after some instance's Start has run.
 */
using UnityEngine;

public class CurvesContainer : MonoBehaviour
{
	public AnimationCurve cueAngleActorDistanceAdjustment;

	private static CurvesContainer theOne;

	void Start()
	{
		theOne = this;
	}

	// Update is called once per frame
	void Update()
	{

	}

	public static AnimationCurve GetActorDistanceAdjustmentCurve()
	{
		return theOne.cueAngleActorDistanceAdjustment;
	}
}
