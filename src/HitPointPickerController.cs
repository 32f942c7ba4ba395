/*
 * Lets the player choose where the cue tip strikes the white ball. SetPosition gives the cursor a
 * target. Each OnLateUpdate casts a ray along the cue from the cursor, uses a raised fallback
 * point when a ball, cushion or border is in the way, smooths the chosen point, moves a marker
 * ball there and sends a normalized hit position to the CueController. Turning the enabled
 * property on hides the cue models and shows the cursor, marker and red dot. With a camera
 * controller set, it also switches the camera and scans a screen strip into a grid of cells whose
 * rays reach the white ball, then trims that grid.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class HitPointPickerController
{
    /// <summary>
    /// Local offsets are divided by this to normalize them, e.g. a hit point y of 0.185 becomes
    /// 0.5.
    /// </summary>
    private const float CONVERSION_FACTOR = 0.37f;
    private const float Z_COORD = -0.5338209f;

    private Transform hitPointCursorTransform;
    private Renderer hitPointCursorCrossRenderer;

    private Vector3 targetLocalPosition;
    private CameraController cameraController;
    private Renderer redDotRenderer;
    private Renderer cursorCrossRenderer;
    private CueController cueController;
    /// <summary>
    /// Captured once in the constructor; ResetHitPositionToCenter returns the cursor here.
    /// </summary>
    private Vector3 CURSOR_INITIAL_LOCAL_POSITION;
    /// <summary>
    /// Sits 0.7 ball diameters (0.57 × 0.7 = 0.399) above the initial local position and becomes
    /// the target whenever something blocks the ray.
    /// </summary>
    private Vector3 CURSOR_TOP_INITIAL_LOCAL_POSITION;
    private Collider hitSpaceCollider;
    private Collider bordersForCueHits;
    private Vector3 theCurrentHitPoint;
    private Vector3 targetCurrentHitpoint;
    private Transform cueCenterHelperTransform;
    private Transform cueEndHelperTransform;
    private GameObject[] scanHelperBalls;
    /// <summary>
    /// Grid cells (x 0–29, y 0–39 with the default STEPS) of scanRect that survived trimming;
    /// rebuilt each time picking turns on while a camera controller is set.
    /// </summary>
    public List<IntVector2> selectionAreaOutline;
    public Rect scanRect;
    /// <summary>
    /// The raster methods loop to STEPS rather than to the array bounds, so every raster passed to
    /// them must be STEPS.x by STEPS.y.
    /// </summary>
    public static IntVector2 STEPS = new IntVector2(30,40);

    private Collider cushionsCollider;


    private List<GameObject> obstructingObjects = new List<GameObject>();

    private float BALL_DIAMETER = 0.57f;

    private GameObject hitpointMarkerBall;

    /// <summary>
    /// Every object is found by name; when a required one is missing, Find returns null and the
    /// member access on it throws. The final enabled = false runs the whole setter, so the cursor
    /// and marker start hidden and the cue models shown. No camera switch happens then, since no
    /// camera controller is set yet.
    /// </summary>
    public HitPointPickerController(CueController cueController)
    {
        this.cueController = cueController;

        this.hitPointCursorTransform = GameObject.Find("HitPointCursor").transform;
        this.CURSOR_INITIAL_LOCAL_POSITION = hitPointCursorTransform.localPosition;
        this.CURSOR_TOP_INITIAL_LOCAL_POSITION = this.hitPointCursorTransform.localPosition + Vector3.up * this.BALL_DIAMETER * 0.7f;
        this.hitPointCursorCrossRenderer = GameObject.Find("HitPointCursorCross").GetComponent<Renderer>();
        obstructingObjects = new List<GameObject>();
        cueCenterHelperTransform = GameObject.Find("cueCenterHelper").transform;
        cueEndHelperTransform = GameObject.Find("cueEndHelper").transform;

        obstructingObjects.Add(GameObject.Find("CueRendererNormal"));
        
        redDotRenderer = GameObject.Find("HitPointMarkerGreenSphere").GetComponent<Renderer>();
        bordersForCueHits = GameObject.Find("BilliardGameTable/TableGroup/bordersForCueHitsCollider").GetComponent<Collider>();
        cushionsCollider = GameObject.Find("BilliardGameTable/TableGroup/tableCushionsRendererAndCollider").GetComponent<Collider>();
        if(cushionsCollider==null)
        {
            Debug.LogError("BilliardGameTable/TableGroup/tableCushions not found");
        }

        this.hitpointMarkerBall = GameObject.Find("HitPointMarkerBall");

        this.enabled = false;
    }

    /// <summary>
    /// Visibility of the cursor cross is the state itself: the getter reads it, and the setter
    /// changes it together with the marker, red dot, obstructing objects and cue models.
    /// </summary>
    public bool enabled
    {
        get
        {
            return this.hitPointCursorCrossRenderer != null && hitPointCursorCrossRenderer.enabled;
        }
        set
        {
            this.hitPointCursorCrossRenderer.enabled = value;
            this.hitpointMarkerBall.GetComponent<Renderer>().enabled = value;
            this.MaybeSwitchCameraMode(value);
            this.SetVisibilityOfObstrucingObjects(value);
            this.AdjustBallShadowPosition(value);
            this.redDotRenderer.enabled =  value;

            if(value)
            {
                cueController.HideCueModels();
            }
            else
            {
                cueController.ShowCueModels();
            }
        }
    }

    private void AdjustBallShadowPosition(bool isHitpickerEnabled)
    {
    }

    /// <summary>
    /// X is dropped, so only height varies, e.g. a local y of 0.37 gives (0, 1); z is never used.
    /// </summary>
    public Vector2 GetNormalizedBallHitPosition()
    {
        Vector3 ballHitPoint = this.GetHitpointTransform();

        ballHitPoint.x = 0;

        return new Vector2(ballHitPoint.x / CONVERSION_FACTOR, ballHitPoint.y / CONVERSION_FACTOR);
    }

    private Vector3 GetHitpointTransform()
    {
        return this.theCurrentHitPoint;
    }

    /// <summary>
    /// Each object in the list must carry a Renderer, or this throws.
    /// </summary>
    private void SetVisibilityOfObstrucingObjects(bool isHitPointPickingEnabled)
    {
        foreach(GameObject obj in obstructingObjects)
        {
            obj.GetComponent<Renderer>().enabled = !isHitPointPickingEnabled;
        }
    }

    /// <summary>
    /// Does nothing until SetCameraController has been called; the legal-area outline is recomputed
    /// only when picking turns on.
    /// </summary>
    private void MaybeSwitchCameraMode(bool value)
    {
        if(this.cameraController!=null)
        {
            if (value)
            {
                this.cameraController.SwitchToCameraMode(CameraController.CameraMode.hitpoint, false);
                this.selectionAreaOutline = GetOutlineOfAreaWithLegalHitPoints();
            }
            else
            {
                this.cameraController.SwitchToCurrentPlayingCameraMode();
            }
        }
    }

    private List<IntVector2> GetOutlineOfAreaWithLegalHitPoints()
    {
        // A thin vertical strip at screen centre covering 49.5–50.5% of the width and 30–70% of
        // the height. On 1920×1080 it starts at (950.4, 324), is 19.2 px wide and 432 px tall,
        // giving steps of 0.64 px by 10.8 px.
        scanRect =  new Rect(Screen.width * 0.495f, Screen.height * 0.30f, Screen.width * 0.01f, Screen.height * 0.4f);

        Camera awayFromPlayerWhileHitpicking = GameObject.Find("HitPointPickingCamera").GetComponent<Camera>();
        Collider whiteBallCollider = cueController.GetWhiteballTransform().GetComponent<Collider>();
        Collider tableCollider = GameObject.Find("BilliardGameTable/TableGroup/tableWithLegsRendererAndCollider").GetComponent<Collider>();
        
        if (tableCollider == null)
        {
            Debug.LogError("collider object not found: BilliardGameTable/TableGroup/tableWithLegsRendererAndCollider");
        }

        float stepX = scanRect.width / STEPS.x;
        float stepY = scanRect.height / STEPS.y;

        bool[,] hitAreaRaster = new bool[STEPS.x, STEPS.y];

        for (int sx = 0; sx < STEPS.x; sx++)
        {
            for (int sy = 0; sy < STEPS.y; sy++)
            {
                // Samples start at the strip's min corner and stop one step short of its max
                // edges; in Unity screen space a growing sy moves up the screen.
                Vector3 screenPosition = new Vector3(scanRect.xMin + sx * stepX, scanRect.yMin + sy * stepY, 0);
                Ray ray = awayFromPlayerWhileHitpicking.ScreenPointToRay(screenPosition);
                          
                bool canHit = HitPointPickerTouchHandler.WasWhiteballHit(
                    ray, 
                    whiteBallCollider, 
                    tableCollider, 
                    cushionsCollider);
                hitAreaRaster[sx, sy] = canHit;
            }
        }

        hitAreaRaster = ShrinkAreaAndRemoveThinParts(hitAreaRaster);

        return convertToListOfPoints(hitAreaRaster);
    }

    public List<IntVector2> convertToListOfPoints(bool[,] raster)
    {
        List<IntVector2> points = new List<IntVector2>();
        for(int x = 0; x < raster.GetLength(0); x++)
        {
            for(int y = 0; y < raster.GetLength(1); y++)
            {
                if (raster[x, y])
                {
                    points.Add(new IntVector2(x, y));
                }
            }
        }

        return points.ToList();
    }

    /// <summary>
    /// First clears rows and columns with fewer than two cells, then the four lowest non-empty
    /// rows, then thin rows and columns again, since the removal can leave new thin parts.
    /// </summary>
    private bool[,] ShrinkAreaAndRemoveThinParts(bool[,] raster)
    {
        this.RemoveThinRows(ref raster, 2);
        this.RemoveThinCols(ref raster, 2);
        this.RemoveBottomRows(ref raster, 4);
        this.RemoveThinRows(ref raster, 2);
        this.RemoveThinCols(ref raster, 2);
        return raster;
    }

    /// <summary>
    /// Scans from sy 0 upward and clears the first rowsToRemove rows that hold any cell; empty rows
    /// don't count. Example: rows 0–2 empty, so rows 3, 4, 5 and 6 are cleared.
    /// </summary>
    private void RemoveBottomRows(ref bool[,] pixels, int rowsToRemove)
    {
        int iRemovedRows = 0;
        for (int sy = 0; sy < STEPS.y; sy++)
        {
            bool foundOnRow = false;
            for (int sx = 0; sx < STEPS.x; sx++)
            {
                if (pixels[sx, sy])
                {
                    foundOnRow = true;
                }
            }
            if (foundOnRow && iRemovedRows < rowsToRemove)
            {
                for (int sx = 0; sx < STEPS.x; sx++)
                {
                    pixels[sx, sy] = false;
                }
                iRemovedRows++;
            }
        }
    }

    /// <summary>
    /// Border cells are set cells that fail IsInteriorPixel; ShrinkArea keeps the opposite set, so
    /// the two results split the area between them.
    /// </summary>
    private bool[,] GetBorderPointsOnRaster(bool[,] raster)
    {
        bool[,] borderPoints = new bool[STEPS.x, STEPS.y];

        for (int sx = 0; sx < STEPS.x; sx++)
        {
            for (int sy = 0; sy < STEPS.y; sy++)
            {
                borderPoints[sx, sy] = raster[sx, sy] && !IsInteriorPixel(raster, sx, sy);
            }
        }

        return borderPoints;
    }

    private bool[,] ShrinkArea(bool[,] raster)
    {
        bool[,] shrinkedRaster = new bool[raster.GetLength(0), raster.GetLength(1)];

        for (int sy = 0; sy < STEPS.y; sy++)
        {
            for (int sx = 0; sx < STEPS.x; sx++)
            {
                bool isInPolygon = raster[sx, sy];
                shrinkedRaster[sx, sy] = isInPolygon && IsInteriorPixel(raster, sx, sy);
            }
        }
        return shrinkedRaster;
    }

    /// <summary>
    /// Width counts set cells anywhere in the row, not a contiguous run, e.g. cells at x 3 and x 20
    /// give width 2 and the row survives a minimum of 2.
    /// </summary>
    private void RemoveThinRows(ref bool[,] pixels, int minimumWidth)
    {
        for (int sy = 0; sy < STEPS.y; sy++)
        { 
            int width = 0;
            for (int sx = 0; sx < STEPS.x; sx++)
            {
                if (pixels[sx,sy])
                {
                    width++;
                }
            }

            if (width < minimumWidth)
            { 
                for (int sx = 0; sx < STEPS.x; sx++)
                {
                    pixels[sx, sy] = false;
                }
            }
        }
    }

    /// <summary>
    /// Same rule as RemoveThinRows, applied to each column's count of set cells.
    /// </summary>
    private void RemoveThinCols(ref bool[,] pixels, int minimumHeight)
    {
        for (int sx = 0; sx < STEPS.x; sx++)
        {
            int height = 0;
            for (int sy = 0; sy < STEPS.y; sy++)
            {
                if (pixels[sx, sy])
                {
                    height++;
                }
            }

            if (height < minimumHeight)
            {
                for (int sy = 0; sy < STEPS.y; sy++)
                {
                    pixels[sx, sy] = false;
                }
            }
        }
    }

    private bool IsInteriorPixel(bool[,] raster, int sx, int sy)
    {
        // Cells on the grid's outer edge never count as interior, so any area touching the edge
        // loses its edge cells when shrunk.
        if (sx == 0 || sx == raster.GetLength(0) - 1)
        {
            return false;
        }
        if (sy == 0 || sy == raster.GetLength(1) - 1)
        {
            return false;
        }
        // Only the four direct neighbours are checked; diagonals don't matter.
        return raster[sx - 1, sy] && raster[sx + 1, sy] && raster[sx, sy - 1] && raster[sx, sy + 1];
    }

    public void SetPosition(Vector3 globalPosition)
    {
        // Stored in the cursor parent's local space, so it matches the cursor's localPosition,
        // which OnLateUpdate moves toward it.
        this.targetLocalPosition = this.hitPointCursorTransform.parent.InverseTransformPoint(globalPosition);
    }

    public void OnLateUpdate()
    {
        this.UpdateCurrentHitpoint();

        // Lerp with rate × deltaTime eases toward the target; at 60 fps the rate 7 covers about
        // 12% of the remaining gap per frame, and the cursor's rate 12 covers 20%.
        this.theCurrentHitPoint = Vector3.Lerp(this.theCurrentHitPoint, this.targetCurrentHitpoint, 7 * Time.deltaTime);
        this.hitpointMarkerBall.transform.position = this.hitPointCursorTransform.parent.TransformPoint(this.theCurrentHitPoint);
    
        if (this.hitPointCursorTransform != null)
        {
            this.hitPointCursorTransform.localPosition = Vector3.Lerp(this.hitPointCursorTransform.localPosition, this.targetLocalPosition, 12 * Time.deltaTime);
            // X is forced back to 0 after easing, so the cursor moves only in the parent's y–z
            // plane.
            this.hitPointCursorTransform.localPosition = new Vector3(0, this.hitPointCursorTransform.localPosition.y, this.hitPointCursorTransform.localPosition.z);
        }

        this.cueController.UpdateCueHitPosition(this.GetNormalizedBallHitPosition());    
    }

    /// <summary>
    /// Only whether something blocks the ray matters, not what it is; blocked picks snap to the
    /// raised fallback point.
    /// </summary>
    private void UpdateCurrentHitpoint()
    {
        Collider colliderInTheWay = GetBallOrATableBoundaryInTheWay();
        if (colliderInTheWay != null)
        {
            this.targetCurrentHitpoint = this.CURSOR_TOP_INITIAL_LOCAL_POSITION;
        }
        else
        {
            this.targetCurrentHitpoint = this.hitPointCursorTransform.localPosition;
        }

        this.targetCurrentHitpoint.x = 0;//center the cue hit "automatically" on the X axis
    }

    private Collider GetBallOrATableBoundaryInTheWay()
    {
        Vector3 rayOriginInLocalSpace = this.hitPointCursorTransform.position;
        Vector3 cueVector = this.cueCenterHelperTransform.position - this.cueEndHelperTransform.position;
        Vector3 cueHitDirectionVector = -1 * cueVector.normalized;
        // The direction is the cue's end-helper-to-centre vector reversed. The origin is shifted
        // 0.02 units against that direction and 0.008 units down (−Vector3.down × −0.008 resolves
        // to down × 0.008), and the ray reaches 3 units.
        Ray rayInHitpointLocalSpace = new Ray(rayOriginInLocalSpace + cueHitDirectionVector * -0.02f - Vector3.down*-0.008f, cueHitDirectionVector);

        RaycastHit[] hits = Physics.RaycastAll(rayInHitpointLocalSpace, 3.0f);

        if (hits != null)
        {
            // RaycastAll results are not sorted by distance, so the collider returned is the first
            // match in array order, not the nearest.
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == this.bordersForCueHits 
                    || hit.collider == this.cushionsCollider 
                    || HitPointPickerTouchHandler.isABall(hit.collider))
                {
                    return hit.collider;
                }
            }
        }
        return null;
    }

    public void SwitchMode()
    {
        this.enabled = !this.enabled;
    }

    public void SetCameraController(CameraController cameraController)
    {
        this.cameraController = cameraController;
    }
    public void ResetHitPositionToCenter()
    {
        this.hitPointCursorTransform.localPosition = CURSOR_INITIAL_LOCAL_POSITION;
        this.targetLocalPosition = CURSOR_INITIAL_LOCAL_POSITION;
        this.cueController.UpdateCueHitPosition(this.GetNormalizedBallHitPosition());
    }

    public void TryToEnterHitpointPickingMode()
    {
		// Picking starts only while the player is controlling the cue.
		if (cueController.isPlayerControllingCue)
        {
            this.enabled = true;
        }
    }

    public void TryToExitHitpointPickingMode()
    {
        // The check avoids rerunning the setter's side effects, such as the camera switch back and
        // showing the cue models, when picking is already off.
        if(this.enabled)
        {
            enabled = false;
        }
    }
}
