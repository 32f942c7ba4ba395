/*
 * Test routine. After 10 seconds it finds "Avatars/jordan" and copies its rotation. It asks that
 * avatar for an idle billiard move using this transform, then parents this object to the avatar at
 * local position zero. If the path is not found, the GetComponent call throws.
 */
using UnityEngine;
using System.Collections;

public class BallTester : MonoBehaviour {
    // Use this for initialization
    IEnumerator Start ()
    {
        yield return new WaitForSeconds(10f);
        GameObject goPlayer = GameObject.Find("Avatars/jordan");
        SurrealNavAgent sunavi = goPlayer.GetComponent<SurrealNavAgent>();
        gameObject.transform.rotation = sunavi.gameObject.transform.rotation;
        sunavi.MakeBilliardMove(SurrealNavAgent.BilliardMoves.blrd_idle, transform, null);
        gameObject.transform.parent = goPlayer.transform;
        gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        gameObject.transform.localRotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
        yield return new WaitForSeconds(10f);
    }
    // Update is called once per frame
    void Update () {
	
	}
}
