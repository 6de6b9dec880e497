/*
 * Turns a horizontal ScrollRect into a paged view that snaps to the nearest page after a drag, can
 * advance on its own every WaitingTime seconds, and lights one bullet object for the current page.
 * In normal mode, pages are normalized positions spread evenly from 0 to 1. In looping mode, pages
 * are multiples of the canvas width in the content's anchoredPosition.x. A drag records its
 * starting page. When the drag ends, the nearest page is chosen; if that is still the start page
 * and the flick was fast enough, the view steps one page in the flick's direction. Update then
 * eases toward targetH until it is reached.
 */
using System.Collections;
using MELLENIA.GUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class IOSLikeScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    private float[] points;

    [Tooltip("How quickly the GUI snaps to each panel")]
    public float snapSpeed;

    [Tooltip("how many screens or pages are there within the content (steps)")]
    public int screens = 5;

    [Tooltip("Snap horizontally")]
    public bool snapInH = true;



    /// <summary>
    /// Speed below which the end of a drag only snaps back to the nearest page instead of stepping
    /// a page.
    /// </summary>
    public float inertiaCutoffMagnitude;



    private float stepSize;

    private ScrollRect scroll;

    private bool LerpH = true;

    private float targetH;

    [Tooltip("AutoScroll Feature - Turn on to enable")]
    public bool AutoScroll = false;
    [Tooltip("Creates a endless looping scroll - Turn on to enable")]
    public bool LoopingScroll = false;
    bool isWaiting;
    bool hasBeenMoved;
    Coroutine waitRoutine;


    private int target;
    private int dragStartNearest;
    private bool dragInit = true;


    private void Awake()
    {
        scroll = gameObject.GetComponent<ScrollRect>();
        scroll.inertia = true;
        // Looks up the object named "Canvas". Its width becomes the page size in looping mode.
        GameObject canvas = GameObject.Find("Canvas");
        float _ScaleFactor = canvas.GetComponent<RectTransform>().rect.width;

        // Pages are the children of the first child of this object's first child. GetChildren
        // fills tabs from them.
        Content = this.transform.GetChild(0).GetChild(0);
        tabs = new Transform[Content.childCount];
        

        if (!LoopingScroll)
        {
            if (screens > 0)
            {
                points = new float[screens];
                // Example: with 5 screens, stepSize is 0.25 and the points are 0, 0.25, 0.5, 0.75
                // and 1. With one screen, the only point is 0.
                stepSize = screens > 1 ? 1f / (screens - 1) : 0f;

                for (int i = 0; i < screens; i++)
                {
                    points[i] = i * stepSize;
                }
            }
            else
            {
                // With no screens configured, there is a single page at 0. In looping mode points
                // is never allocated.
                points = new float[1];
                points[0] = 0;
            }
        }
        else
        {
            scroll.content.GetComponent<RectTransform>().anchoredPosition = new Vector2(scroll.content.GetComponent<RectTransform>().anchoredPosition.x, scroll.content.GetComponent<RectTransform>().anchoredPosition.y);
            stepSize = _ScaleFactor;

        }
        MoveToTarget(0);
        
    }

    Transform Content;
    Transform[] tabs;


    private void GetChildren()
    {
        int childrenCount = this.Content.transform.childCount;
        for (int i = 0; i < childrenCount; i++)
        {
            this.tabs[i] = this.Content.transform.GetChild(i);
        }
    }

    private float timer;
    /// <summary>
    /// Seconds between automatic moves, and also the quiet period after a drag during which
    /// automatic moves are skipped.
    /// </summary>
    const int WaitingTime = 7;

    private void Update()
    {
        

        if (AutoScroll)
        {
            timer += Time.deltaTime;
            if(timer > WaitingTime)
            {
                // While the post-drag wait runs, the move is skipped but the timer still wraps, so
                // the next attempt comes a full interval later.
                if(!isWaiting)
                {
                    GUISystem guiSystem = GUISystem.Instance;
                    if (guiSystem.IsNavigating)
                    {
                        // While the GUI is navigating, the rest of Update is skipped, easing
                        // included. The timer keeps its value, so the move is tried again next
                        // frame.
                        return;
                    }
                    AutoMove();
                    
                }
                // Subtracting the interval keeps any overshoot, so moves stay on a steady cadence.
                timer -= WaitingTime;
            }
        }



        if (LerpH)
        {
            if (!LoopingScroll)
            {
                // Moves a fraction of snapSpeed times deltaTime of the remaining distance each
                // frame. It stops easing once the position is approximately equal to the target.
                scroll.horizontalNormalizedPosition = Mathf.Lerp(scroll.horizontalNormalizedPosition, targetH, snapSpeed * Time.deltaTime);
                if (Mathf.Approximately(scroll.horizontalNormalizedPosition, targetH))
                    LerpH = false;
            }
            else
            {
                // In looping mode, snapSpeed is used directly as the fraction per frame, without
                // deltaTime.
                scroll.content.GetComponent<RectTransform>().anchoredPosition = new Vector2(Mathf.Lerp(scroll.content.GetComponent<RectTransform>().anchoredPosition.x, targetH, snapSpeed), scroll.content.GetComponent<RectTransform>().anchoredPosition.y);

                if (Mathf.Approximately(scroll.content.GetComponent<RectTransform>().anchoredPosition.x, targetH))
                    LerpH = false;
            }
        }
    }

    void AutoMove()
    {
        // In normal mode the page wraps, so with 5 points page 4 becomes 0. In looping mode it
        // keeps increasing, and BulletIndex wraps the bullet.
        target++;
        if (!LoopingScroll)
        {
            target %= points.Length;
        }

        MoveToTarget(target);
    }



    public void OnBeginDrag(PointerEventData eventData)
    {


        // Only the first begin-drag after a snap records the start page. End-drag and MoveToTarget
        // set dragInit back to true.
        if (dragInit)
        {
            hasBeenMoved = true;

            if (!LoopingScroll)
            {
                dragStartNearest = FindNearest(scroll.horizontalNormalizedPosition, points);
            }
            else
            {
                // Example: with a page width of 1080 and x at -2100, the ratio -1.94 rounds to
                // page -2.
                dragStartNearest = Mathf.RoundToInt(scroll.content.GetComponent<RectTransform>().anchoredPosition.x / stepSize);
            }
            dragInit = false;
        }
        // Stops easing so the snap does not fight the finger.
        LerpH = false;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        if(isWaiting && waitRoutine != null)
        {
            StopCoroutine(waitRoutine);
        }
        // Restarts the quiet period. A drag that ends while the period is still running replaces
        // it.
        waitRoutine = StartCoroutine(WaitForNoMovement());

        if (!LoopingScroll)
        {
            target = FindNearest(scroll.horizontalNormalizedPosition, points);

            if (target == dragStartNearest)
            {
                // Squared values are compared, which avoids a square root.
                if (scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude)
                {
                    // Negative x velocity advances to the next page, and positive velocity goes
                    // back one page. The clamp keeps the result within the points.
                    if (scroll.velocity.x < 0)
                    {
                        target = dragStartNearest + 1;
                    }
                    else if (scroll.velocity.x > 1)
                    {
                        target = dragStartNearest - 1;
                    }

                    target = Mathf.Clamp(target, 0, points.Length - 1);
                }
            }

            if (scroll.horizontal && snapInH)
            {
                // The snap happens only when the ScrollRect scrolls horizontally and snapInH is
                // on.
                targetH = points[target];
                LerpH = true;
            }

            dragInit = true;
        }
        else
        {
            target = (Mathf.RoundToInt(scroll.content.GetComponent<RectTransform>().anchoredPosition.x / stepSize));


            if (target == dragStartNearest)
            {
                if (scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude)
                {
                    if (scroll.velocity.x < 0)
                    {
                        target = dragStartNearest + 1;

                    }
                    else if (scroll.velocity.x > 1)
                    {
                        target = dragStartNearest - 1;
                    }

                    // Skipped in looping mode, where points is not allocated, so looping targets
                    // are unbounded.
                    if (points != null)
                        target = Mathf.Clamp(target, 0, points.Length - 1);
                }
            }

            if (scroll.horizontal && snapInH)
            {
                // Target is in content pixels: page index times page width.
                targetH = target * stepSize;
                LerpH = true;
            }

            dragInit = true;
        }

        //Activates the bullet point that corresponds to the current active page
        if (Bullets.Length > 0)
        {
            for (int i = 0; i < Bullets.Length; i++)
            {
                Bullets[i].SetActive(false);
            }

            // Page indices outside the bullet range wrap around to a bullet.
            Bullets[BulletIndex(target)].SetActive(true);
        }
    }

    /// <summary>
    /// Jumps to a page programmatically, applying the same velocity step as a drag end. The bullet
    /// follows the requested page, not the adjusted one.
    /// </summary>
    public void MoveToTarget(int _target)
    {
        if (Bullets.Length > 0)
        {
            for (int i = 0; i < Bullets.Length; i++)
            {
                Bullets[i].SetActive(false);
            }

            Bullets[BulletIndex(_target)].SetActive(true);
        }

        if (!LoopingScroll)
        {
            target = _target;

            if (target == dragStartNearest)
            {
                if (scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude)
                {
                    if (scroll.velocity.x < 0)
                    {
                        target = dragStartNearest + 1;
                    }
                    else if (scroll.velocity.x > 1)
                    {
                        target = dragStartNearest - 1;
                    }

                    target = Mathf.Clamp(target, 0, points.Length - 1);
                }
            }

            if (scroll.horizontal && snapInH)
            {
                targetH = points[target];
                LerpH = true;
            }

            dragInit = true;
        }
        else
        {
            target = _target;

            if (target == dragStartNearest)
            {
                if (scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude)
                {
                    if (scroll.velocity.x < 0)
                    {
                        target = dragStartNearest + 1;
                    }
                    else if (scroll.velocity.x > 1)
                    {
                        target = dragStartNearest - 1;
                    }

                    target = Mathf.Clamp(target, 0, points.Length - 1);
                }
            }

            if (scroll.horizontal && snapInH)
            {
                targetH = target * stepSize;
                LerpH = true;
            }

            dragInit = true;
        }
    }

    /// <summary>
    /// Linear scan for the closest value. The strict comparison keeps the lower index on a tie.
    /// Example: 0.3 against 0, 0.25, 0.5 gives index 1.
    /// </summary>
    private int FindNearest(float f, float[] array)
    {
        float distance = Mathf.Infinity;
        int output = 0;

        for (int index = 0; index < array.Length; index++)
        {
            if (Mathf.Abs(array[index] - f) < distance)
            {
                distance = Mathf.Abs(array[index] - f);
                output = index;
            }
        }

        return output;
    }

    /// <summary>
    /// Keeps isWaiting true for WaitingTime seconds after a drag, which blocks automatic moves in
    /// Update.
    /// </summary>
    IEnumerator WaitForNoMovement()
    {
        isWaiting = true;
        yield return new WaitForSeconds(WaitingTime);
        isWaiting = false;
        hasBeenMoved = false;
    }

    public GameObject[] Bullets;

    /// <summary>
    /// Maps any page, negative ones included, into the bullet range. Example: with 5 bullets, page
    /// -2 gives ((-2 % 5) + 5) % 5 = 3. Callers check that Bullets is not empty before calling.
    /// </summary>
    private int BulletIndex(int page)
    {
        int count = Bullets.Length;
        return ((page % count) + count) % count;
    }

    /// <summary>
    /// Restarts the countdown to the next automatic move.
    /// </summary>
    public void ResetTimer()
    {
        timer = 0;
    }

}
