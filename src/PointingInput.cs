using UnityEngine;

public class PointingInput
{
	public const int EventNonevent = -1;
	public const int EventDown = 1;
	public const int EventMove = 2;
	public const int EventUp = 3;
	public const int EventDoubleClick = 5;
	public const int iNOEVENT = EventNonevent;
	public const int iDOWN = EventDown;
	public const int iUPDATE = EventMove;
	public const int iUP = EventUp;
	public enum Events { MouseUp = EventUp, DoubleClick = EventDoubleClick };
	//
	public int iEventType = EventUp;									// the last type of event
	public int iEventFrame;								// the frame number of the last event
	public int iLastEventUpFrame;						// the last time an up event was generated

	public float fDXStart;								// the distance an up was from a down, for detecting horizontal swipes
	public float fDYStart;								// the distance an up was from a down, for detecting vertical swipes
	public float fDX;									// x distance from the last position
	public float fDY;									// y distance from the last position
	public bool bActive;								// true if we're in the midst of a point-move, point-up event set
	public bool bNewEvent;								// set to true for any down, move, up event
	public bool bDoubleClick;							// a special case of an up, never a move or down
	public bool bEnter;									// true to enter something maybe a maze
	public float fEventStart;							// time returned by Time.realtimeSinceStartup when a gesture started
	public float fEventDuration;						// for a singer detect how long the touch was down
	public Vector2 v2Start;								// location of down event
	public Vector2 v2Last;								// location of last down, move
	public Vector2 v2Current;							// location of down, move, or down
//
//	Constructors
//
	public PointingInput()
	{ 
		v2Start = new Vector2();
		v2Last = new Vector2();
		v2Current = new Vector2();
	}
	
	public void CancelEvent()
	{
		// Moving the frame back one makes the frame checks in the Button methods fail for the rest
		// of this frame.
		iEventFrame = Time.frameCount - 1;
		iEventType = EventUp;
		bActive = false;
	}
	
	public void AddEvent(int iNewEvent, Vector3 v3Current)
	{
		AddEvent(iNewEvent, v3Current.x, v3Current.y);
	}
	public void AddEvent(int iNewEvent, Vector2 v2Current)
	{
		AddEvent (iNewEvent, v2Current.x, v2Current.y);
	}

	public void AddEvent(int iNewEvent, float fX, float fY)
	{
		// Screen y starts at the bottom. Flipping it gives top-left GUI coordinates; for example,
		// with a height of 800, a y of 100 becomes 700.
		fY = Screen.height - fY;
		if (iNewEvent == EventDown)
		{
			// On a down, current is set to the start point, so the deltas computed below come out
			// as zero.
			v2Current.x = v2Start.x = fX;
			v2Current.y = v2Start.y = fY;
			bActive = true;
			fEventStart = Time.realtimeSinceStartup;
		}
		else if (iNewEvent == EventMove && fX == v2Current.x && fY == v2Current.y)
		{
			return;																// ignore unecessary events
		}
		iEventType = iNewEvent;
		v2Last.x = v2Current.x;
		v2Last.y = v2Current.y;
		v2Current.x = fX;
		v2Current.y = fY;
		fDX = v2Current.x - v2Last.x;
		fDY = v2Current.y - v2Last.y;
		fDXStart = v2Current.x - v2Start.x;										// specifically for swipe detection
		fDYStart = v2Current.y - v2Start.y;										// specifically for swipe detection
		iEventFrame = Time.frameCount;
		fEventDuration = Time.realtimeSinceStartup - fEventStart;
		bNewEvent = true;
	}
	
