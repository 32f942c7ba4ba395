/*
 * Draws one player's tray of pocketed-ball icons along the top edge of the screen with Unity's
 * immediate-mode GUI, for eight-ball and three-ball games. The constructor fixes the tray's
 * horizontal anchor from the player perspective and scales offsets and font sizes by
 * Slice.GetScaleFactor. Each frame, Draw picks the tray for the game type; that tray clamps the
 * panel onto the screen, draws a highlighted background when it is this player's turn, then the
 * ball icons and the own-turn countdown. The three-ball tray also draws a two-digit shot counter
 * and, for a pending challenge with no player, a name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallDisplay {
    private Slice bgHighlightedSlice;
    private Slice bgNotHighlightedSlice;
    private Slice[] iconSlices;
    private float relativePositionOfBallDisplay;
    /// <summary>
    /// Rebuilt on every DrawBalls call and keyed by pocketing order, so iterating Values lays icons
    /// out left to right in the order the balls were sunk. SortedList.Add throws on a duplicate
    /// key, so keys must be distinct within one call.
    /// </summary>
    private SortedList<int, RollingBall> sunkenBalls;
    private float scaleFactor;
    private Slice bgHighlightedSlice_threeball;
    private Slice bgNotHighlightedSlice_threeball;
    private GUIStyle threeballCounterTextStyle;
    private GUIStyle nameTextStyle;
    private Vector2 ballsOffset = Vector2.zero;
    private Vector2 columnShift = Vector2.zero;

    public BallDisplay(BilliardGameState.PlayerPerspective perspective,
                       Slice bgHighlightedSlice, Slice bgNotHighlightedSlice,
                       Slice bgHighlightedSlice_threeball, Slice bgNotHighlightedSlice_threeball,
                       Slice[] iconSlices) {
        this.bgHighlightedSlice = bgHighlightedSlice;
        this.bgNotHighlightedSlice = bgNotHighlightedSlice;
        this.bgHighlightedSlice_threeball = bgHighlightedSlice_threeball;
        this.bgNotHighlightedSlice_threeball = bgNotHighlightedSlice_threeball;
        this.iconSlices = iconSlices;

        // Every perspective other than self, not just opponent, anchors the tray at 70% of the
        // screen width.
        if(perspective == BilliardGameState.PlayerPerspective.self){
            this.relativePositionOfBallDisplay = 0.3f;
        } else { // == BilliardGameState.PlayerPerspective.opponent 
            this.relativePositionOfBallDisplay = 0.7f;
        }

        sunkenBalls = new SortedList<int, RollingBall>();

        scaleFactor = Slice.GetScaleFactor(); 
        // Offsets are in unscaled pixels: with a scale factor of 2, the first icon sits (24, 14)
        // from the panel corner and each following icon 86 pixels further right.
        ballsOffset = new Vector2(12, 7) * scaleFactor;
        columnShift = new Vector2(43, 0) * scaleFactor;
        threeballCounterTextStyle = new GUIStyle();
        threeballCounterTextStyle.alignment = TextAnchor.UpperCenter;
        threeballCounterTextStyle.normal.textColor = DesignConstants.THREEBALL_COUNTER_TEXT_COLOR;
        // Truncated to int, so a scale factor of 1.5 gives a 51-point counter font.
        threeballCounterTextStyle.fontSize = (int) (34 * scaleFactor);            
        nameTextStyle = new GUIStyle();
        nameTextStyle.alignment = TextAnchor.UpperCenter;
        nameTextStyle.normal.textColor = Color.white;
        nameTextStyle.fontSize = (int) (22 * scaleFactor);            

    }

    float lastPrintTime;
    
    public void Draw(BilliardGameState.Player player, BilliardGameState gameState, TimeoutController.TimeoutState timeoutState, float secondsLeftInCountdown) {
        if(gameState.gameType == BilliardGameState.GameType.eightball){
            DrawEightballTray(player, gameState, timeoutState, secondsLeftInCountdown);
        }

        if(gameState.gameType == BilliardGameState.GameType.threeball){
            DrawThreeballTray(player, gameState, timeoutState, secondsLeftInCountdown);
        }
    }
    
    private void DrawEightballTray(BilliardGameState.Player player, BilliardGameState gameState, TimeoutController.TimeoutState timeoutState, float secondsLeftInCountdown){
        float trayWidth = bgNotHighlightedSlice.width;
        // Centres the tray on its anchor: on a 1000-pixel-wide screen with a 200-pixel tray, the
        // self tray starts at 300 - 100 = 200.
        Vector2 panelPosition = new Vector2(relativePositionOfBallDisplay * Screen.width - trayWidth/2, 0);
        
        // ensure that background is not beyond screen
        panelPosition.x = Mathf.Clamp(panelPosition.x, 0,  Screen.width - trayWidth);
        
        bool isThisPlayersTurn = player == gameState.GetPlayerAtTurn();
        DrawBackground(panelPosition, isThisPlayersTurn, bgHighlightedSlice, bgNotHighlightedSlice);
        
        // In multiplayer, a player without a suit gets only the background, because before suits
        // are assigned nothing tells which sunk balls are theirs.
        if(gameState.mode == BilliardGameState.Mode.singlePlayer || player.suit != null){
            DrawBalls(panelPosition, gameState, isThisPlayersTurn, player);                
        }
        DrawTimeoutState(timeoutState, secondsLeftInCountdown, trayWidth, panelPosition);
    }

    private void DrawThreeballTray(BilliardGameState.Player player, BilliardGameState gameState, TimeoutController.TimeoutState timeoutState, float secondsLeftInCountdown){
        // With neither a player nor a challenge, there is nothing to show, so not even the
        // background is drawn.
        if(player == null && gameState.threeballChallenge == null){
            return;
        }

        float trayWidth = bgNotHighlightedSlice_threeball.width;
        Vector2 panelPosition = new Vector2(relativePositionOfBallDisplay * Screen.width - trayWidth/2, 0);
        
        // ensure that background is not beyond screen
        panelPosition.x = Mathf.Clamp(panelPosition.x, 0, Screen.width - trayWidth);
        
        bool isThisPlayersTurn = player == gameState.GetPlayerAtTurn();
        DrawBackground(panelPosition, isThisPlayersTurn, bgHighlightedSlice_threeball, bgNotHighlightedSlice_threeball);
        DrawBalls(panelPosition, gameState, isThisPlayersTurn, player);
        DrawTimeoutState(timeoutState, secondsLeftInCountdown, trayWidth, panelPosition);

        string shotCountString = null;
        // && binds tighter than ||, so slot 1 always shows its count, while slot 2 shows it only
        // in multiplayer.
        if(player != null && player.slot==BilliardGameState.Slot._1 || player != null && player.slot==BilliardGameState.Slot._2 && gameState.mode == BilliardGameState.Mode.multiPlayer){
            shotCountString = ToTwoDigitsString(player.threeballShotCount);
        }
        else if(player == null && gameState.threeballChallenge != null && gameState.threeballChallenge.challengerShotCount != null && gameState.threeballChallenge.challengerShotCount != null && gameState.threeballChallenge.challengerShotCount != null) {
            // Without a player, the tray stands for the challenger and shows the challenger's
            // recorded shot count.
            shotCountString = ToTwoDigitsString((int)gameState.threeballChallenge.challengerShotCount);
        }
        
        if(shotCountString!=null){
            float counterOnePosX = 0.25f;
            float counterTwoPosX = 0.38f;
            float counterPosY = -0.4f;
            float counterSizeX = trayWidth;
            float counterSizeY = bgNotHighlightedSlice.height;

            // The two digits are separate labels at 25% and 38% of the tray width; a count of 7
            // draws "0" and then "7".
            GUI.Label(new Rect(panelPosition.x+trayWidth*counterOnePosX, counterPosY, counterSizeX, counterSizeY), shotCountString.Substring(0,1), threeballCounterTextStyle);
            GUI.Label(new Rect(panelPosition.x+trayWidth*counterTwoPosX, counterPosY, counterSizeX, counterSizeY), shotCountString.Substring(1,1), threeballCounterTextStyle);
        }
        
        if(player == null && gameState.threeballChallenge != null){
            // While the challenger has no shot count yet, the invitee's id is shown instead.
            string nameText = gameState.threeballChallenge.challengerShotCount!=null ? gameState.threeballChallenge.challengerId : gameState.threeballChallenge.inviteeId;
            GUI.Label(new Rect(panelPosition.x+trayWidth*0.1f, bgNotHighlightedSlice.height, trayWidth, bgNotHighlightedSlice.height), nameText, nameTextStyle);
        }
    }
    
    private void DrawTimeoutState(TimeoutController.TimeoutState timeoutState, float secondsLeftInCountdown, float trayWidth, Vector2 panelPosition){
        // Only the countdown for the local player's own turn is drawn, just below the tray at 90%
        // of the background height.
        if (timeoutState == TimeoutController.TimeoutState.COUNTING_DOWN_OWN_TURN){ 
            GUIStyle style = GUI.skin.GetStyle("Label");
            style.alignment = TextAnchor.UpperCenter;
            Rect countdownSizeAndPosition = new Rect(panelPosition.x, bgNotHighlightedSlice.height*0.9f, trayWidth, bgNotHighlightedSlice.height);
            GUI.Label(countdownSizeAndPosition, TimeoutGui.FormatCountdownString(secondsLeftInCountdown), style);
        }
    }
    
    /// <summary>
    /// Clamps to 0..99 and left-pads with a zero, so the result always has two characters for the
    /// Substring calls: -3 gives "00", 5 gives "05", 150 gives "99".
    /// </summary>
    private static string ToTwoDigitsString (int shotCount)
    {
        if(shotCount<0){shotCount=0;}
        if(shotCount>99){shotCount=99;}
        
        string shotCountString = System.Convert.ToString(shotCount);
        if(shotCount<10){
            shotCountString = "0" + shotCountString;
        }
        return System.Convert.ToString(shotCountString);
    }
    
    private void DrawBalls(Vector2 panelPosition, BilliardGameState gameState, bool isThisPlayersTurn, BilliardGameState.Player player){
        sunkenBalls.Clear();
        
        RollingBall[] balls = gameState.balls;

        // True for a challenge tray with no player whose invitee id matches the first player's
        // name.
        bool isThreeballChallengeDueToAccept = player == null && gameState.threeballChallenge != null && gameState.players[0].name == gameState.threeballChallenge.inviteeId;
        // Starts at index 1, so index 0 is never shown.
        for(int i=1; i<balls.Length; i++){
            RollingBall ball = balls[i];        
            
            // For such a challenge, balls 1, 2 and 3 are shown whether or not they are sunk.
            bool isVisuallyHighlightedBall = isThreeballChallengeDueToAccept && (i==1 || i==2 || i==3);
            bool drawHighlightedBall;            
            if(gameState.gameType == BilliardGameState.GameType.eightball){
                // Eight-ball highlights the player's own suit. In single player the null-player
                // tray shows the suit opposite to the first player's.
                drawHighlightedBall = player!=null && ball.suit == player.suit;                    
                if(gameState.mode == BilliardGameState.Mode.singlePlayer && gameState.gameType == BilliardGameState.GameType.eightball && player==null && ball.suit == gameState.players[0].suit.Invert()){
                    drawHighlightedBall = true;
                }
            }
            else if(gameState.gameType == BilliardGameState.GameType.threeball){
                // Three-ball shows a player's balls only on their turn, or in single player.
                drawHighlightedBall = (player!=null && (isThisPlayersTurn || gameState.mode == BilliardGameState.Mode.singlePlayer)) || isVisuallyHighlightedBall;
            }
            else { 
                drawHighlightedBall = false;
            }

            // Parsed as (highlighted and sunk and neither ball 8 nor ball 0) or visually
            // highlighted, so challenge balls bypass the sunk check.
            if(drawHighlightedBall && ball.IsSunk() && ball.number != 8 && ball.number != 0 || isVisuallyHighlightedBall){
                int key = ball.sunkIndex;
                                
                if(isVisuallyHighlightedBall){
                    // Challenge balls are unsunk, so their array index (1, 2, 3) orders them
                    // instead of sunkIndex.
                    key = i;
                }

                sunkenBalls.Add(key, ball);
            }
        }
        
        int ballNumberOfSunkBalls = 0;
        foreach (RollingBall ball in sunkenBalls.Values) {
            // The nth icon is placed at panel + ballsOffset + n * columnShift; at scale 1, with a
            // panel at x = 200, the third icon is at x = 200 + 12 + 86 = 298. The icon is picked
            // by ball number.
            iconSlices[ball.number].DrawAt(panelPosition + ballsOffset + ballNumberOfSunkBalls * columnShift);
            ballNumberOfSunkBalls++;
        }
    }

    private void DD(string s){
        if ( Time.time > lastPrintTime )
            lastPrintTime = Time.time + 3f;
    }

    /// <summary>
    /// The slice parameters hide the fields of the same name, so the caller decides between the
    /// eight-ball and three-ball backgrounds.
    /// </summary>
    private void DrawBackground(Vector2 position, bool isThisPlayersTurn, Slice bgHighlightedSlice, Slice bgNotHighlightedSlice){
        if(isThisPlayersTurn){
            bgHighlightedSlice.DrawAt(position);
        }
        else {
            bgNotHighlightedSlice.DrawAt(position);
        }
    }
}
