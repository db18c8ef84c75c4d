/*
 * Turns mouse-button drags into one of eight compass directions, exposed through swipeDir. Each
 * frame, Update normalizes the cursor to 0–1 screen space. It then records the start point when
 * any of the three buttons goes down, and classifies the offset from that point once it exceeds
 * mSwipeThreshold. The direction stays kNone until the threshold is crossed and resets on release.
 * After the threshold is crossed, it is recomputed every frame, so it can change during one drag.
 */
using UnityEngine;

public class NoInputSwipe : MonoBehaviour
{
    public enum SwipeDir
    {
        kUp,
        kDown,
        kLeft,
        kRight,
        kLeftUp,
        kLeftDown,
        kRightUp,
        kRightDown,
        kNone
    }
    /// <summary>
    /// A component counts as zero when it is under a quarter of the other, which is about 14
    /// degrees either side of an axis. Beyond that, the swipe is diagonal.
    /// </summary>
    private const float kSwipeDiagonalThreshold = (0.25f);
    private bool mIsSwipeThresholdBroken;
    private bool mIsTouching;
    [Range(0f, 1f)]
    public float mSwipeThreshold = 0.025f;
    private SwipeDir mSwipeDir;
    private Vector2 mNormalizedMouse;
    private Vector2 mFirstTouchNormalizedMouse;

    // Use this for initialization
    void Start()
    {
        mNormalizedMouse = new Vector2();
        // This seeds the position so a press in the first frame already has a valid start point.
        UpdateNormalizedMouse();
        mFirstTouchNormalizedMouse = new Vector2();
        mSwipeDir = SwipeDir.kNone;
    }
    
    void Update()
    {
        UpdateNormalizedMouse();
        UpdateIsTouching();
        // The order matters because the start point copies the already updated normalized
        // position, and the direction reads the touch state set just before.
        UpdateSwipeDir();
    }

    void UpdateNormalizedMouse()
    {
        mNormalizedMouse.x = Input.mousePosition.x / Screen.width; // (0,0) bottom-left, (1,1) top-right.
        mNormalizedMouse.y = Input.mousePosition.y / Screen.height;
        mNormalizedMouse.x = Mathf.Clamp(mNormalizedMouse.x, 0, 1);
        mNormalizedMouse.y = Mathf.Clamp(mNormalizedMouse.y, 0, 1);
    }

    void UpdateIsTouching()
    {
        if(mIsTouching)
        {
            // The touch ends only when all three buttons are up, so releasing one of two held
            // buttons keeps the swipe alive.
            if(!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
            {
                mIsTouching = false;
                mIsSwipeThresholdBroken = false;
                mSwipeDir = SwipeDir.kNone;
            }
        }
        else if(Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
        {
            mIsTouching = true;
            mFirstTouchNormalizedMouse.x = mNormalizedMouse.x;
            mFirstTouchNormalizedMouse.y = mNormalizedMouse.y;
        }
    }

    void UpdateSwipeDir()
    {
        if(!mIsTouching)
        {
            mSwipeDir = SwipeDir.kNone;
            return;
        }

        // This latches once per touch, so after the first crossing the direction keeps updating
        // even if the cursor drifts back near the start.
        if(!mIsSwipeThresholdBroken)
        {
            if(Vector2.Distance(mNormalizedMouse, mFirstTouchNormalizedMouse) < mSwipeThreshold)
            {
                return;
            }
            mIsSwipeThresholdBroken = true;
        }
        
        float xDistance = Mathf.Abs(mNormalizedMouse.x - mFirstTouchNormalizedMouse.x);
        float yDistance = Mathf.Abs(mNormalizedMouse.y - mFirstTouchNormalizedMouse.y);

        // Right
        if(mNormalizedMouse.x >= mFirstTouchNormalizedMouse.x)
        {
            if(mNormalizedMouse.y >= mFirstTouchNormalizedMouse.y) 
            {
                // For example, with xDistance 0.02 and yDistance 0.1: 0.02 < 0.1 × 0.25 gives kUp.
                // With xDistance 0.05 and yDistance 0.1, neither test passes, so the result is
                // kRightUp.
                if(xDistance < yDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kUp;
                }
                else if(yDistance < xDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kRight;
                }
                else 
                {
                    mSwipeDir = SwipeDir.kRightUp;
                }
            }
            else
            {
                if(xDistance < yDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kDown;
                }
                else if(yDistance < xDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kRight;
                }
                else 
                {
                    mSwipeDir = SwipeDir.kRightDown;
                }
            }
        }
        // Left
        else
        {
            if(mNormalizedMouse.y >= mFirstTouchNormalizedMouse.y)
            {
                if(xDistance < yDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kUp;
                }
                else if(yDistance < xDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kLeft;
                }
                else 
                {
                    mSwipeDir = SwipeDir.kLeftUp;
                }
            }
            else
            {
                if(xDistance < yDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kDown;
                }
                else if(yDistance < xDistance * kSwipeDiagonalThreshold) 
                {
                    mSwipeDir = SwipeDir.kLeft;
                }
                else 
                {
                    mSwipeDir = SwipeDir.kLeftDown;
                }
            }
        }
    }

    /// <summary>
    /// Returns kNone while no button is held and before the drag passes mSwipeThreshold.
    /// </summary>
    public SwipeDir swipeDir
    {
        get { return mSwipeDir; }
    }

}
