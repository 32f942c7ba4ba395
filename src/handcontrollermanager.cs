/*
 * Swaps the HandController's left and right graphics models between four sets chosen by White or
 * Black and by gender. The string overload sends three exact names to the Black sets; any other
 * name uses a White set, and it counts as female if it contains "female". Each set must hold at
 * least two models, left at index 0 and right at index 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class handcontrollermanager : MonoBehaviour
{
    public HandModel[] MaleWhiteHands;
    public HandModel[] MaleBlackHands;
    public HandModel[] FemaleWhiteHands;
    public HandModel[] FemaleBlackHands;
    public bool bCurrentlyWhite = true;

    public HandController handy;

    static Dictionary<string, int> ov;

	// Use this for initialization
	void Awake ()
    {
        handy = GetComponent<HandController>();
	}
	
    void Start()
    {

    }

	// Update is called once per frame
	void Update ()
    {
        	
	}

    public void SleightOfHand(bool bWhite, bool female)
    {
        if (handy != null)
        {
            HandModel[] chosenHand;
            if (bWhite && female)
                chosenHand = FemaleWhiteHands;
            else if (bWhite && !female)
                chosenHand = MaleWhiteHands;
            else if (!bWhite && female)
                chosenHand = FemaleBlackHands;
            else
                chosenHand = MaleBlackHands;

            handy.leftGraphicsModel = chosenHand[0];
            handy.rightGraphicsModel = chosenHand[1];
            bCurrentlyWhite = bWhite;
            FlipHands();
        }
    }

    public void FlipHands()
    {
        if (handy != null)
        {
        }
    }

    public void SleightOfHand(string sName)
    {
        switch (sName)
        {
            case "vr_leap_female_00":
                SleightOfHand(false, true);
                break;
            case "vr_leap_male_02":
            case "vr_leap_male_03":
                SleightOfHand(false, false);
                break;
            default:
                // For example, vr_leap_female_07 contains "female" and gets FemaleWhiteHands; the
                // switch above is case-sensitive, so other spellings of the listed names end up
                // here.
                bool bFemale = sName.ToLower().Contains("female");
                SleightOfHand(true, bFemale);
                break;
        }
    }

}
