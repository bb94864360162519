/*
 * Turns NGUI press and drag events on a joystick knob into four-way movement flags on a Character.
 * OnPress snaps the knob (target) to the touch point and builds a drag plane. OnDrag moves the
 * knob, clamped to 0.25 units from the origin recorded in Start. Both store the knob's offset from
 * that origin in position, and Update compares that offset with a dead zone, calling the Character
 * setters only when an axis changes state.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Joystick")]
public class NGJoystick : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public Transform target;
	Plane mPlane;
	public Vector3 mLastPos;
	UIPanel mPanel;
	bool mPressed = false;
	Bounds mBounds;
	Vector3 JoystickOrigin;
	public Vector3 PointerPos;
	public Vector3 position;
	public Vector3 scale = Vector3.one;
	
	public Character character1;

	
	// Use this for initialization
	void Start () {

		JoystickOrigin = target.transform.position;
		PointerPos = target.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		
		// Dead zone: offsets between -0.12 and 0.12 on an axis count as centred.
		float Axisborder = 0.12f;
		
		
		// hAxis remembers the last direction (-1, 0 or 1) so each setter fires once per change;
		// e.g. position.x = 0.2 while hAxis is -1 clears left, sets right and stores 1.
		if(position.x < -Axisborder && hAxis > -1)
		{
			if(hAxis == 1)
			{
				character1.SetMoveRight(false);
			}
			character1.SetMoveLeft(true);
			hAxis = -1;
		} 
		if(position.x > Axisborder && hAxis < 1)
		{
			if(hAxis == -1)
			{
				character1.SetMoveLeft(false);
			}
			character1.SetMoveRight(true);
			hAxis = 1;
		}
		// An offset of exactly ±0.12 matches none of the three branches, so the previous state is
		// kept.
		if( position.x > -Axisborder && position.x < Axisborder)
		{
			
			if(hAxis == 1)
			{
				character1.SetMoveRight(false);
			} 
			if(hAxis == -1)
			{
				character1.SetMoveLeft(false);
			}
			
			hAxis = 0;
			
		}
		
		
		if(position.y < -Axisborder && vAxis > -1)
		{
			if(vAxis == 1)
			{
				character1.SetMoveUp(false);
			}
			character1.SetMoveDown(true);
			vAxis = -1;
		} 
		if(position.y > Axisborder && vAxis < 1)
		{
			if(vAxis == -1)
			{
				character1.SetMoveDown(false);
			}
			character1.SetMoveUp(true);
			vAxis = 1;
		}
		if( position.y > -Axisborder && position.y < Axisborder)
		{
			
			if(vAxis == 1)
			{
				character1.SetMoveUp(false);
			} 
			if(vAxis == -1)
			{
				character1.SetMoveDown(false);
			}
			
			vAxis = 0;
			
		}
		
		
	
	}
	
	float hAxis = 0;
	float vAxis = 0;
	
	void OnPress (bool pressed)
	{
		if (enabled && gameObject.active && target != null)
		{
			mPressed = pressed;

			if (pressed)
			{
				
				mLastPos = UICamera.lastHit.point;
				target.transform.position = mLastPos;
				PointerPos = mLastPos;
				position = target.position - JoystickOrigin;

				// create a hit plane for dragging
				Transform trans = UICamera.currentCamera.transform;
				// The plane faces the camera (or the panel) and passes through the press point, so
				// later drags are measured at that depth.
				mPlane = new Plane ((mPanel != null ? mPanel.cachedTransform.rotation : trans.rotation) * Vector3.back, mLastPos);
	
			}

			else 
			{
				target.transform.position = JoystickOrigin;
				mLastPos = JoystickOrigin;
				PointerPos = JoystickOrigin;
				position = target.position - JoystickOrigin;

			  
			}
		}
	}
	
	void OnDrag (Vector2 delta)
	{
		if (enabled)
		{
			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
			Ray ray = UICamera.currentCamera.ScreenPointToRay (UICamera.currentTouch.pos);
			float dist = 0f;

			if (mPlane.Raycast(ray, out dist))
			{
				Vector3 currentPos = ray.GetPoint(dist);
				Vector3 offset = currentPos - mLastPos;
				mLastPos = currentPos;
				// PointerPos follows the finger without limit; only the knob position is clamped
				// below.
				PointerPos += offset;



				Vector3 New = PointerPos - JoystickOrigin;

				float Jdist = New.magnitude;
				
				// Clamp example: New = (0.3, 0.4, 0) has length 0.5, so the knob goes to origin +
				// (0.15, 0.2, 0).
				if(Jdist > 0.25f)
				{
					
					target.position = JoystickOrigin + New / Jdist * 0.25f;
				}
				else 
				{
					

					target.position = PointerPos;

				}

			}
		}
		position = target.position - JoystickOrigin;
	}

	
}