	public void DetectPointingInput()
	{
		// Handle native touch events
		if (Input.GetMouseButtonDown(0))
		{
			AddEvent (EventDown, Input.mousePosition);
		}
		else if (Input.GetMouseButtonUp(0))
		{
			AddEvent (EventUp, Input.mousePosition);
		}
		else if (Input.GetKeyDown(KeyCode.Joystick1Button0) && SurrealLocationManager.IsOculusPresent())
		{
			AddEvent(EventDown, Surreal.ReticleMousePosition);
		}
		else if (Input.GetKeyUp(KeyCode.Joystick1Button0) && SurrealLocationManager.IsOculusPresent())
		{
			Debug.LogWarning("sending joystick keyup at " + System.DateTime.Now);
			AddEvent(EventUp, Surreal.ReticleMousePosition);
		}
		else if (Input.GetMouseButton(0))
		{
			AddEvent(EventMove, Input.mousePosition);
		}
		
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			bEnter = true;
		}
		// Handle alternate inputs
		if (Input.touchCount == 1)
		{
			int iEventType = -1;
			switch (Input.GetTouch(0).phase)
			{
			case TouchPhase.Began:
				iEventType = EventDown;
				break;
			case TouchPhase.Moved:
				iEventType = EventMove;
				break;
			case TouchPhase.Ended:
				iEventType = EventUp;
				break;
			case TouchPhase.Canceled:
				CancelEvent();
				break;
			}
			if (iEventType != -1)
			{
				AddEvent(iEventType, Input.GetTouch(0).position);
			}
		}
		else if (Input.touchCount > 1 && Active)
		{
			CancelEvent();
		}
	}	
	
	public void ResetNewEventFlag()
	{
		bNewEvent = false;												// that the most recent event has been noted
		if (bActive)
		{
			// Once an up has been noted, the gesture ends. Active stays true through downs and
			// moves.
			bActive = EventUp != iEventType;							// the mouse is up when an up event is active
		}
	}
	
	public bool NewEvent
	{
		get
		{
			return bNewEvent;
		}
	}
	
	public bool Active
	{
		get
		{
			return bActive;
		}
	}
	
	public bool StartedInside(Rect r)
	{
		return r.Contains(GUIUtility.ScreenToGUIPoint(v2Start));
	}
	
	public bool IsInside(Rect r)
	{
		return r.Contains(GUIUtility.ScreenToGUIPoint(v2Current));
	}
	
	public bool StartedAndIsStillInside(Rect r)
	{
		// These compare raw flipped screen points, with no GUI-space conversion, unlike
		// StartedInside and IsInside.
		bool bInside = r.Contains(v2Start);
		if (bInside)	bInside = r.Contains(v2Current);
		return bInside;
	}

	public bool StartedAndIsStillInside(Rect r, Rect rParent)
	{
		r.x += rParent.x;
		r.y += rParent.y;
		bool bInside = r.Contains(v2Start);
		if (bInside)	bInside = r.Contains(v2Current);
		return bInside;
	}

	public float HorizontalSlider(Rect rectSlider, float fValue,  float fMin, float fMax)
	{
		if (bNewEvent)
		{
			Vector2 v2 = GUIUtility.ScreenToGUIPoint(v2Current);
			if (rectSlider.Contains(v2))
			{
				// This maps x across the slider to the range. For example, x=50 in a rect at 0
				// with width 200, over 0 to 10, gives 2.5.
				fValue = (v2.x - rectSlider.x) / rectSlider.width * (fMax - fMin) + fMin;
			}
		}
		return fValue;
	}
	
	public bool Button(Rect r)
	{
		bool bSelected = false;
		if (Active)
		{
			// A click is an up in this frame that started and ended inside the rect. Resetting the
			// flag lets only one button take it.
			if (NewEvent && iEventType == EventUp
				&& iEventFrame == Time.frameCount)							// must happen this frame!
				
			{
				if (StartedInside(r) && IsInside(r))
				{
					bSelected = true;
					ResetNewEventFlag();
				}
			}
		}
		return bSelected;
	}
	public bool Button(Rect rParent, Rect rButton)
	{
		bool bSelected = false;
		if (Active)
		{
			if (NewEvent && iEventType == EventUp
				&& iEventFrame == Time.frameCount)							// must happen this frame!
			{
				rButton.x += rParent.x;
				rButton.y += rParent.y;
				if (rButton.Contains(v2Start) && rButton.Contains(v2Current))
				{
					bSelected = true;
					ResetNewEventFlag();
				}
			}
		}
		return bSelected;
	}

	public bool UpdateButton(Rect r)
	{
		bool bSelected = false;
		if (Active)
		{
			if (NewEvent && iEventType == EventUp			// see if we the sliding focus is here
				&& iEventFrame == Time.frameCount)			// must happen this frame!
				
			{
				if (StartedAndIsStillInside(r))
				{
					bSelected = true;
					ResetNewEventFlag();
				}
			}
		}
		return bSelected;
	}

	/// <summary>
	/// True on every frame while the press stays inside the rect, with no new-event check, so it
	/// repeats.
	/// </summary>
	public bool RepeatButton(Rect r)
	{
		bool bSelected = false;
		if (Active						
			&& StartedInside(r)
			&& IsInside(r))
		{
			bSelected = true;
		}
		return bSelected;
	}
}
