/*
 * Records one chosen table's activity into a Tape. Game-state room properties, keyframe batches
 * and actor destinations whose table index matches are added; other traffic is only logged. The
 * OnGUI window has buttons that start recording tables 0 to 3, each clearing the tape first, and a
 * button that dumps the tape through TapeWriter. RecorderWriter stamps each line with the local
 * time and sends it to the Unity log, an appended text file and a rolling twenty-line buffer
 * exposed as a static string.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Idea: connect as a listener to the RPC's 
/// and collect a list of commands, so that we have 
/// a local record that we also can save to disk.
/// </summary>
public class Recorder {
    public const string PLAYERNAME = "Recorder" ; 

    const string TAPE_JSON_FILE = "tape.json";


    GUISkin skin ;
    RecorderWriter recorderWriter ;

    public Tape tape ;

    public Recorder() {
        this.skin = (GUISkin)Resources.Load("PoolGuiSkin");
        recorderWriter = new RecorderWriter() ;
        this.tape = new Tape() ;
    }


    private void OnPropertiesUpdated(Hashtable properties)
    {
        foreach (var propKey in properties.Keys)
        {
            var value = properties[propKey].ToString();
            recorderWriter.i(propKey + " => " + value);

            string propKeyString = propKey.ToString();
            // game state property of the recorded table? add it to the tape
            if (propKeyString.Contains("billiardGame"))
            {
                // The key must be "billiardGame" followed by the table number, e.g.
                // "billiardGame2" gives 2; other text around the substring makes int.Parse throw.
                var tableIndex = int.Parse(propKeyString.Replace("billiardGame", string.Empty)) ;
                if (tableIndex == tape.GetTableIndex()) {
                    BilliardGameState bgs = BilliardGameState.FromJson(value);
                    tape.Add(bgs);
                }
            }
        }
    }

    internal void OnGUI() {
        GUI.skin = skin;
        // Window id 9, fixed at 300 by 100 pixels and placed at 20% and 10% of the screen width
        // and height.
        GUILayout.Window(9, new Rect(0.2f * Screen.width, 0.1f * Screen.height, 300, 100), RenderNameMenu, "Please enter a name:");
    }

    public void RenderNameMenu(int id) {
        GUILayout.BeginVertical();
        GUILayout.Space(90);
        GUILayout.BeginHorizontal();
        if (GuiTools.Button("Rec T0")) {
            StartRecording(0);
        }
        if (GuiTools.Button("Rec T1")) {
            StartRecording(1);
        }
        if (GuiTools.Button("Rec T2")) {
            StartRecording(2);
        }
        if (GuiTools.Button("Rec T3")) {
            StartRecording(3);
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GuiTools.Button("Dump to JSON.")) {
            new TapeWriter(tape).WriteToDisk() ;
        } 
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Appends one line to the given file, creating it if needed; skipped on Android and iPhone,
    /// and IO errors only log their stack trace.
    /// </summary>
    public static void WriteToFile(string lineToOutput, string filename)
    {
        if (Application.platform == RuntimePlatform.Android || 
            Application.platform == RuntimePlatform.IPhonePlayer
           ){
            return ;
        }
        try
        {
            StreamWriter sw = new StreamWriter(filename, true);
            sw.WriteLine(lineToOutput);
            sw.Close();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.StackTrace);
        }
    }

    private void StartRecording(int tableIndex) {
        tape.Clear();
        tape.SetBilliardTableIndex(tableIndex) ;
    }

    public void OnRPC_BallKeyframes(BallKeyFrames keyframes) {
        if (keyframes.tableIndex == tape.GetTableIndex()) {
            tape.Add(keyframes);
        } else {

        }
    }

    public void OnRPC_SendActorDestination(string playername, int tableId, BilliardGameState.Slot player, BilliardActorDestination destination) {
        recorderWriter.i("   ActorPose | [{0}] {1}", tableId, destination.Encode());

        if (tableId==tape.GetTableIndex()) {

            // Photon's network time gives targets a clock shared across clients instead of each
            // machine's local time.
            float time = (float)PhotonNetwork.time;

            var target = new Target(time, player, destination);
            tape.Add(target);
        } else {
            L.i("not recording currently for tableId={0}",tableId);
        }
    }

    /// <summary>
    /// End times are only logged here and are never added to the tape.
    /// </summary>
    public void OnRPC_SendAnimationEndTime(int tableId, int fromStep, float endTime) {
        recorderWriter.i(".. [{0}]...", fromStep);
        recorderWriter.i("{0} | ENDED ***************", endTime);
    }
}


/// <summary>
/// use Recorder class 
/// </summary>
public class RecorderWriter
{
    const string LOG_FILENAME_EXPORTED = "recorded.txt";
    const string LOG_FILENAME_EDITOR = "recorded_editor.txt";

    /// <summary>
    /// Static, so every RecorderWriter instance shares the same last lines and combinedLines.
    /// </summary>
    static List<string> lastLines = new List<string>();
    public static string combinedLines = "======[LOG]=====";

    public void i(string s, params object[] args)
    {
        i(string.Format(s,args));
    }

    public void i(string s)
    {
        var lineToOutput = System.DateTime.Now.ToLongTimeString() + " | " + s;

        Debug.Log(lineToOutput);
        WriteToFile(lineToOutput);
        appendToLastLines(lineToOutput);
    }

    private void appendToLastLines(string lineToOutput)
    {
        lastLines.Add(lineToOutput);
        // Keeps at most twenty lines by dropping the oldest, and rebuilds combinedLines on every
        // write.
        if (lastLines.Count > 20)
        {
            lastLines.RemoveAt(0);
        }
        combinedLines = string.Join("\n", lastLines.ToArray());
    }

    private static void WriteToFile(string lineToOutput)
    {
        // Only Android is skipped here, unlike Recorder.WriteToFile, which also skips iPhone.
        if (Application.platform == RuntimePlatform.Android)
        {
            return;
        }
        try
        {
            StreamWriter sw = new StreamWriter(getLogFileName(), true);
            sw.WriteLine(lineToOutput);
            sw.Close();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.StackTrace);
        }
    }

    private static string getLogFileName()
    {
        return Application.isEditor ? LOG_FILENAME_EDITOR : LOG_FILENAME_EXPORTED;
    }
}
