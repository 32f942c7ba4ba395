/*
 * Keeps a flat shadow under every ball: the scene's template shadow serves ball 0, and clones
 * under GeneratedBallShadows serve the rest. Each late update moves each shadow to its ball's x
 * and z at the shadow's own height. A shadow is hidden when its ball is inactive, not rendered, or
 * not above the table height taken from the template.
 */
using UnityEngine;

public class BallShadowManager
{
    GameObject[] ballShadows; // can also just have one, as it can be attached to the balls
    GameObject actualBallShadow;
    GameObject[] balls;
    float yForTableSurface;

    public BallShadowManager(GameObject[] balls, Transform trShadowBall)
    {
        GameObject ballShadow;

        // for any selected table we define the ball shadow in our prefabs
        // for some, referencing is not working
        if (trShadowBall != null)
        {
            actualBallShadow = trShadowBall.gameObject;
            ballShadow = actualBallShadow;
        }
        else
            ballShadow = GameObject.Find("BallShadow");
            
        var generatedBallShadows = GameObject.Find("GeneratedBallShadows");

        if (ballShadow != null)
            yForTableSurface = ballShadow.transform.position.y;

        this.balls = balls;
        // Clears clones left by an earlier instance before new ones are made; this also nulls
        // ballShadows, which the next line recreates.
        DestroyAllBallShadowObjects();
        ballShadows = new GameObject[balls.Length];
        ballShadows[0] = ballShadow;
        for (int ballNr = 1; ballNr < ballShadows.Length; ballNr++)
        {
            // Without a template every entry stays null, and OnLateUpdate skips null shadows.
            if (ballShadow != null)
            {
                GameObject curBallShadow = GameObject.Instantiate(ballShadow);
                curBallShadow.transform.localScale = new Vector3(0.06f, 0.06f, 0.06f);
                curBallShadow.transform.parent = generatedBallShadows.transform;
                // Each clone starts at the template's local position under its new parent;
                // OnLateUpdate keeps the resulting y and only replaces x and z.
                curBallShadow.transform.localPosition = ballShadow.transform.localPosition;
                ballShadows[ballNr] = curBallShadow;
            }
        }
    }

    public void OnLateUpdate()
    {
        if (ballShadows == null)
            return;
        for (int ballNr = 0; ballNr < ballShadows.Length; ballNr++)
        {
            var ballTransform = balls[ballNr].transform;
            Vector3 ballPosition = ballTransform.position;
            GameObject ballShadow = ballShadows[ballNr];
            if (ballShadow != null)
            {
                var shadowBallVisible = balls[ballNr].gameObject.activeSelf && balls[ballNr].GetComponent<Renderer>().enabled;
                // A ball whose centre is at or below the template's height hides its shadow.
                var ballIsAboveTableSurface = ballPosition.y > yForTableSurface;
                if (shadowBallVisible && ballIsAboveTableSurface)
                {
                    ballShadow.SetActive(true);
                    var shadowTransform = ballShadow.transform;
                    var shadowPositionBelowBall = new Vector3(ballPosition.x, shadowTransform.position.y, ballPosition.z);
                    shadowTransform.position = shadowPositionBelowBall;
                }
                else
                    ballShadow.SetActive(false);
            }
        }
    }

    internal void DestroyAllBallShadowObjects()
    {
        ballShadows = null;
        var objectsCollection = GameObject.Find("GeneratedBallShadows");
        var collectionTransform = objectsCollection.transform;
        // Object.Destroy removes objects at the end of the frame, so childCount does not drop
        // during this loop. The index walks over each child, any GetChild past the last one throws
        // and is swallowed, and the 200 cap ends the loop.
        for (int maxSaveLoopCount = 200, loopCount = 0; loopCount < maxSaveLoopCount && collectionTransform.childCount > 0; loopCount++)
        {
            try
            {
                Object.Destroy(collectionTransform.GetChild(loopCount).gameObject);
            }
            catch { } // it's ok if some of those are already destroyed
        }
    }
}
