/*
 * Tracks one dialog panel that slides between an on-screen and an off-screen anchor. Both anchors
 * are derived from screen-size multipliers and justification flags. MoveOnScreen, MoveOffScreen or
 * Push pick a target, and Animate, called once per frame, eases the position towards it. GetRect
 * then reports where to draw the panel. iFlags holds fixed layout options, while iState holds the
 * opening, closing and drift bits that Opening and Closing read and clear.
 */
using UnityEngine;

public class DialogElement : UnityEngine.Object {

	/// <summary>
	/// Powers of two, so they combine as bits in iState; ciDrift is also read from iFlags to enable
	/// drifting.
	/// </summary>
	public const int ciMain					= 1;
	public const int ciDrift				= 2;
	public const int ciOpening				= 4;
	public const int ciClosing				= 8;

	/// <summary>
	/// Layout bits for iFlags; left justification is the absence of any bit, so it adds no offset.
	/// </summary>
	public const int ciJustifyLeft			= 0;
	public const int ciJustifyCenter		= 4;
	public const int ciJustifyRight			= 8;
	public const int ciJustifyBottom		= 16;
	public const int ciRadiateOffscreen		= 32;

	public uint uiDialog;
	public uint uiDialogParent;
	public float fScreenWidthMultiplier;
	public float fScreenHeightMultiplier;
	public float fOnScreenWidthPositionMultiplier;
	public float fOnScreenHeightPositionMultiplier;
	public float fOffScreenWidthPositionMultiplier;
	public float fOffScreenHeightPositionMultiplier;
	public float fAspectRatio = 0.0f;
	public Vector2 v2OnScreenPosition;
	public Vector2 v2OffScreenPosition;
	public Vector2 v2Position;
	public Vector2 v2Destination;
	public Rect r;
	public bool isInMotion;

	private int iFlags;
	private int iState;

	private const float fStandardDialogWidthPct = .65f;
	
    /// <summary>
    /// Defaults to a panel 65% of the screen wide and fully high, whose left edge sits at 35% of
    /// the width so its right edge meets the screen edge; it parks off-screen at (65% width, full
    /// height).
    /// </summary>
    public DialogElement(uint _uiDialog, uint _uiDialogParent)
		:this(_uiDialog, _uiDialogParent, 1.0f - fStandardDialogWidthPct, 0.0f, fStandardDialogWidthPct, 1, fStandardDialogWidthPct, 1, 0.0f, 0) {
	}

    public DialogElement(uint _uiDialog, uint _uiDialogParent, float _fOnScreenWidthPositionMultiplier, float _fOnScreenHeightPositionMultiplier, float _fOffScreenWidthPositionMultiplier, float _fOffScreenHeightPositionMultiplier, float _fScreenWidthMultiplier, float _fScreenHeightMultiplier, float _fAspectRatio, int _iFlags) {
		iFlags = _iFlags;
		fAspectRatio = _fAspectRatio;
		uiDialog = _uiDialog;
		uiDialogParent = _uiDialogParent;
		fScreenWidthMultiplier = _fScreenWidthMultiplier;
		fScreenHeightMultiplier = _fScreenHeightMultiplier;
		fOnScreenWidthPositionMultiplier = _fOnScreenWidthPositionMultiplier;
		fOnScreenHeightPositionMultiplier = _fOnScreenHeightPositionMultiplier;
		fOffScreenWidthPositionMultiplier = _fOffScreenWidthPositionMultiplier;
		fOffScreenHeightPositionMultiplier = _fOffScreenHeightPositionMultiplier;

		r = new Rect();
		v2OnScreenPosition = new Vector2();
		v2OffScreenPosition = new Vector2();
		// Position, destination and both anchors all start as the zero vector, so every comparison
		// in Reposition is true. Position ends at the off-screen anchor because that assignment
		// comes last, and destination ends at the on-screen anchor.
		v2Position = v2OffScreenPosition;
		v2Destination = v2OffScreenPosition;
		Reposition();
		r.x = v2Position.x;
		r.y = v2Position.y;
		iState = 0;
		isInMotion = false;
	}


