using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// This class auto-scrolls to whatever UI element is currently selected
// Add this class to any scroll rect with content to auto-scroll
public class ScrollRectContainSelected : MonoBehaviour
{
    private Transform tr;
    private RectTransform rt;
    private ScrollRect scroller;
    public float scrollRate = 1;
    private CanvasGroup parentGroup;

    void Awake()
    {
        tr = transform;
        rt = GetComponent<RectTransform>();
        scroller = GetComponent<ScrollRect>();
        // The search starts at the parent, so a CanvasGroup on this object itself is not used
        // while it has a parent.
        parentGroup = tr.GetFirstParentComponent<CanvasGroup>();
    }

    void Update()
    {
        // Exit out if this scroll rect doesn't exist
        if (scroller == null)
            return;
        
        // Don't scroll when it's not interactable
        if (parentGroup != null)
        {
            if (!parentGroup.interactable)
                return;
        }
        
        if (Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0)
        {
            // Wheel input drops the selection so the selection-following below does not pull the
            // list back.
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Gets current transform
        Transform curSelect = null;

        if (EventSystem.current.currentSelectedGameObject != null)
            curSelect = EventSystem.current.currentSelectedGameObject.transform;

        if (curSelect != null)
        {
            // Don't worry about scrollbars
            var scrollbar = curSelect.GetComponent<Scrollbar>();

            // Only scroll for selected objects inside this scroll rect
            if (curSelect.IsChildOf(tr) && scrollbar == null)
            {
                // Get limits of this transform
                var thisCorners = new Vector3[4];
                rt.GetWorldCorners(thisCorners);

                // GetWorldCorners order is bottom-left, top-left, top-right, bottom-right, so
                // index 1 gives the top and index 0 the bottom.
                float thisWorldMaxY = thisCorners[1].y;
                float thisWorldMinY = thisCorners[0].y;

                // Get limts of currently selected transform
                var selectedCorners = new Vector3[4];
                var selectedRT = curSelect.GetComponent<RectTransform>();
                
                selectedRT.GetWorldCorners(selectedCorners);

                float selectedWorldMaxY = selectedCorners[1].y;
                float selectedWorldMinY = selectedCorners[0].y;

                // Whether the selected object is within the scroll rect
                // Note the world corners are transformed to proper position
                if (thisWorldMaxY - selectedWorldMaxY < 0)
                {
                    scroller.verticalNormalizedPosition += Time.unscaledDeltaTime * scrollRate;
                }
                else if (selectedWorldMinY - thisWorldMinY < 0)
                {
                    scroller.verticalNormalizedPosition -= Time.unscaledDeltaTime * scrollRate;
                }
            }
        }

        // Right Stick Scrolling
        scroller.verticalNormalizedPosition += Input.GetAxis("Right Stick Y") * Time.unscaledDeltaTime * scrollRate;
    }
}
