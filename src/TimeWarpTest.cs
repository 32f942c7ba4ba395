/*
 * Waits for this object to pass over a pool-bottom plane, then hides those planes so it can drop
 * through. Once it falls below y -6, the next scene starts loading in the background. Update moves
 * through these stages using bOverPool, bFalling and asyncLoad.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TimeWarpTest : MonoBehaviour {

    DateTime fdatetime;
    protected List<Transform> PoolBottoms = new List<Transform>();
    public Transform ColliderTreeTransform;
    bool bLoaded;
    bool bOverPool;
    bool bFalling;
    AsyncOperation asyncLoad;

    public void DestroyCast()
    {
        GameObject avatarsparent = GameObject.Find("Avatars");

        if(avatarsparent)
        {
            foreach(Transform child in avatarsparent.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }

        // Update is called once per frame
	void Update () {

        if(!bLoaded)
        {
            DateTime datetime = DateTime.Now;

            if(datetime.Subtract(fdatetime).Seconds >= 10)
            {
                bLoaded = true;
            }
        }

        if(!bOverPool)
        {
            foreach(Transform tr in PoolBottoms)
            {
                if(IsPointOnPlane(tr, transform.position))
                {
                   bOverPool = true;
                   break;
                }
            }
        }
        else if(!bFalling)
        {
            Debug.LogWarning("transform was " + transform.name + " at " + transform.position);
            foreach (Transform tr in PoolBottoms)
            {
                tr.gameObject.SetActive(false);
            }

                if((transform.position.y < -6.0f) && !bFalling)
                {
                    bFalling = true;
                    StartCoroutine(LoadDinosaurs());
                }
        }
        else if(asyncLoad != null)
        {
            Debug.LogWarning("progress is " + asyncLoad.progress);

            // With allowSceneActivation false, Unity stops async progress at 0.9, so passing 0.89
            // means everything except activation is done. The avatars are destroyed before the new
            // scene activates.
            if(asyncLoad.progress > .89f)
            {
                DestroyCast();
                Debug.LogWarning("loading scene");
                asyncLoad.allowSceneActivation = true;
            }
        }
	}

    /// <summary>
    /// Compares only x and z with the renderer's world bounds. For example, point (1, 5, 2) over
    /// bounds spanning -2..2 in x and z gives true at any height. A missing renderer throws, which
    /// is caught and yields false.
    /// </summary>
    public bool IsPointOnPlane(Transform trPlane,Vector3 point)
    {
        bool iRet = false;
        try
        {
            if (point.x <= trPlane.GetComponent<Renderer>().bounds.max.x && point.x >= trPlane.GetComponent<Renderer>().bounds.min.x)
                if (point.z <= trPlane.GetComponent<Renderer>().bounds.max.z && point.z >= trPlane.GetComponent<Renderer>().bounds.min.z)
                    iRet = true;
        }
        catch
        {
        }

        return iRet;
    }

    public IEnumerator LoadDinosaurs()
    {
        asyncLoad = Application.LoadLevelAsync("Video_Dino_2_OC");
        // Holds the loaded scene back until Update allows activation.
        asyncLoad.allowSceneActivation = false;
        yield return asyncLoad;
    }
}