	void ComputeOffscreenPosition()
	{
		// dx and dy are the screen centre minus the panel centre; their signs choose the direction
		// the panel leaves in.
		float tempX = v2OnScreenPosition.x + (r.width / 2.0f);
		float tempY = v2OnScreenPosition.y + (r.height / 2.0f);
		float dx = (Screen.width / 2) - tempX;
		float dy = (Screen.height / 2) - tempY;


		// off left side
		if (dx < 0.0f)
		{
			tempX = -v2OnScreenPosition.x - r.width;
		}
		// off right side
		else
		{
			tempX = Screen.width * 1.5f - dx;
		}

		// off top
		if (dy < 0.0f)
		{
			tempY = -v2OnScreenPosition.y - r.height;
		}
		else
		{
			tempY = Screen.width * 1.5f - tempY;
		}


		// The off-screen point pushes the panel centre away from the screen centre by five times
		// its offset, e.g. 1000 wide with the centre at 600 gives dx = -100 and a centre at
		// 500 + 500 = 1000. A panel that would still overlap the screen is placed just past the
		// side edge it moves towards.
		tempX = (Screen.width / 2) + 5.0f * -dx - (r.width / 2.0f);
		tempY = (Screen.height / 2) + 5.0f * -dy - (r.height / 2.0f);
		if (tempX > -r.width && tempX < Screen.width && tempY > -r.height && tempY < Screen.height)
			tempX = (dx < 0.0f) ? Screen.width : -r.width;

		v2OffScreenPosition.x = tempX;
		v2OffScreenPosition.y = tempY;
	}

	void ComputeWidthAndHeight()
	{
		// set frame rect and handle aspect ratio
        r.width = Screen.width * fScreenWidthMultiplier;

		// fAspectRatio is height over width. For example, a 1000x400 screen with ratio 1 gives
		// width 650 and height 650; that overflows 400, so both become 400.
		if (fAspectRatio == 0.0f) 
		{
			r.height = Screen.height * fScreenHeightMultiplier;
		}
		else 
		{	
			r.height = r.width * fAspectRatio;

			// correct for height overflow
			if (r.height > Screen.height * fScreenHeightMultiplier) 
			{
				r.height = Screen.height * fScreenHeightMultiplier;
				r.width = r.height / fAspectRatio;
			}
		}
	}

	public void Reposition()
	{
		// Records which anchor the panel rests at before the anchors are recomputed, so a resting
		// panel follows its anchor after a screen change while a moving one keeps its place.
		bool tempIsOnScreen = (v2Position == v2OnScreenPosition);
		bool tempIsOffScreen = (v2Position == v2OffScreenPosition);
		bool tempDestOnScreen = (v2Destination == v2OnScreenPosition);
        float dx = 0.0f;
        float dy = 0.0f;

		ComputeWidthAndHeight();

		// Right justify
        if ((iFlags & DialogElement.ciJustifyRight) > 0)
		{
			dx = r.width;
		}
		// Center
        else if ((iFlags & DialogElement.ciJustifyCenter) > 0)
		{
			dx = r.width / 2.0f;
		}

		// Bottom Justify
        if ((iFlags & DialogElement.ciJustifyBottom) > 0)
		{
			dy = r.height;
		}

        v2OnScreenPosition.x = Screen.width * fOnScreenWidthPositionMultiplier - dx;
        v2OnScreenPosition.y = Screen.height * fOnScreenHeightPositionMultiplier - dy;

		if (tempIsOnScreen )
			v2Position = v2OnScreenPosition;

		if (tempDestOnScreen)
			v2Destination = v2OnScreenPosition;

		// Left and Right 
        if ((iFlags & DialogElement.ciRadiateOffscreen) > 0)
		{
			ComputeOffscreenPosition();
		}
		else
		{
			v2OffScreenPosition.x = Screen.width * fOffScreenWidthPositionMultiplier - dx;
			v2OffScreenPosition.y = Screen.height * fOffScreenHeightPositionMultiplier - dy;
		}

        if (tempIsOffScreen)
            v2Position = v2OffScreenPosition;

        if (tempDestOnScreen)
            v2Destination = v2OnScreenPosition;
	}

