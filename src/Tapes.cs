/*
 * Records a game as a tape and stores it in three files: game states keyed by step as JSON, player
 * targets as one text line each, and ball keyframes grouped under step headers. Tape holds the
 * three collections. TapeWriter sorts and encodes them through the Target and BallKeyFrame
 * encoders and the JSON writer, and TapeReader parses the same layouts back into a new Tape. Times
 * become integer keys by multiplying by 100 and truncating, so entries within the same hundredth
 * of a second share one key. ThreeballChallenge is a separate JSON-backed record of a challenge
 * between two players.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One recorded player pose: when it happened, which slot it belongs to, and where the actor stands
/// and looks.
/// </summary>
public class Target  {        
    public float time;
    public BilliardGameState.Slot player;
    public BilliardActorDestination actorPose;
    
    public static class DeAndEnCoder {
        /// <summary>
        /// Groups 1 and 2 are the seconds and fraction digits of the time, 3 is the player, 4 is
        /// the animation text, 5 to 10 are the position and look-at coordinates, and 11 is a
        /// trailing bracketed number.
        /// </summary>
        private static Regex decoderRegex = new Regex(@"\[\s+(\d+):(\d+)\] Player.(\w)..(\w+) @ \s+(\S+)\|(\S+)\|(\S+)\|(\S+)\|(\S+)\|(\S+)\s+\[(\d*)\]=>");
		
        public static Target Decode(string inputString) {
            Match m = decoderRegex.Match(inputString);
            if(m!=null) {
                // Twelve counts group 0 plus the eleven capture groups.
                if(m.Groups.Count==12) {
                    string s_s = m.Groups[1].Value;
                    string s_MS = m.Groups[2].Value;
                    string player = m.Groups[3].Value;
                    
                    string animationData = m.Groups[4].Value;
                    BilliardActorAnimation animation = BilliardActorAnimation.Decode(animationData);

                    string s_x = m.Groups[5].Value;
                    string s_y = m.Groups[6].Value;
                    string s_z = m.Groups[7].Value;
                    string s_u = m.Groups[8].Value;
                    string s_v = m.Groups[9].Value;
                    string s_w = m.Groups[10].Value;
                    Vector3 pos = new Vector3(float.Parse(s_x, CultureInfo.InvariantCulture), float.Parse(s_y, CultureInfo.InvariantCulture), float.Parse(s_z, CultureInfo.InvariantCulture));
                    Vector3 lookat = new Vector3(float.Parse(s_u, CultureInfo.InvariantCulture), float.Parse(s_v, CultureInfo.InvariantCulture), float.Parse(s_w, CultureInfo.InvariantCulture));
                    

                    // Seconds and fraction digits are rejoined with a dot, so "02" and "5000" give
                    // 2.5; Encode writes the dot as ':', which is why the two parts arrive split.
                    float time = float.Parse(s_s + "." + s_MS, CultureInfo.InvariantCulture);
                    BilliardGameState.Slot slot = (BilliardGameState.Slot) Enum.Parse(typeof(BilliardGameState.Slot), player);
                    return new Target(time, slot, new BilliardActorDestination(pos, lookat, animation, null));
                } else {
                    Debug.LogError("Could not parse target: Bad number of groups found: "+m.Groups.Count);
                }
            } else {
                Debug.LogError("Could not parse target: No pattern match.");
            }
            // Exceptions from float.Parse or Enum.Parse are not caught here and reach the caller.
            return null;
        }

        /// <summary>
        /// Writes the time relative to lowestInteger, which is a hundredths key. Example: time 12.5
        /// with lowestInteger 1000 gives 12.5 - 10 = 2.5, formatted as "02.5000" and then
        /// "02:5000", right-aligned in ten characters inside the brackets.
        /// </summary>
        public static string Encode(Target target, int lowestInteger) {
            float decodedTime = target.time-((float)lowestInteger)/((float)100);
            string timestring = decodedTime.ToString("00.0000", CultureInfo.InvariantCulture);
            return string.Format("[{0,10}] Player.{1}  {2}",
            timestring.Replace(".", ":"),
            target.player.ToString(),
            target.actorPose.Encode());
        }
    }

    public Target (float time, BilliardGameState.Slot player, BilliardActorDestination actorPose) {
        this.time = time;
        this.player = player;
        this.actorPose = actorPose;
    }

}

/// <summary>
/// Ball keyframes grouped by the step they start from.
/// </summary>
public class BallAnimations {

    public Dictionary<int, BallAnimation> animations;

    public BallAnimations() {
        animations = new Dictionary<int, BallAnimation>();
    }

    /// <summary>
    /// The getter throws if no animation exists for that step.
    /// </summary>
    public BallAnimation this[int i] {
        get {
            return animations[i];
        }
        set {
            animations[i] = value;
        }
    }

    internal void Clear() {
        animations.Clear();
    }
    
    /// <summary>
    /// Files the whole keyframe group under its own fromStep, creating that step's animation on
    /// first use.
    /// </summary>
    internal void Add(BallKeyFrames keyframes) {
        GetOrCreateBallAnimation(keyframes.fromStep).Add(keyframes);
    }

    private BallAnimation GetOrCreateBallAnimation(int fromStep) {
        BallAnimation ba;
        if(!animations.ContainsKey(fromStep)) {
            ba = new BallAnimation(fromStep);
            animations.Add(fromStep, ba);
        } else {
            ba = animations[fromStep];
        }
        return ba;
    }

    public void Add(int tableIndex, int fromStep, BallKeyFrame bkf) {
        BallAnimation ba = GetOrCreateBallAnimation(fromStep);
        ba.Add(tableIndex, fromStep, bkf);
    }

}

/// <summary>
/// Keyframe groups for one step, keyed by the time key of their frames.
/// </summary>
public class BallAnimation {
    public int fromStep;
    public Dictionary<int, BallKeyFrames> ballsSnapshot;

    public BallAnimation() {
        ballsSnapshot = new Dictionary<int, BallKeyFrames>();
    }

    public BallAnimation(int fromStep) {
        ballsSnapshot = new Dictionary<int, BallKeyFrames>();
        this.fromStep = fromStep;
    }

    internal void Add(BallKeyFrames keyframes) {
        // Keyed by the first frame's time, so frames must not be empty, and Dictionary.Add throws
        // if a group already has that key.
        ballsSnapshot.Add(BallAnimation.GetTimeKey(keyframes.frames[0].time), keyframes);
    }
    
    /// <summary>
    /// Hundredths of a second truncated toward zero, e.g. 1.5 gives 150.
    /// </summary>
    public static int GetTimeKey (float time) {
        return (int) (time*100.0f);
    }

    /// <summary>
    /// Frames whose times fall on the same hundredth share one group. The first such frame creates
    /// the group with this tableIndex and fromStep, and later ones append to it.
    /// </summary>
    internal void Add(int tableIndex, int fromStep, BallKeyFrame bkf) {
        int timeKey = BallAnimation.GetTimeKey(bkf.time);
        BallKeyFrames bkfs;
        if(!ballsSnapshot.TryGetValue(timeKey, out bkfs)) {
            bkfs = new BallKeyFrames(tableIndex, fromStep, new List<BallKeyFrame>());
            ballsSnapshot[timeKey] = bkfs;
        }
        bkfs.frames.Add(bkf);
    }

    /// <summary>
    /// Largest frame time across all groups, starting from 0, so an empty animation or one with
    /// only negative times returns 0.
    /// </summary>
    public float GetLargestTime() {
        SortedList<int, BallKeyFrames> sortedDictionary = new SortedList<int, BallKeyFrames>(this.ballsSnapshot);
        List<BallKeyFrames> values = new List<BallKeyFrames>( sortedDictionary.Values );
        
        float largestTime = 0;
        foreach(BallKeyFrames bkfs in values) {
            foreach(BallKeyFrame bkf in bkfs.frames) {
                if(bkf.time>largestTime) {
                    largestTime = bkf.time;
                }
            }
        }
        return largestTime;
    }
}

/// <summary>
/// One recording: targets and ball animations, which are excluded from JSON, plus game states,
/// which are not, and the table index.
/// </summary>
public class Tape {
    
    // ticks -> target
    [JsonFx.Json.JsonIgnoreAttribute]
	public Dictionary<int, Target> playerTargets;
    
    public Dictionary<int, BilliardGameState> gameStates;
   
    public int tableIndex;

    [JsonFx.Json.JsonIgnoreAttribute]
    public BallAnimations ballAnimations;

    public Tape() {
        playerTargets = new Dictionary<int, Target>();
        ballAnimations = new BallAnimations();
        gameStates = new Dictionary<int, BilliardGameState>();
    }

    internal void Clear() {
        this.playerTargets.Clear();
        this.ballAnimations.Clear();
        this.gameStates.Clear();
    }

    internal void SetBilliardTableIndex(int tableIndex) {
        this.tableIndex = tableIndex;
    }
    
    public int GetTableIndex() {
        return tableIndex;
    }


    /// <summary>
    /// The first state stored for a step is kept; later states with the same step are dropped.
    /// </summary>
    public void Add(BilliardGameState gameState) {
        if(!gameStates.ContainsKey(gameState.step)) {
            gameStates.Add(gameState.step, gameState);
        } else {
            // ignore multiple write requests to gamestates.
        }
    }
    
    /// <summary>
    /// Keyed by hundredths of a second, e.g. time 3.5 gives 350; a later target with the same key
    /// replaces the earlier one. Exceptions are logged, not thrown.
    /// </summary>
    public void Add (Target target) {
        try {
            this.playerTargets[ (int)(target.time*100f)] = target;
        } catch (Exception e){
            L.i("Failed adding playertarget: "+e.Message);
        }
    }

    internal void Add(BallKeyFrames keyframes) {
        this.ballAnimations.Add(keyframes);
    }
}

public class TapeReader {
    private const string TAPE_JSON_FILE = "tape_gamestates.json";
    private const string TAPE_TARGETS = "tape_targets.txt";
    private const string TAPE_BALLANIMATIONS = "tape_ballanimations.txt";
    
    public TapeReader() {
    }

    /// <summary>
    /// Builds a fresh Tape from the three files in the path directory. tableIndex is passed only to
    /// the ball keyframes, so the Tape's own tableIndex field keeps its default.
    /// </summary>
    internal Tape ReadFromDisk(int tableIndex,  string path) {
        Tape tape = new Tape();
        tape.playerTargets = ReadPlayerTargets(path+"/"+TAPE_TARGETS);
        tape.ballAnimations = ReadBallAnimations(tableIndex, path+"/"+TAPE_BALLANIMATIONS);
        tape.gameStates = ReadGameStates(path+"/"+TAPE_JSON_FILE);
        return tape;
    }

    /// <summary>
    /// Outer JSON keys are discarded and each state is re-keyed by its own step, so a later entry
    /// with the same step overwrites an earlier one; null entries are skipped.
    /// </summary>
    private Dictionary<int, BilliardGameState> ReadGameStates(string filename) {
        Dictionary<int, BilliardGameState> gameStates = new Dictionary<int, BilliardGameState>();
        string read = System.IO.File.ReadAllText(filename, System.Text.Encoding.ASCII);
        Dictionary<string, BilliardGameState> deserializedDictionary = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, BilliardGameState>>(read);
        
        if(deserializedDictionary != null) {
            foreach(KeyValuePair<string, BilliardGameState> bgs in deserializedDictionary) {
                if(bgs.Value != null) {
                    gameStates[bgs.Value.step] = bgs.Value;
                }
            }
        }
        return gameStates;
    }
    
    private BallAnimations ReadBallAnimations(int tableIndex, string fileName) {
        BallAnimations ballAnimations = new BallAnimations();

        // Matches the header lines written by TapeWriter, with any spaces allowed around the step
        // number.
        Regex stepRegex = new Regex(@"=============\[\s*(\d+)\]================");
        // Keyframes that appear before the first header are filed under step 0.
        int currentStep = 0;
        
        string[] lines = FileUtils.LoadLinesFromFile(fileName);
        for(int i=0; i<lines.Length; i++) {
            string pureLine = lines[i];
            pureLine = pureLine.Trim();
            if(pureLine.Length<=0) {
                continue;
            }
            
            Match txl = stepRegex.Match(pureLine);
            if(txl.Groups.Count==2) {
                string fromStepString = txl.Groups[1].Value;
                currentStep = int.Parse(fromStepString);
            } else {
                // A line that fails to decode is logged with its index and skipped, so one bad
                // line does not stop the rest.
                try {
                    BallKeyFrame bkf = BallKeyFrame.DeAndEnCoder.Decode(pureLine);
                    ballAnimations.Add(tableIndex, currentStep, bkf);
                } catch(Exception e) {
                    L.i("Bad line while parsing BallKeyFrames:  line {0} ({1}) : '{2}'", i, e.Message, pureLine);
                }
            }
        }
        return ballAnimations;
    }

    private Dictionary<int, Target> ReadPlayerTargets(string fileName) {
        Dictionary<int, Target> playerTargets = new Dictionary<int, Target>();

        string[] lines = FileUtils.LoadLinesFromFile(fileName);
        for(int i=0; i<lines.Length; i++) {
            string pureLine = lines[i];
            pureLine = pureLine.Trim();
            if(pureLine.Length<=0) {
                continue;
            }
            
            try {
                Target target = Target.DeAndEnCoder.Decode(pureLine);
                // Same hundredths key as Tape.Add, so the last line with a given key wins. If
                // Decode returns null, reading its time throws, and the catch below logs it.
                int decodedlinenumber = (int)(target.time*100f);
                playerTargets[decodedlinenumber] = target;
            } catch(Exception e) {
                L.i("Bad line while parsing targets:  line {0} ({1}) : '{2}'", i, e.Message, pureLine);
            }
        }

        
        return playerTargets;
    }
}

/// <summary>
/// Writes a Tape in the three layouts TapeReader reads, using bare file names.
/// </summary>
public class TapeWriter {
    private const string TAPE_JSON_FILE = "tape_gamestates.json";
    private const string TAPE_TARGETS = "tape_targets.txt";
    private const string TAPE_BALLANIMATIONS = "tape_ballanimations.txt";
    private Tape tape;

    public TapeWriter(Tape tape) {
        this.tape = tape;
    }

    internal void WriteToDisk() {
        // Game states go through Recorder.WriteToFile; the two text files go through FileUtils.
        string write = JsonFx.Json.JsonWriter.Serialize(tape.gameStates);
        Recorder.WriteToFile(write, TAPE_JSON_FILE);
        
        List<string> writeTargets = GetTargetsAsStringList(tape.playerTargets);
        FileUtils.WriteLinesToFile(writeTargets, TAPE_TARGETS);

        List<string> writeBallAnimations = GetBallAnimationsAsStringList(tape.ballAnimations);
        FileUtils.WriteLinesToFile(writeBallAnimations, TAPE_BALLANIMATIONS);
    }


    /// <summary>
    /// For each step in ascending order: a header such as "=============[  4]================",
    /// then each keyframe group in ascending time-key order, one line per frame, with a blank line
    /// after every group.
    /// </summary>
    private List<string> GetBallAnimationsAsStringList(BallAnimations ballAnimations) {
        List<string> stringList = new List<string>();
        
        SortedList <int, BallAnimation> sortedBallAnimations = new SortedList<int, BallAnimation>(ballAnimations.animations);
        foreach(BallAnimation bf in sortedBallAnimations.Values) {
            stringList.Add("============="+"["+String.Format("{0,3}", bf.fromStep)+"]================");
            SortedList <int, BallKeyFrames> sortedBallKeyFrames = new SortedList<int, BallKeyFrames>(bf.ballsSnapshot);

            foreach(BallKeyFrames bkfs in sortedBallKeyFrames.Values) {
                foreach(BallKeyFrame bkf in bkfs.frames) {
                    stringList.Add(BallKeyFrame.DeAndEnCoder.Encode(bkf));
                }
                stringList.Add(string.Empty);
            }
        }
        return stringList;
    }
    
    /// <summary>
    /// Targets are written in ascending key order with times relative to the lowest key. A blank
    /// line comes before each change of player, and before the first target because lastPlayer
    /// starts null: players 1, 1, 2 give blank, target, target, blank, target. The reader skips
    /// blank lines.
    /// </summary>
    public List<string> GetTargetsAsStringList(Dictionary<int, Target> playerTargets) {
        List<string> stringList = new List<string>();
        
        SortedList <int, Target> sortedTargets = new SortedList<int, Target>(playerTargets);

        if(sortedTargets.Count>0) {
            int lowestIndex = sortedTargets.Keys[0];
            BilliardGameState.Slot? lastPlayer = null;
            foreach(Target t in sortedTargets.Values) {
                // add newline when sequential targets are different players.
                if(!lastPlayer.Equals(t.player)) {
                    stringList.Add(string.Empty);
                }
                stringList.Add(Target.DeAndEnCoder.Encode(t, lowestIndex));
                lastPlayer = t.player;
            }
        }
        return stringList;
    }

}

/// <summary>
/// Invitee and challenger ids with their shot counts, plus the win reason; the nullable fields stay
/// null until set.
/// </summary>
public class ThreeballChallenge {
    public string inviteeId;
    public int? inviteeShotCount = null;

    public string challengerId;
    public int? challengerShotCount = null;
    public BilliardGameState.WinReason? winReason = null;


    /// <summary>
    /// Null input returns null instead of being passed to the reader.
    /// </summary>
    public static ThreeballChallenge FromJson(string jsonString) {
        if(jsonString == null) {
            return null;
        } else {
            JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(jsonString);
            return reader.Deserialize<ThreeballChallenge>();
        }
    }

    public string ToJson() {
        return JsonFx.Json.JsonWriter.Serialize(this);
    }

    /// <summary>
    /// Field-by-field copy of all five fields; null in gives null out.
    /// </summary>
    public static ThreeballChallenge CopyOf(ThreeballChallenge other) {
        if(other==null) {
            return null;
        } else {
            return new ThreeballChallenge {
                inviteeId = other.inviteeId,
                inviteeShotCount = other.inviteeShotCount,
                challengerId = other.challengerId,
                challengerShotCount = other.challengerShotCount,
                winReason = other.winReason,
            };
        }
    }

    /// <summary>
    /// Returns null for a null challenge, otherwise the result of ToJson.
    /// </summary>
    public static string Encode(global::ThreeballChallenge threeballChallenge) {
        if(threeballChallenge == null) {
            return null;
        } else {
            return threeballChallenge.ToJson();
        }
    }
}
