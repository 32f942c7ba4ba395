/*
 * Holds one billiard ball's number, play status, sinking order, table-local position and rotation,
 * and converts them to and from text. The public fields are excluded from JSON. The `ball` string
 * property carries them instead, through Encode and Decode, which use invariant culture so the
 * text is the same on any locale. Status changes come from SinkBall, SetScratched and
 * ResetAtLocalPosition, which map the player whose turn it is onto a per-player sunk status.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Globalization;

public class RollingBall {

    public enum Status { inGame, sunkByPlayerA, sunkByPlayerB };
    /// <summary>
    /// Value of sunkIndex for a ball still on the table; ResetAtLocalPosition sets it.
    /// </summary>
    public const int NOT_SUNK = -1;
	private const char SEPARATOR = '|';
    [JsonFx.Json.JsonIgnoreAttribute]
    public int sunkIndex;
	[JsonFx.Json.JsonIgnoreAttribute]
	public int number;
    [JsonFx.Json.JsonIgnoreAttribute]
	public Status status;
    [JsonFx.Json.JsonIgnoreAttribute]
	public Vector3 localPosition;
    [JsonFx.Json.JsonIgnoreAttribute]
    public Quaternion rotation;
    
    public RollingBall() {}

    /// <summary>
    /// Starts the ball in play at the given position with identity rotation and sunkIndex NOT_SUNK.
    /// </summary>
    public RollingBall( int number, float x, float y, float z ) {
		this.number = number;
        ResetAtLocalPosition(new Vector3(x, y, z));
	}

	public RollingBall( RollingBall other ) {
		number        = other.number;
		sunkIndex = other.sunkIndex;
        status        = other.status;
		localPosition = other.localPosition;
		rotation      = other.rotation;
	}

    /// <summary>
    /// Read and written as JSON in place of the ignored fields: get returns Encode's text and set
    /// parses it with Decode.
    /// </summary>
    public string ball {  
        get { return Encode(); }
        set { Decode(value); }
    }
    
	[JsonFx.Json.JsonIgnoreAttribute]
    public string positionAndRotation { 
        get { return string.Join( string.Empty+SEPARATOR, new string[] { 
            EncodeFloat( localPosition.x ), EncodeFloat( localPosition.y ), EncodeFloat( localPosition.z ),
            EncodeFloat( rotation.x      ), EncodeFloat( rotation.y      ), EncodeFloat( rotation.z      ), EncodeFloat( rotation.w )
        } ); } 
        set { 
			var floats = value.Split( SEPARATOR );
			localPosition.x = ParseFloat( floats[ 0 ] );
			localPosition.y = ParseFloat( floats[ 1 ] );
			localPosition.z = ParseFloat( floats[ 2 ] );
			rotation.x      = ParseFloat( floats[ 3 ] );
			rotation.y      = ParseFloat( floats[ 4 ] );
			rotation.z      = ParseFloat( floats[ 5 ] );
			rotation.w      = ParseFloat( floats[ 6 ] );
        } 
    }
	
    /// <summary>
    /// Writes at most four decimals with no trailing zeros, so 0.123456 becomes "0.1235" and 2.0
    /// becomes "2"; because of the rounding, values do not round-trip exactly.
    /// </summary>
    public static string EncodeFloat( float f ) {
		return f.ToString( "0.####", CultureInfo.InvariantCulture );
	}
	
	public static float ParseFloat( string s ) {
		return float.Parse( s, CultureInfo.InvariantCulture );
	}
	
    /// <summary>
    /// Rotation is written as Euler angles, not as a quaternion. Example: number 3, inGame,
    /// position (1.5, 0, -2), identity rotation and unsunk give "(3) [inGame] p=(1.5,0,-2)
    /// r=(0,0,0) sunk=(-1)".
    /// </summary>
    private string Encode() {
        Vector3 rot = this.rotation.eulerAngles;
        return string.Format( "({0}) [{1}] p=({2},{3},{4}) r=({5},{6},{7}) sunk=({8})", 
			  this.number, this.status, 
			  EncodeFloat(this.localPosition.x), EncodeFloat(this.localPosition.y), EncodeFloat(this.localPosition.z),
			  EncodeFloat(rot.x), EncodeFloat(rot.y), EncodeFloat(rot.z),
			  this.sunkIndex);
    }
    
    private void Decode(string value) {
        // Mirrors Encode's layout. The number must be one or two digits, the status must be a word
        // matching a Status name, and the sunk group takes any text up to ')' so "-1" passes.
        string regex = @"\((\d{1,2})\)\s" +
                       @"\[(\w+)\]\s"+
                       @"p=\(([^,]+),([^,]+),([^)]+)\)\s"+
                       @"r=\(([^,]+),([^,]+),([^)]+)\)\s"+
                       @"sunk=\(([^)]+)\)";
        Regex re = new Regex(regex);
        Match m = re.Match(value);
        
        if(m.Success) {
            GroupCollection g = m.Groups;
            // Fields assigned before a failing parse keep their new values; the failure is logged
            // and the method carries on.
            try { 
                number = Convert.ToInt32(g[1].Value);
                status = (Status) Enum.Parse(typeof(Status), g[2].Value);
                
                float x = float.Parse(g[3].Value, CultureInfo.InvariantCulture);
                float y = float.Parse(g[4].Value, CultureInfo.InvariantCulture);
                float z = float.Parse(g[5].Value, CultureInfo.InvariantCulture);
                localPosition = new Vector3(x, y, z);
                
                float rotx = float.Parse(g[6].Value, CultureInfo.InvariantCulture);
                float roty = float.Parse(g[7].Value, CultureInfo.InvariantCulture);
                float rotz = float.Parse(g[8].Value, CultureInfo.InvariantCulture);
                // Setting eulerAngles on the field rebuilds the quaternion from the decoded
                // angles.
                rotation.eulerAngles = new Vector3(rotx, roty, rotz);
            }
            catch(Exception e) {
                Debug.LogError("Error parsing ball string '{0}'. Error: {1}."
                               .F(value, e.Message));
            }

            sunkIndex = Convert.ToInt32(g[9].Value);
        } else {
            // When the pattern does not match, no field is changed.
            Debug.LogError("Unable to parse ball string: '{0}'.".F(value));
        }
    }    

    /// <summary>
    /// Slot _1 maps to sunkByPlayerA and slot _2 to sunkByPlayerB; any other slot logs an error and
    /// yields inGame, which leaves the ball in play.
    /// </summary>
    public Status GetBallSunkStatusForPlayerAtTurn(BilliardGameState.Player player) {
        if(player.slot.Equals(BilliardGameState.Slot._1)) {
            return Status.sunkByPlayerA;
        } else if (player.slot.Equals(BilliardGameState.Slot._2)) {
            return Status.sunkByPlayerB;
        } else {
            Debug.LogError("Want to set ball to sunk state, but could not get the player who's turn it is.");
            return Status.inGame;
        }
            
    }

    /// <summary>
    /// The ball numbered 0 gets its status changed but keeps its previous sunkIndex; every other
    /// ball records newSunkIndex.
    /// </summary>
    public void SinkBall(BilliardGameState.Player player, int newSunkIndex) {
        this.status = GetBallSunkStatusForPlayerAtTurn(player);
        if(number != 0) {
            this.sunkIndex = newSunkIndex;
        }
    }

    /// <summary>
    /// True for numbers 1 to 7; 0 and 8 are excluded.
    /// </summary>
    public bool IsSolid() {
        return (this.number != 0 && this.number != 8 && this.number < 8);
    }

    public bool IsEightball() {
        return (number == 8);
    }
    
    /// <summary>
    /// Null for 0 and 8; numbers 1 to 7 are solid and numbers above 8 are striped.
    /// </summary>
    public BilliardGameState.Suit? suit {
        get {
            if(this.number == 0 || this.number == 8) {
                return null;
            }
            return IsSolid()?BilliardGameState.Suit.solid:BilliardGameState.Suit.striped;    
        }
    }

    public bool IsSunk () {
        return (this.status != Status.inGame);
    }

    /// <summary>
    /// Only the status changes; sunkIndex is left as it was.
    /// </summary>
    public void SetScratched(BilliardGameState.Player player) {
        this.status = GetBallSunkStatusForPlayerAtTurn(player);
    }

    public bool IsWhiteball() {
        return (this.number == 0);
    }

    public void ResetAtLocalPosition(Vector3 localPosition) {
        this.localPosition = localPosition;
        this.rotation = Quaternion.identity;
        this.status = Status.inGame;
        this.sunkIndex = NOT_SUNK;
    }

    /// <summary>
    /// Copies the same five stored fields as the copy constructor, but onto this existing instance.
    /// </summary>
    internal void SetData(RollingBall ball) {
        this.sunkIndex = ball.sunkIndex;
        this.number = ball.number;
        this.status = ball.status;
        this.localPosition = ball.localPosition;
        this.rotation = ball.rotation;
    }
}
