/*
 * Shows a table's status on two TextMesh signs, front and back, and tints their backgrounds. The
 * constructor finds fixed child paths under the table root, so a missing child fails there.
 * OnUpdate builds a label from player names or special states. UpdateDisplay colours the boards by
 * whether the nickname takes part and shows the raw status.
 */
using UnityEngine;

public class OutsideIndicatorBoss
{
    public static Color GREEN = new Color(0.2f, 1f, 0.2f);
    public static Color GREY = Color.grey;
    public static Color BLUE = new Color(.2f,.2f,1f);
    public static Color RED = new Color(1f,.2f,.2f);
    public static Color DARK_GREEN = new Color(.1f,.6f,.4f);
    public static Color YELLOW = Surreal.ColorFromString("#fff600");

    GameObject backgroundBackBoard ;
    GameObject backgroundFrontBoard ;
    TextMesh StatusBack ; 
    TextMesh StatusFront ;
    string nickname ;

    public OutsideIndicatorBoss(GameObject billiardTableRoot, string nickname) {
        var OutsideIndicatorRoot =  billiardTableRoot.transform.Find("ActiveGameMarker/TextStatusDisplay") ;
        backgroundBackBoard = OutsideIndicatorRoot.Find("BackgroundBack").gameObject;
        backgroundFrontBoard = OutsideIndicatorRoot.Find("BackgroundFront").gameObject  ;
        StatusBack = OutsideIndicatorRoot.Find("BackgroundBack/statusback").GetComponent<TextMesh>() ;
        StatusFront = OutsideIndicatorRoot.Find("BackgroundFront/statusfront").GetComponent<TextMesh>() ;
        this.nickname = nickname ;
    }

    public void OnUpdate(BilliardGameState gameState) {
        string label = gameState.status.ToString();

        // Label precedence: the status text is replaced by the first player's name, then extended
        // to "A vs B" with a second player; a ban or a dead game overrides both.
        if (gameState.players.Count > 0)
        {
            label = gameState.players[0].name;
        }

        if (gameState.players.Count > 1)
        {
            label = label + " vs " + gameState.players[1].name;
        }

        if (gameState.IsBannedFromGame(nickname)) {
            label = "You are banned!" ;
        }
        else if (gameState.IsGameDead())
        {
            label = "game is over! No rematch..";
        }
        else if (gameState.CanPlayerAct(nickname))
        {
        }
        else if (gameState.IsParticipant(nickname))
        {
        }
        StatusFront.text = label ;
        StatusBack.text = label ;
    }

    public void UpdateDisplay(BilliardGameState gameState) {
        // Green when the stored nickname is a participant, grey otherwise; reading
        // Renderer.material gives each board its own material instance.
        var color = (gameState.IsParticipant(nickname))? GREEN: GREY;

        backgroundBackBoard.GetComponent<Renderer>().material.color = color ;
        backgroundFrontBoard.GetComponent<Renderer>().material.color = color ;

        string label = gameState.status.ToString(); ;
        StatusFront.text = label ;
        StatusBack.text = label ;
    }
}
