using UnityEngine.UI;
using System.Collections.Generic;
using Pelvivio;

/// <summary>
/// This is a drop target. Every enabled slot registers in a static list so the one under the
/// pointer can be found.
/// </summary>
public class Slot : Selectable
{
    // Currently selected slot.	
	private static Slot m_CurrentlyOverSlot;

	public object Content;

    #region Selectable management
	private static List<Slot> ms_Slots = new List<Slot>();

	public static bool RectTransformContainsMouse(UnityEngine.Transform transform)
	{
		UnityEngine.RectTransform rt = transform as UnityEngine.RectTransform;

		if( rt != null )
		{
			UnityEngine.Vector3[] corners = new UnityEngine.Vector3[4];
			rt.GetWorldCorners(corners);

			// The rect runs from the bottom-left corner [0] to the top-right corner [2] in world
			// space. It is compared with screen mouse coordinates, which only agree when world and
			// screen space match, as on a screen-space overlay canvas.
			UnityEngine.Rect rect = new UnityEngine.Rect( corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y );

			if( rect.Contains( UnityEngine.Input.mousePosition ) )
			{
				return true;
			}
		}

		return false;
	}

	// Returns the first slot based on array index (order of creation)
	public static Slot CurrentlyOverSlot
	{
		get
		{
			foreach( Slot s in ms_Slots )
			{
				// Non-interactable slots are skipped. If slots overlap, the earliest registered
				// one wins.
				if( RectTransformContainsMouse(s.transform) && s.interactable )
				{
					return s;
				}
			}
			
			return null;
		}
	}

    protected override void Awake()
    {
    	base.Awake();
    	// Awake adds the slot once in order of creation; OnEnable then finds it there, so an
    	// enabled slot is in the list once and OnDisable takes it out.
    	ms_Slots.Add(this);
    }

    protected override void OnEnable()
    {
		base.OnEnable();
		if (!ms_Slots.Contains(this))
		{
			ms_Slots.Add(this);
		}
    }

    protected override void OnDisable()
    {
    	base.OnDisable();
    	ms_Slots.Remove(this);
    }

    protected override void OnDestroy()
    {
    	base.OnDestroy();
    	ms_Slots.Remove(this);
    }
    #endregion
}
