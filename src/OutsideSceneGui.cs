/*
 * An immediate-mode name menu that ConnectionMenu redraws on every OnGUI pass. While no player
 * name is reported, it shows either a Connect button or, once that button is pressed, a window.
 * The window holds a text field, a Save button and preset names, and each of these passes a name
 * to ConnectionMenu.SetPlayerName. Close hides the window again. Once a non-empty name comes back,
 * nothing is drawn.
 */
using UnityEngine;

public class OutsideSceneGui
{
    private string playerNameInput;


    private GUISkin skin;

    private readonly ConnectionMenu connectionMenu;
    public bool isTheWholeMenuVisible;


    public OutsideSceneGui(ConnectionMenu connectionMenu)
    {
        this.connectionMenu = connectionMenu;

        // The default suggestion looks like "P4821". Integer Random.Range excludes its upper
        // bound, so the number runs from 1 to 9999.
        playerNameInput = "P" + Random.Range(1, 10000);
        // The skin is applied only on passes where the menu is drawn.
        skin = (GUISkin)(Resources.Load("PoolGuiSkin"));

        isTheWholeMenuVisible = false;
    }

    public void OnGUI()
    {
        var playerName = this.connectionMenu.GetPlayerName();

        if (playerName == null || playerName.Length == 0)
        {
            GUI.skin = this.skin;


            if (isTheWholeMenuVisible)
            {
                // Window id 9 lets Unity's GUI track this window from frame to frame. It is placed
                // 40% across and 10% down the screen.
                GUILayout.Window(9, new Rect(0.4f * Screen.width, 0.1f * Screen.height, 300, 100), RenderNameMenu,
                    "Please enter a name:");
            }

            else
            {
                // The press is stored in isTheWholeMenuVisible, so the window keeps showing on
                // later passes instead of for a single frame.
                if (
                    GUI.Button(GuiTools.GetRelativeRect(0.85f, 0.3f, 0.15f, 0.1f), "Connect...")
                )
                {
                    isTheWholeMenuVisible = true;
                }
            }
        }
    }

    public void RenderNameMenu(int id)
    {
        // Each Begin must pair with its End in this nesting, or Unity's layout pass reports an
        // error.
        GUILayout.BeginVertical();

        GUILayout.Space(10);


        GUILayout.BeginHorizontal();
        GUILayout.Space(10);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Space(10);
        {
            // TextField returns the edited text each pass, so assigning it back is what keeps the
            // typed input.
            this.playerNameInput = GUILayout.TextField(this.playerNameInput);

            GUILayout.Space(10);
        }
        GUILayout.EndHorizontal();


        GUILayout.BeginHorizontal();
        GUILayout.Space(10);
        {
            GUILayout.BeginVertical();
            {
                // Save appears only for a non-empty name. Otherwise a prompt label takes its
                // place.
                if (playerNameInput.Length >= 1)
                {
                    if (GuiTools.Button("Save"))
                    {
                        this.connectionMenu.SetPlayerName(this.playerNameInput);
                    }
                }
                else
                {
                    GUILayout.Label("Enter a name to continue...");
                }

                GUILayout.Space(50);
                RenderShortCutButtons();
            }
            GUILayout.EndVertical();

            GUILayout.Space(10);
        }
        GUILayout.EndHorizontal();


        GUILayout.EndVertical();
    }

    private void RenderShortCutButtons()
    {
        GUILayout.BeginVertical();

        GUILayout.Space(10);

        // Each preset button sets its fixed name directly, without going through the text field.
        if(GuiTools.Button("WindowsEditor"))
        {
            connectionMenu.SetPlayerName("WindowsEditor");
        }

        if (GuiTools.Button("TestPlayerA"))
        {
            connectionMenu.SetPlayerName("TestPlayerA");
        }

        if (GuiTools.Button("TestPlayerB"))
        {
            connectionMenu.SetPlayerName("TestPlayerB");
        }

        if (GuiTools.Button("Close"))
        {
            // This only hides the window, so the Connect button shows again on the next pass.
            isTheWholeMenuVisible = false;
        }

        GUILayout.Space(10);

        GUILayout.EndVertical();
    }
}
