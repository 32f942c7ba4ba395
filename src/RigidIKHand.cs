using UnityEngine;

/// <summary>
/// Simple script to drive rigid Leap hands in IK Hands mode - matching the root motion of the IK hands controller, but averaging out the movement.
/// Uses the targetHand to drive the rigid Leap hands.
/// </summary>
public class RigidIKHand : RigidHand {
	public HandModel targetHand;
	public float offset = 0.1f;
	
	//Overrides the normal update to match to the IK hands during playback.
	public override void UpdateHand() {
		//Check we have everything assigned we need, if any of these are null, don't progress.
		if (targetHand == null || controller_ == null || targetHand.GetController() == null || hand_ == null || controller_.transform == null || hand_.Direction == null) {
			return;
		}
		
		//Get the palm direction from the target hand, and move forwards by a set offset (this allows the hands to be set at slightly different positions), just matching the movement over time.
		Vector3 newHandOffset = targetHand.GetPalmDirection() * offset;
		
		//Set the fingers' offset and update the finger position.
		foreach (var finger in fingers) {
			if (finger != null) {
				finger.SetOffset (newHandOffset);
				finger.UpdateFinger ();
			}
		}
		
		//Update the palm and forearm position and velocities.
		if (palm != null) {
			Vector3 lpos2=targetHand.GetPalmPosition() + newHandOffset;
			// Moves (1 - filtering) of the remaining gap per step. For example, a 0.02 m gap with
			// filtering 0.5 and a 0.02 s step gives 0.5 m/s, which covers 0.01 m.
			palm.GetComponent<Rigidbody>().velocity = (lpos2 - palm.transform.position)*(1.0f - filtering)/Time.deltaTime;
			
			Quaternion rotDiff=GetPalmRotation()*Quaternion.Inverse(palm.transform.rotation);
			float rotAngle = 0;
			Vector3 rotAxis = Vector3.zero;
			rotDiff.ToAngleAxis(out rotAngle, out rotAxis);
			// ToAngleAxis gives 0 to 360 degrees. Above 180, turn the short way round instead, so
			// 270 becomes 90 about the negated axis.
			if (rotAngle >= 180)
			{
				rotAngle = 360 - rotAngle;
				rotAxis = -rotAxis;
			}
			// At zero angle the axis carries no meaning, so the angular velocity is left as it
			// was.
			if(rotAngle!=0)
			{
				// Rigidbody.angularVelocity is in radians per second, while ToAngleAxis returns
				// degrees.
				float angularSpeed=((1.0f - filtering)*rotAngle) * Mathf.Deg2Rad;
				palm.GetComponent<Rigidbody>().angularVelocity = angularSpeed*rotAxis/Time.deltaTime;
			}
		}
		
		// The forearm follows the same filtered velocity scheme as the palm.
		if (forearm != null) {
			Vector3 lpos2=GetArmCenter() + newHandOffset;
			forearm.GetComponent<Rigidbody>().velocity = (lpos2 - forearm.transform.position)*(1.0f - filtering)/Time.deltaTime;
			
			Quaternion rotDiff=GetArmRotation()*Quaternion.Inverse(forearm.transform.rotation);
			float rotAngle = 0;
			Vector3 rotAxis = Vector3.zero;
			rotDiff.ToAngleAxis(out rotAngle, out rotAxis);
			if (rotAngle >= 180)
			{
				rotAngle = 360 - rotAngle;
				rotAxis = -rotAxis;
			}
			if (rotAngle != 0)
			{
				float angularSpeed=((1.0f - filtering)*rotAngle) * Mathf.Deg2Rad;
				forearm.GetComponent<Rigidbody>().angularVelocity = angularSpeed*rotAxis/Time.deltaTime;
			}
		}
	}
}
