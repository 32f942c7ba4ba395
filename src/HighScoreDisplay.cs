/*
 * Shows one high-score board as a texture on a background renderer. Each Update reads the shared
 * Scores.highScores table, and only when Scores.highScoresVersion changes does it refresh the
 * board. It fills the title and list text meshes, renders them once through a child camera into a
 * render texture, copies the result into a Texture2D, assigns it to the background material and
 * hides the text objects again. Entries for the logged-in player go into separate highlight text
 * meshes, so their rows are drawn by their own meshes while staying aligned with the rest.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class HighScoreDisplay : MonoBehaviour
{
    public enum ScoreBoardId { billiards, billiards_threeball, billiards_eightball, bowling_bumpers, bowling_nobumpers, bowling  }
    /// <summary>
    /// Maps each board to the title shown on its texture; RenderListText reads it through the
    /// indexer, so every ScoreBoardId needs an entry here.
    /// </summary>
    public static Dictionary<ScoreBoardId, string> TITLE_TEXT;
    static HighScoreDisplay()
    {
        TITLE_TEXT = new Dictionary<ScoreBoardId, string>();
        TITLE_TEXT[ScoreBoardId.billiards_threeball] = "Threeball Top 10";
        TITLE_TEXT[ScoreBoardId.billiards_eightball] = "Eightball Top 10";
        TITLE_TEXT[ScoreBoardId.billiards] = "Billiards Top 10";
        TITLE_TEXT[ScoreBoardId.bowling_bumpers] = "Bowling(bumpers) Top 10";
        TITLE_TEXT[ScoreBoardId.bowling_nobumpers] = "Bowling(no bumpers) Top 10";
        TITLE_TEXT[ScoreBoardId.bowling] = "Bowling Top 10";
    }
    public ScoreBoardId scoreBoardId;
    public Scores.ScoreType scoreType;

    private TextMesh titleTextMesh;
    private TextMesh listTextMesh_rank;
    private TextMesh listTextMesh_name;
    private TextMesh listTextMesh_score;
    private TextMesh listTextMeshHilite_rank;
    private TextMesh listTextMeshHilite_name;
    private TextMesh listTextMeshHilite_score;
    private Transform backgroundForRendering;

    Dictionary<string, Scores.HighScore> highscores;
    Scores.HighScore highscoreForGameType;
    Texture2D renderedTexture;
    /// <summary>
    /// Holds the version last rendered; starting at -1 makes the first Update render unless
    /// Scores.highScoresVersion is itself -1.
    /// </summary>
    int renderedForThisVersionCount = -1;

    Camera renderTextureCamera;
    private Renderer backgroundRenderer;

    /// <summary>
    /// Children are looked up by name as direct children of this object, since FindChild with a
    /// plain name searches only one level.
    /// </summary>
    void Awake()
    {
        titleTextMesh = GetComponentFromChildObject<TextMesh>("TitleText");
        listTextMesh_rank = GetComponentFromChildObject<TextMesh>("ListText_Rank");
        listTextMesh_name = GetComponentFromChildObject<TextMesh>("ListText_Name");
        listTextMesh_score = GetComponentFromChildObject<TextMesh>("ListText_Score");

        listTextMeshHilite_rank = GetComponentFromChildObject<TextMesh>("ListTextHilite_Rank");
        listTextMeshHilite_name = GetComponentFromChildObject<TextMesh>("ListTextHilite_Name");
        listTextMeshHilite_score = GetComponentFromChildObject<TextMesh>("ListTextHilite_Score");

        backgroundForRendering = transform.FindChild("BackgroundForRendering");
        if (backgroundForRendering == null)
            Debug.LogError("Couldn't find transform: BackgroundForRendering");

        renderTextureCamera = GetComponentFromChildObject<Camera>("Camera");

        // The generated texture goes onto this object's renderer, not onto BackgroundForRendering,
        // which is active only while the capture runs.
        Transform backgroundTransform = transform.FindChild("BackgroundForGeneratedTexture");
        if (backgroundTransform == null)
            Debug.LogError("Couldn't find backgroundTransform");

        backgroundRenderer = backgroundTransform.GetComponent<Renderer>();
    }

    /// <summary>
    /// Looks up a direct child by name and returns its component of type T, logging an error that
    /// names the child if either lookup comes back empty.
    /// </summary>
    T GetComponentFromChildObject<T>(string gameObjectName) where T : Component
    {
        Transform tr = transform.FindChild(gameObjectName);
        if (tr == null)
            Debug.LogError("Couldn't find text transform: '@'.".F(gameObjectName));

        T component = tr.GetComponent<T>();
        if (component == null)
            Debug.LogError("Couldn't find component in '@'.".F(gameObjectName));

        return component;
    }

    void Start()
    {
    }

    void Update()
    {
        // The table is re-read every frame, so a replaced dictionary is picked up without any
        // event.
        highscores = Scores.highScores;
        var currentVersionCount = Scores.highScoresVersion;

        // A board missing from the table is replaced by a new, empty HighScore rather than
        // skipping the frame.
        if (!highscores.TryGetValue(Code(scoreBoardId), out highscoreForGameType))
            highscoreForGameType = new Scores.HighScore();

        var highscoreForThisScoreType = highscoreForGameType[scoreType];

        // Rendering runs only when the shared version changes. Afterwards the text objects are
        // turned off, because the captured texture now shows their content.
        if (currentVersionCount != renderedForThisVersionCount)
        {
            RenderScoreBoardTexture(highscoreForThisScoreType);
            titleTextMesh.gameObject.SetActive(false);
            backgroundForRendering.gameObject.SetActive(false);
            listTextMesh_rank.gameObject.SetActive(false);
            listTextMesh_name.gameObject.SetActive(false);
            listTextMesh_score.gameObject.SetActive(false);
            listTextMeshHilite_rank.gameObject.SetActive(false);
            listTextMeshHilite_name.gameObject.SetActive(false);
            listTextMeshHilite_score.gameObject.SetActive(false);
            renderedForThisVersionCount = currentVersionCount;
        }
    }

    /// <summary>
    /// One row of the board; isLocalPlayer routes the row to the highlight meshes.
    /// </summary>
    public class NameWithScore
    {
        public string name;
        public int score;
        public bool isLocalPlayer;
        public NameWithScore(string name, int score, bool isLocalPlayer)
        {
            this.name = name;
            this.score = score;
            this.isLocalPlayer = isLocalPlayer;
        }
    }

    void RenderScoreBoardTexture(Dictionary<string, int> scoreTypeDict)
    {
        // Rows are added in the dictionary's enumeration order with no sorting here, so the rank
        // numbers follow that order.
        var loggedInName = Hotspot.SurrealPlayerName;

        var fullScoreList = new List<NameWithScore>();
        foreach (var nameScoreKV in scoreTypeDict)
        {
            var name = nameScoreKV.Key;
            var score = nameScoreKV.Value;
            // This is plain string equality, so a name that differs only in letter case is not
            // highlighted.
            var isLocalPlayer = (loggedInName == name);
            fullScoreList.Add(new NameWithScore(name, score, isLocalPlayer));
        }
        Texture2D scoreBoardTexture = RenderListToTexture(fullScoreList);

        backgroundRenderer.material.mainTexture = scoreBoardTexture;
    }

    Texture2D RenderListToTexture(List<NameWithScore> theDisplayedList)
    {
        var renderWidth = 512;
        var ratio = 0.8046f;
        // 512 × 0.8046 = 411.96, which truncates to 411, so the texture is 512 wide and 411 tall.
        var listWidth = (int)(renderWidth * ratio);

        var textureWidth = renderWidth;
        var textureHeight = listWidth;

        // The text objects must be active for the camera to draw them; Update deactivates them
        // again once the texture has been read back.
        titleTextMesh.gameObject.SetActive(true);
        backgroundForRendering.gameObject.SetActive(true);

        listTextMesh_rank.gameObject.SetActive(true);
        listTextMesh_name.gameObject.SetActive(true);
        listTextMesh_score.gameObject.SetActive(true);

        listTextMeshHilite_rank.gameObject.SetActive(true);
        listTextMeshHilite_name.gameObject.SetActive(true);
        listTextMeshHilite_score.gameObject.SetActive(true);

        string titleText, listText_rank, listText_name, listText_score, listTextHilite_rank, listTextHilite_name, listTextHilite_score;
        RenderListText(theDisplayedList, out titleText, out listText_rank, out listText_name, out listText_score, out listTextHilite_rank, out listTextHilite_name, out listTextHilite_score);

        titleTextMesh.text = titleText;
        listTextMesh_rank.text = listText_rank;
        listTextMesh_name.text = listText_name;
        listTextMesh_score.text = listText_score;
        listTextMeshHilite_rank.text = listTextHilite_rank;
        listTextMeshHilite_name.text = listTextHilite_name;
        listTextMeshHilite_score.text = listTextHilite_score;

        var camera = renderTextureCamera;
        camera.enabled = true;

        var texture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGB24, false);
        // The render target is square, 512 × 512, and ReadPixels then copies only the 512 × 411
        // rect that starts at its origin.
        var renderTexture = new RenderTexture(textureWidth, textureWidth, 24);
        camera.targetTexture = renderTexture;
        camera.Render();
        var rect = new Rect(0, 0, textureWidth, textureHeight);
        // ReadPixels reads from RenderTexture.active, so it must be set before the copy, and Apply
        // uploads the pixels. Afterwards both targets are reset and the temporary render texture
        // is destroyed at once.
        RenderTexture.active = renderTexture;
        texture.ReadPixels(rect, 0, 0);
        texture.Apply();
        camera.targetTexture = null;
        RenderTexture.active = null;
        Object.DestroyImmediate(renderTexture);
        // Disabled again so the camera draws only during this explicit Render call.
        camera.enabled = false;

        return texture;
    }

    private void RenderListText(List<NameWithScore> theDisplayedList, out string titleText, out string listText_rank, out string listText_name, out string listText_score, out string listTextHilite_rank, out string listTextHilite_name, out string listTextHilite_score)
    {
        var texts_rank = new List<string>();
        var texts_name = new List<string>();
        var texts_score = new List<string>();
        var textsHilite_rank = new List<string>();
        var textsHilite_name = new List<string>();
        var textsHilite_score = new List<string>();

        titleText = TITLE_TEXT[scoreBoardId];

        int rank = 1;
        foreach (var nameWithScore in theDisplayedList)
        {
            var name = nameWithScore.name.ToUpper();
            var score = nameWithScore.score.ToString();
            // Ranks 1 to 10 are formatted as numbers, and any later row shows ?? as its rank.
            var rankString = rank < 11 ? "@.".F(rank) : "??";

            // Before the 11th row, a dashed separator goes into the normal meshes and an empty
            // line into the highlight meshes, so both sets keep the same line count; for example,
            // 12 entries give 13 lines in each.
            bool isOutsideTop10 = (rank == 11);
            if (isOutsideTop10)
            {
                textsHilite_rank.Add(string.Empty);
                textsHilite_name.Add(string.Empty);
                textsHilite_score.Add(string.Empty);
                texts_rank.Add("--");
                texts_name.Add("--------------------------");
                texts_score.Add("-----");
            }

            bool ishilite = nameWithScore.isLocalPlayer;
            // Each row is written into one set and blanked in the other, so line n of every mesh
            // belongs to the same row.
            texts_rank.Add(ishilite ? string.Empty : rankString);
            texts_name.Add(ishilite ? string.Empty : name);
            texts_score.Add(ishilite ? string.Empty : score);

            textsHilite_rank.Add(!ishilite ? string.Empty : rankString);
            textsHilite_name.Add(!ishilite ? string.Empty : name);
            textsHilite_score.Add(!ishilite ? string.Empty : score);
            ++rank;
        }

        // Lines are joined with newlines, giving one text block per column in each set.
        string joiner = "\n";
        listText_rank = string.Join(joiner, texts_rank.ToArray());
        listText_name = string.Join(joiner, texts_name.ToArray());
        listText_score = string.Join(joiner, texts_score.ToArray());

        listTextHilite_rank = string.Join(joiner, textsHilite_rank.ToArray());
        listTextHilite_name = string.Join(joiner, textsHilite_name.ToArray());
        listTextHilite_score = string.Join(joiner, textsHilite_score.ToArray());
    }

    /// <summary>
    /// Adds placeholder Wins lists for the three billiards boards, each only when that board's key
    /// is absent, so existing data is never overwritten.
    /// </summary>
    static void CreateFakeHighScores(Dictionary<string, Scores.HighScore> highscores)
    {
        if (!highscores.ContainsKey(Code(ScoreBoardId.billiards_threeball)))
        { 
            L.i("in CreateFakeHighScores --------");
            L.i("Not found.. setting");
            var hiScore = new Scores.HighScore();
            var dictForWins = new Dictionary<string, int>();
            dictForWins["--FakeScores--"] = 300;
            dictForWins["Player B"] = 399;
            dictForWins["Player C"] = 385;
            dictForWins["Player D"] = 374;
            dictForWins["Player E"] = 360;
            dictForWins["Player F"] = 356;
            dictForWins["Player G"] = 347;
            dictForWins["Player H"] = 333;
            dictForWins["Player I"] = 321;
            dictForWins["Player J"] = 310;
            dictForWins["Player K"] = 11;
            hiScore[Scores.ScoreType.Wins] = dictForWins;
            highscores[Code(ScoreBoardId.billiards_threeball)] = hiScore;
        }
        if (!highscores.ContainsKey(Code(ScoreBoardId.billiards_eightball)))
        {
            var hiScore = new Scores.HighScore();
            var dictForWins = new Dictionary<string, int>();
            dictForWins["--FakeScores--"] = 100;
            dictForWins["Player B"] = 99;
            dictForWins["Player C"] = 85;
            dictForWins["Player K"] = 74;
            dictForWins["Player E"] = 60;
            dictForWins["Player F"] = 56;
            dictForWins["Player G"] = 47;
            dictForWins["Player H"] = 33;
            dictForWins["Player I"] = 21;
            dictForWins["Player J"] = 10;
            hiScore[Scores.ScoreType.Wins] = dictForWins;
            highscores[Code(ScoreBoardId.billiards_eightball)] = hiScore;
        }
        if (!highscores.ContainsKey(Code(ScoreBoardId.billiards)))
        {
            var hiScore = new Scores.HighScore();
            var dictForWins = new Dictionary<string, int>();
            dictForWins["--FakeScores--"] = 500;
            dictForWins["Player B"] = 599;
            dictForWins["Player C"] = 585;
            dictForWins["Player K"] = 574;
            dictForWins["Player E"] = 560;
            dictForWins["Player F"] = 556;
            dictForWins["Player G"] = 547;
            dictForWins["Player H"] = 533;
            dictForWins["Player I"] = 521;
            dictForWins["Player J"] = 510;
            hiScore[Scores.ScoreType.Wins] = dictForWins;
            highscores[Code(ScoreBoardId.billiards)] = hiScore;
        }
    }

    /// <summary>
    /// Turns the enum name into the key used in Scores.highScores by replacing underscores with
    /// dots, so billiards_eightball becomes billiards.eightball.
    /// </summary>
    public static string Code(ScoreBoardId whichScore)
    {
        return whichScore.ToString().Replace("_", ".");
    }
}