	public void MoveOnScreen() 
	{
		v2Destination = v2OnScreenPosition;
        // Clearing drift makes Animate use the directed ease instead of wandering.
        iState &= ~(ciClosing | ciDrift);
        iState |= (int)ciOpening;
		isInMotion = true;
	}

	public void MoveOffScreen()
	{
		v2Destination = v2OffScreenPosition;
        iState &= ~(ciOpening | ciDrift);
        iState |= (int)ciClosing;
		isInMotion = true;
	}

	public bool Push(uint uiOldDialog, uint uiNewDialog)
	{

		// If the element matches both ids, moving on screen wins.
		if (uiDialog == uiNewDialog) {
			MoveOnScreen();
		}
		else if (uiDialog == uiOldDialog) {
			MoveOffScreen();
		}

		return (uiDialog == uiNewDialog);
	}

	void Drift() 
	{
        // A lerp factor of deltaTime covers a fraction of the remaining distance each frame, so
        // the approach slows as it nears the target.
        v2Position = Vector2.Lerp(v2Position, v2Destination, Time.deltaTime);

        if (Vector2.Distance(v2Position, v2Destination) < 1.0f)
		{
			v2Destination = v2OnScreenPosition;

			int maxX = Screen.width / 75;

			// The int overload of Random.Range excludes its maximum, so with a width of 1500 dx
			// lies in -20..19.
			int dx = Random.Range(0, maxX * 2) - maxX;

			int maxY = Screen.height / 75;
			int dy = Random.Range(0, maxY * 2) - maxY;

            v2Destination.x += dx;
            v2Destination.y += dy;

		}
	}

	public bool Animate()
	{
		if ((iState & DialogElement.ciDrift) > 0)
		{
			Drift();
		}
		else if (isInMotion)
		{
			// Twice the drift rate, so directed moves settle faster than drifting.
			v2Position = Vector2.Lerp(v2Position, v2Destination, Time.deltaTime * 2);

			// Correct for overshoot
			if (Vector2.Distance(v2Position, v2Destination) < 1.0f)
			{
				v2Position = v2Destination;

				// Motion coming on screen has stopped, init drift
				if ((iFlags & ciDrift) == ciDrift && v2Destination != v2OffScreenPosition)
				{
					iState |= ciDrift;
				}

				isInMotion = false;
			}
		}

		// Reports only directed motion; a drifting panel returns false.
		return isInMotion;
	}

	public Rect GetRect()
	{
		// Rect is a struct, so callers get a copy placed at the current position.
		r.x = v2Position.x;
		r.y = v2Position.y;

		return r;
	}

	public bool Opening()
	{
		// Read-and-clear, so each MoveOnScreen is reported as true only once.
		bool bReturnValue = ((iState & DialogElement.ciOpening) == DialogElement.ciOpening);
        iState &= ~DialogElement.ciOpening;

		return bReturnValue;
	} 

	public bool Closing()
	{
		// Read-and-clear, so each MoveOffScreen is reported as true only once.
		bool bReturnValue = ((iState & DialogElement.ciClosing) == DialogElement.ciClosing);
		iState &= ~DialogElement.ciClosing;

		return bReturnValue;
	} 


    public void SetDialog(uint _uiDialog) 
    {
        uiDialog = _uiDialog;
    }

	public bool Is(uint _uiDialog) {
		return uiDialog == _uiDialog;
	}

    public uint Parent
    {
        get 
        {
            return uiDialogParent;
        }
    }
}
