/*
 * Drives the blend shapes of one skinned mesh through an endless scripted cycle of expressions and
 * facial features, and separately waits for the headset to settle before recentring it and
 * enabling hand and head following. Start sorts every blend-shape index into keyword lists and
 * launches BrowsMover, which idles until Update sets bTimeToStartMorphing on a Return key press.
 * Each feature is ramped from 0 to 100 and back in steps of 4, one step per frame. Before most
 * features the racial shapes are faded out and one of them, or none, is faded in. The hold between
 * ramps, fTimetoWaitBetween, is drawn again after each full cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelriRa.Bones;
using PelriRa.Head;
using UnityEngine;

public class RandomizeFacialMorphs : MonoBehaviour
{
    /// <summary>
    /// Mesh whose blend shapes are sorted in Start and written by the coroutines; every morph index
    /// in the lists below refers to this mesh's sharedMesh.
    /// </summary>
    public SkinnedMeshRenderer smrBlendParent;
    public OVRCameraRig ovrCameraRig;
    /// <summary>
    /// Faders that GoAfterDark fades out together before loading the next scene; null entries are
    /// skipped.
    /// </summary>
    public List<OVRScreenFade> ovrFaders;
    public HandAnimator handAnimator;
    /// <summary>
    /// Handed to this object's HeadFollow component once calibration in Update succeeds.
    /// </summary>
    public OculusFollowProvider followProvider;
    /// <summary>
    /// While false, Update runs the headset calibration check every frame; it becomes true only
    /// after a successful check, so setting it true up front skips calibration entirely.
    /// </summary>
    public bool bFullyPositioned = false;

    /// <summary>
    /// Seconds to hold a feature at full or zero weight between ramps, shared with FlipFace;
    /// BrowsMover draws it from 3 to 6 and redraws it at the end of each cycle.
    /// </summary>
    float fTimetoWaitBetween;
    /// <summary>
    /// Gate for BrowsMover; Update sets it on the first Return press and nothing clears it, so
    /// after that every cycle starts without waiting.
    /// </summary>
    bool bTimeToStartMorphing = false;
    /// <summary>
    /// Each of these lists holds blend-shape indices whose names contain one keyword, filled once
    /// in Start and read by BrowsMover; an empty list makes its feature ramp a silent pause of 25
    /// frames.
    /// </summary>
    List<int> listBrowsDown = new List<int>();
    List<int> listBrowsUp = new List<int>();
    List<int> listFrown = new List<int>();
    List<int> listSmile = new List<int>();
    List<int> listSquint = new List<int>();
    List<int> listMidMouth = new List<int>();
    List<int> listWideNose = new List<int>();
    List<int> listWideLips = new List<int>();
    List<int> listWideFace = new List<int>();
    List<int> listLongFace = new List<int>();
    List<int> listFullLips = new List<int>();
    List<int> listEarsOut = new List<int>();
    List<int> listBigEars = new List<int>();
    List<int> listBeakNose = new List<int>();
    /// <summary>
    /// Indices whose names contain euro, asian, african or latin; BrowsMover keeps at most one of
    /// these raised at a time and FlipFace never touches them.
    /// </summary>
    List<int> listRacial = new List<int>();

    // Use this for initialization
    void Start()
    {
        // Casting the 64-bit tick count to int keeps only its low 32 bits, which still changes
        // from run to run, so the random draws differ per launch.
        UnityEngine.Random.seed = (int) DateTime.Now.Ticks;

        // Runs once over every blend shape; an index lands in at most one list, or in none if its
        // name matches no keyword.
        for (int iTempCount = 0; iTempCount < smrBlendParent.sharedMesh.blendShapeCount; iTempCount++)
        {
            string strTempName = smrBlendParent.sharedMesh.GetBlendShapeName(iTempCount);
            // Names are lower-cased before matching, so case does not matter, and the first
            // matching test wins: a name containing both frown and smile goes only to listFrown,
            // so reordering these tests changes which list gets such names.
            if (strTempName.ToLower().Contains("browsdown"))
                listBrowsDown.Add(iTempCount);
            else if (strTempName.ToLower().Contains("browsup"))
                listBrowsUp.Add(iTempCount);
            else if (strTempName.ToLower().Contains("frown"))
                listFrown.Add(iTempCount);
            else if (strTempName.ToLower().Contains("smile"))
                listSmile.Add(iTempCount);
            else if (strTempName.ToLower().Contains("squint"))
                listSquint.Add(iTempCount);
            else if (strTempName.ToLower().Contains("midmouth"))
                listMidMouth.Add(iTempCount);
            else if (strTempName.ToLower().Contains("widenose"))
                listWideNose.Add(iTempCount);
            else if (strTempName.ToLower().Contains("widelips"))
                listWideLips.Add(iTempCount);
            else if (strTempName.ToLower().Contains("wideface"))
                listWideFace.Add(iTempCount);
            else if (strTempName.ToLower().Contains("longface"))
                listLongFace.Add(iTempCount);
            else if (strTempName.ToLower().Contains("fulllips"))
                listFullLips.Add(iTempCount);
            else if (strTempName.ToLower().Contains("earsout"))
                listEarsOut.Add(iTempCount);
            else if (strTempName.ToLower().Contains("bigears"))
                listBigEars.Add(iTempCount);
            else if (strTempName.ToLower().Contains("beaknose"))
                listBeakNose.Add(iTempCount);
            else if (strTempName.ToLower().Contains("euro") || strTempName.ToLower().Contains("asian")
                || strTempName.ToLower().Contains("african") || strTempName.ToLower().Contains("latin"))
                listRacial.Add(iTempCount);
        }

        if (ovrCameraRig != null)
        {
            Vector3 v3TempPos = ovrCameraRig.transform.position;
            Animator animTemp = this.GetComponent<Animator>();
            float fHeight = animTemp.GetBoneTransform(HumanBodyBones.Neck).position.y;

        }

        // Started last so that all lists are filled before the first cycle reads them.
        StartCoroutine(BrowsMover());
    }

    /// <summary>
    /// Every fTimetoWaitBetween seconds, sets every non-racial blend shape to an independent random
    /// weight, leaving racial weights as they are.
    /// </summary>
    IEnumerator FlipFace()
    {
        while (true)
        {
            // The delay is read anew on every pass, so it follows whatever BrowsMover last drew;
            // before BrowsMover runs it is 0 and the loop would fire every frame.
            yield return new WaitForSeconds(fTimetoWaitBetween);
            for (int iTempIndex = 0; iTempIndex < smrBlendParent.sharedMesh.blendShapeCount; iTempIndex++)
            {
                string strBlendShape = smrBlendParent.sharedMesh.GetBlendShapeName(iTempIndex);
                // Racial shapes are recognised again by name here rather than through listRacial,
                // using the same four keywords as Start.
                if (!strBlendShape.ToLower().Contains("euro") && !strBlendShape.ToLower().Contains("asian")
                    && !strBlendShape.ToLower().Contains("african") && !strBlendShape.ToLower().Contains("latin"))
                {
                    // The float overload of Random.Range includes both ends, so weights fall
                    // anywhere from 0 to 100.
                    float fRandomValue = UnityEngine.Random.Range(0, 100.0f);

                    smrBlendParent.SetBlendShapeWeight(iTempIndex, fRandomValue);
                }
            }
        }


    }

    /// <summary>
    /// Endless cycle that ramps each feature list up, holds, and ramps it down, with racial
    /// reselection between most features; every step yields one frame, so the whole cycle takes
    /// many seconds plus the holds.
    /// </summary>
    IEnumerator BrowsMover()
    {
        // Draws the first hold time, between 3 and 6 seconds, before morphing starts.
        float fWaitToMoveBrowse = fTimetoWaitBetween = UnityEngine.Random.Range(3.0f, 6.0f);
        // With no mesh assigned the coroutine ends at once and no morphing ever happens.
        if (smrBlendParent != null)
        {
            while (true)
            {
                // Yielding 0 resumes on the next frame, so this polls the gate once per frame
                // until Return is pressed.
                while (!bTimeToStartMorphing)
                {
                    yield return 0;
                }

                // Fades every racial shape toward zero by 4 per frame before a new one is picked;
                // a shape already at 0 takes no frames. The loop stops at the first value at or
                // below zero, so a weight of 50 goes 46, 42 and so on down to 2 and then -2, and
                // -2 is the last weight written.
                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    // This log reports the blend-shape index itself, whereas the fade-in log below
                    // reports the position within listRacial.
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                // The integer overload excludes the upper bound, so this yields 0 to Count; the
                // value Count means no racial shape is raised this time. With four racial shapes,
                // each has a 1 in 5 chance and the neutral face has 1 in 5.
                int iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    // Starts from 0 because every racial shape was just faded out; 25 steps of 4
                    // reach exactly 100, which floats represent exactly.
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }


                // One counter is reused for every feature ramp in the cycle: each ramp up ends at
                // exactly 100 and each ramp down at exactly 0, which is what lets the next ramp up
                // start from zero.
                float fPercentageChange = 0.0f;
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listBrowsDown)
                    {
                        // Every index in the list gets the same weight, so all brows-down shapes
                        // move together.
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                // Holds the feature at full weight for the current hold time before releasing it.
                yield return new WaitForSeconds(fTimetoWaitBetween);

                // 25 steps of 4 bring the counter from 100 back to exactly 0, leaving the brows
                // neutral.
                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listBrowsDown)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                // Some features are followed by a hold at neutral like this one and others go
                // straight on to the next racial step.
                yield return new WaitForSeconds(fTimetoWaitBetween);

                // Same racial fade-out and reselection as above; it repeats before most features
                // so the face's base changes several times per cycle.
                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }


                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                // Counts up from the 0 left by the brows-down release; if any earlier ramp ended
                // above zero, this ramp would start partway up.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listBrowsUp)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);
                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listBrowsUp)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                // Frown, then smile, squint, the mouth shift, ears, nose, lips and face shapes
                // follow in fixed order, each with the same up, hold, down shape.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listFrown)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listFrown)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listSmile)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listSmile)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }
                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listSquint)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listSquint)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }
                // Chooses the side from the parity of the current tick count, so either of the
                // first two midmouth shapes is used with roughly even odds.
                bool bmidMouthLeft = DateTime.Now.Ticks % 2 == 0;

                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    if (bmidMouthLeft)
                    {
                        // Requires at least two midmouth shapes in listMidMouth; with fewer, this
                        // index is out of range, the exception ends the coroutine and morphing
                        // stops for good.
                        smrBlendParent.SetBlendShapeWeight(listMidMouth[0], fPercentageChange);
                    }
                    else
                    {
                        smrBlendParent.SetBlendShapeWeight(listMidMouth[1], fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    if (bmidMouthLeft)
                    {
                        smrBlendParent.SetBlendShapeWeight(listMidMouth[0], fPercentageChange);
                    }
                    else
                    {
                        smrBlendParent.SetBlendShapeWeight(listMidMouth[1], fPercentageChange);
                    }
                    yield return 0;
                }
                // A neutral hold follows the mouth shift before the next racial change.
                yield return new WaitForSeconds(fTimetoWaitBetween);

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                // Big ears and then ears out run back to back with no racial change between them.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listBigEars)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listBigEars)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                // Starts at 0 because the big-ears release just brought the shared counter down to
                // zero.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listEarsOut)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listEarsOut)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                // Wide nose and beak nose run back to back under the same racial choice.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listWideNose)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listWideNose)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                // As with the ears, this relies on the wide-nose release having left the counter
                // at 0.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listBeakNose)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listBeakNose)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                yield return new WaitForSeconds(fTimetoWaitBetween);

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                // Wide lips, then wide face, each gets its own racial change before it.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listWideLips)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listWideLips)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listWideFace)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listWideFace)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                foreach (int iIndex in listRacial)
                {
                    float fCurrentWeight = smrBlendParent.GetBlendShapeWeight(iIndex);
                    while (fCurrentWeight > 0.0f)
                    {
                        fCurrentWeight -= 4.0f;
                        smrBlendParent.SetBlendShapeWeight(iIndex, fCurrentWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iIndex + " is " + fCurrentWeight + " at " + DateTime.Now);
                }

                iChangeRace = UnityEngine.Random.Range(0, listRacial.Count + 1);
                if (iChangeRace < listRacial.Count)
                {
                    float fCurrentRaceWeight = 0.0f;
                    while (fCurrentRaceWeight < 100.0f)
                    {
                        fCurrentRaceWeight += 4.0f;
                        smrBlendParent.SetBlendShapeWeight(listRacial[iChangeRace], fCurrentRaceWeight);
                        yield return 0;
                    }
                    Debug.LogWarning("Current weight for " + iChangeRace + " is " + fCurrentRaceWeight + " at " + DateTime.Now);

                }

                // Long face and full lips share one racial choice; full lips follows directly with
                // no hold at neutral between them.
                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listLongFace)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listLongFace)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                while (fPercentageChange < 100.0f)
                {
                    fPercentageChange += 4.0f;
                    foreach (int iIndex in listFullLips)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }
                yield return new WaitForSeconds(fTimetoWaitBetween);

                while (fPercentageChange > 0.0f)
                {
                    fPercentageChange -= 4.0f;
                    foreach (int iIndex in listFullLips)
                    {
                        smrBlendParent.SetBlendShapeWeight(iIndex, fPercentageChange);
                    }
                    yield return 0;
                }

                // Draws a new hold time from 3 to 6 seconds for the next cycle; the loop then
                // returns to the gate, which stays open after the first Return press.
                fTimetoWaitBetween = fWaitToMoveBrowse = UnityEngine.Random.Range(3.0f, 6.0f);
            }

        }

    }

    /// <summary>
    /// Fades out every assigned screen fader at once, waits a fixed time and then switches scene.
    /// </summary>
    IEnumerator GoAfterDark()
    {
        if (ovrFaders != null)
        {
            foreach (OVRScreenFade ovrFader in ovrFaders)
            {
                if (ovrFader != null)
                {
                    // The fade runs as a coroutine on this component, so it advances in parallel
                    // with the others and with the wait below.
                    StartCoroutine(ovrFader.FadeOut());
                }
            }
        }

        // A fixed two seconds, not the end of the fades, decides when the scene changes.
        yield return new WaitForSeconds(2.0f);

        // Loads the named scene, replacing the current one.
        Application.LoadLevel("ticketlostisland_dragons");
    }


    // Update is called once per frame
    void Update()
    {
        // Only the first Return press matters; after that the flag stays true.
        if (!bTimeToStartMorphing && Input.GetKeyDown(KeyCode.Return))
        {
            bTimeToStartMorphing = true;
        }

        // Runs every frame until the headset passes the check below; ovrCameraRig must be assigned
        // here, since it is dereferenced on every such frame.
        if (!bFullyPositioned)
        {
            bool bOculusSet = false;

            // Looks up the eye anchor by child path under the rig; if the path does not exist the
            // check can never pass.
            Transform trackingSpaceCenterEye = ovrCameraRig.transform.Find("TrackingSpace/CenterEyeAnchor");
            if (trackingSpaceCenterEye != null)
            {
                // Angle in degrees between where the eye anchor faces and the rig's own rotation,
                // and below it the distance between their positions in scene units.
                float fTemp = Quaternion.Angle(trackingSpaceCenterEye.rotation, ovrCameraRig.transform.rotation);
                float fDistanceTemp = Vector3.Distance(ovrCameraRig.transform.position, trackingSpaceCenterEye.position);

                // Nothing is checked or logged until the tracker reports positional tracking.
                if (OVRManager.tracker.isPositionTracked)
                {
                    // The headset counts as settled when it faces within 10 degrees of the rig and
                    // sits within 0.3 units of it; at 12 degrees the else branch logs and the
                    // check repeats next frame.
                    if (fTemp <= 10.0f && fDistanceTemp <= 0.3f)
                    {
                        bOculusSet = true;
                        Debug.LogWarning("Oculus Tracker CapturedAngle was " + fTemp + " and distance was " + fDistanceTemp + " at " + DateTime.Now);
                    }

                    else
                    {
                        Debug.LogWarning("Oculus angle to parent " + fTemp + " and distance " + fDistanceTemp + " at " + DateTime.Now);
                    }
                }
            }

            if (bOculusSet)
            {
                // Recentres the tracked pose, then enables hands and head following, in that
                // order, on the same frame.
                OVRManager.display.RecenterPose();
                // Uses the HandAnimator found on this object, which GetComponent returns afresh,
                // rather than the handAnimator field.
                this.GetComponent<HandAnimator>().myLeap = true;

                // Requires a HeadFollow component on this object; it starts following
                // followProvider from here on.
                this.GetComponent<PelriRa.Head.HeadFollow>().FollowProvider = followProvider;
                // Stops further calibration checks and logging on later frames.
                bFullyPositioned = true;

                Debug.LogWarning("Hands should be working at " + DateTime.Now);
            }
        }
    }
}
