using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Our Dialog to show to show off our FB invites from Facebook. Unforunately we cannot yet style the
/// dialog box of FB. So it is implemented on the HTML/JS side of the site
/// </summary>
public class InviteDialog : MonoBehaviour
{
    public static bool bShowIt = false;
    public static bool bClosingDialog;

    string[] theList = new string[0];
    string[] theUserIDList = new string[0];

    void Awake()
    {
    }
    // Use this for initialization
    void Start()
    {
        StartCoroutine(ShowDialogWhenReady());
    }

    /// <summary>
    /// Shows the invite dialog only in scenes with staterooms, and only once the transition and
    /// tutorial backgrounds are gone, polling every 0.1 s.
    /// </summary>
    System.Collections.IEnumerator ShowDialogWhenReady()
    {

        int iCount = GameObject.FindGameObjectsWithTag("stateroom_id").Length;
        if (iCount > 0)
        {
            while (Surreal.t2dTransitionBackground != null || Surreal.t2dTutorialBackground1 != null || Surreal.t2dTutorialBackground2 != null)
            {
                yield return new WaitForSeconds(.1f);
            }
            ShowDialog();
        }
        yield break;
    }

    void SelectedFriends(string strKey, int iItemCount, int[] aiChoices)
    {
        if (aiChoices != null)
        {
            Debug.LogWarning("got " + iItemCount + " and " + aiChoices.Length);
        }
        Surreal.CloseListbox(new SurrealListbox.ListboxDelegate(SelectedFriends));
    }

    void ShowDialog()
    {
        FBRouter.FBInviteAllFriends(false);
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Sets bClosingDialog for one second after the list closes.
    /// </summary>
    IEnumerator DoneClosing()
    {
        bClosingDialog = true;
        yield return new WaitForSeconds(1.0f);
        bClosingDialog = false;
    }

    /// <summary>
    /// The picked indices refer to positions in theUserIDList. Selecting every friend sends a
    /// non-partial invite, which opens the multi-friend selector instead of sending to the chosen
    /// list.
    /// </summary>
    void OnPickedFromList(List<int> pickedItems)
    {
        List<string> FriendIDs = new List<string>();
        foreach (int choice in pickedItems)
        {
            FriendIDs.Add(theUserIDList[choice]);

        }
        L.i(string.Join(",", FriendIDs.ToArray()));

        FBRouter.FBInviteFriends(!(FriendIDs.Count == FBRouter.FBFriendsList.data.Count), string.Empty, string.Empty, FriendIDs.ToArray(), null, null);
        Debug.LogWarning("preparing to send invites");
        StartCoroutine(DoneClosing());
    }

    void OnCancelledList()
    {
        Debug.LogWarning("cancelling invites");
        StartCoroutine(DoneClosing());
    }

}
