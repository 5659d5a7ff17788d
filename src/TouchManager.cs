/*
 * Turns mouse input in the editor, or first-finger touch input on devices, into either a tap on a
 * topic cube or a horizontal swipe that changes rooms. A press raycasts into layers 10 and 12 and
 * tells boxClick that a topic was hit. On release, if the pointer moved less than 50 pixels on
 * each axis and still lands on a cube, the topic starts; otherwise the cube colour is reset and
 * the swipe check runs. A swipe counts only when horizontal travel exceeds swipeRange times the
 * screen width. One instance survives scene loads, takes resolution changes from GameManager, and
 * has its swipe re-enabled two seconds after each dust swipe ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TouchManager : MonoBehaviour
{
    // Enum for Keeping track of swipe modus
    public enum SwipeMode { Mouse, Touch };

    /// <summary>
    /// Singleton reference set by the first instance to wake; later copies destroy themselves.
    /// </summary>
    public static TouchManager instance = null;


    // Camera movment control
    public Animator camAnimator;
    public RoomChanging roomChanging;
    // Reference to click a box
    public BoxClick boxClick;
    // Swiping
    [Range(0, 1)]
    public float swipeRange = 0.2f;


    private int layermaskTopic = 1 << 10; // Topics will be in Layer 10
    private int layermaskFavorite = 1 << 12; // Topics will be in Layer 12

    /// <summary>
    /// One mask holding layers 10 and 12: 1024 | 4096 = 5120. Every raycast in this class uses it.
    /// </summary>
    int combinedLayerMask = (1 << 10) | (1 << 12); // 10th and 12th layer are layermaks
    int layermaskDustSwipe = 1 << 9; // layermask for dustswipe from editor room


    [Header("Display Limits")]
    [Tooltip("Range in Displaypercentage that should be ignored for touch input. Used for resting and unintened screen interaction")]
    [Range(0, 100)]
    public int filterRange = 5;


    //number to multiply swipe, since touch input is much more sensitive
    public float swipeInfluence;
    private Vector2 firstPressPos;
    private Vector2 secondPressPos;
    public Vector2 currentSwipe;
    private float xMovement;
    private float yMovement;

    /// <summary>
    /// Defaults only; Awake replaces both from PlayerPrefs, and SetResolution replaces them later.
    /// </summary>
    private int screenWidth = 1920;

    private int screenHeight = 1080;

    private bool swiping = false;

    public string collidername;

    /// <summary>
    /// Gates only the room change in CheckSwipeCondition; taps on cubes work either way.
    /// </summary>
    private bool swipeEnabled = true;

    private bool touchInput = true;

    private bool topicInteraction;

    /// <summary>
    /// Swipe thresholds in pixels: swipeRange 0.2 on a 1920×1080 screen gives 384 horizontal and
    /// 216 vertical.
    /// </summary>
    public float widthPercentage;
    public float heigthPercentage;


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // A duplicate stops here, so it is never subscribed to the events below.
            Destroy(gameObject);
            return;
        }

        // Keeps input handling alive across scene loads, so the event subscriptions below stay
        // valid.
        DontDestroyOnLoad(gameObject);

        GameManager.OnSetGlobalResolution += SetResolution;
        DustSwiper.EndDustSwipe.AddListener(ReenableSwipe);

        screenWidth = PlayerPrefs.GetInt("screenWidth", 1920);
        screenHeight = PlayerPrefs.GetInt("screenHeight", 1080);

        widthPercentage = swipeRange * screenWidth;
        heigthPercentage = swipeRange * screenHeight;
    }

    void SetResolution(int width, int heigth)
    {
        // Thresholds are recomputed whenever GameManager reports a new resolution.
        screenWidth = width;
        screenHeight = heigth;

        widthPercentage = swipeRange * screenWidth;
        heigthPercentage = swipeRange * screenHeight;
    }

    void Update()
    {
        // The editor uses the mouse and built players use touch; no build reads both.
        if (Application.isEditor)
        {
            SwipeMouse();
        }
        else
        {
            SwipeTouch();
        }
    }

    #region Mouse Swipe

    // -----------------
    // Mouse Swipe right
    // -----------------
    public void SwipeMouse()
    {
        if (Input.GetMouseButtonDown(0)) // left mouse down
        {
            // Both positions start equal, so currentSwipe is zero until release.
            swiping = false;
            firstPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            secondPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            xMovement = secondPressPos.x - firstPressPos.x;
            yMovement = secondPressPos.y - firstPressPos.y;
            currentSwipe = new Vector2(xMovement, yMovement);
            //topic is hightlighted when mousedown is within collider
            RaycastHit hit;
            Ray ray = boxClick.camera.ScreenPointToRay(firstPressPos);

            // Rays reach 1000 units and hit only topic and favourite layers.
            if (Physics.Raycast(ray, out hit, 1000, combinedLayerMask))
            {
                boxClick.hitTopic = true;
                boxClick.HandleBoxHit(hit.collider.name);
            }
        }
        else if (Input.GetMouseButtonUp(0)) // left mouse up
        {
            secondPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            xMovement = secondPressPos.x - firstPressPos.x;
            yMovement = secondPressPos.y - firstPressPos.y;
            currentSwipe = new Vector2(xMovement, yMovement);

            //Check if cube was clicked and if possible set texture to new topic                              
            if (boxClick.hitTopic)
            {
                //check if swipe is actual a release
                if (Mathf.Abs(xMovement) < 50 && Mathf.Abs(yMovement) < 50)
                {
                    RaycastHit hit;
                    Ray ray = boxClick.camera.ScreenPointToRay(secondPressPos);
                    if (Physics.Raycast(ray, out hit, 1000, combinedLayerMask))
                    {
                        // startTopic is set before the second HandleBoxHit call, which marks this
                        // call as a release rather than a press.
                        boxClick.startTopic = true;
                        boxClick.HandleBoxHit(hit.collider.name);
                    }
                    else
                    {
                        boxClick.ResetColor();
                        CheckSwipeCondition();
                    }
                }
                else
                {
                    boxClick.ResetColor();
                    CheckSwipeCondition();
                }
            }
            else
            {
                CheckSwipeCondition();
            }
            // Positions are cleared after every release, so no stale swipe carries into the next
            // press.
            currentSwipe = new Vector2(0, 0);
            firstPressPos = new Vector2(0, 0);
            secondPressPos = new Vector2(0, 0);
        }

    }

    void CheckSwipeCondition()
    {
        if (swipeEnabled)
        {
            // Travel to the left (negative x) leads to the room on the right: with a 384-pixel
            // threshold, -400 changes room and -300 does not. Vertical travel is ignored.
            if (currentSwipe.x < -widthPercentage) //mouse swipe left
            {
                GameManager.instance.roomChanging.GoToRightRoom();
            }
            else if (currentSwipe.x > widthPercentage) //mause swipe right
            {
                GameManager.instance.roomChanging.GoToLeftRoom();
            }
        }
    }

    #endregion Mouse Swipe

    #region Touch Swipe

    // -----------------
    // Touch Swipe right
    // -----------------

    public void SwipeTouch()
    {
        // Only the first touch is read; other fingers are ignored.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                firstPressPos = Input.GetTouch(0).position;
                xMovement = Input.GetTouch(0).position.x - firstPressPos.x;
                yMovement = Input.GetTouch(0).position.y - firstPressPos.y;
                currentSwipe = new Vector2(xMovement, yMovement);

                //click ray
                RaycastHit hit;
                Ray ray = boxClick.camera.ScreenPointToRay(Input.GetTouch(0).position);

                // While the dust swiper is active, pressing a cube does not mark a topic hit.
                if (Physics.Raycast(ray, out hit, 1000, combinedLayerMask) && !GameManager.instance.dustswiper.activeInHierarchy)
                {
                    boxClick.hitTopic = true;
                    boxClick.HandleBoxHit(hit.collider.name);
                }
            }

            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                //switching color when swiped off the pressed button
                xMovement = Input.GetTouch(0).position.x - firstPressPos.x;
                yMovement = Input.GetTouch(0).position.y - firstPressPos.y;
                currentSwipe = new Vector2(xMovement, yMovement);

                // Moving past the threshold on either axis resets the cube colour, but hitTopic
                // stays set, so a release back within 50 pixels of the start can still start the
                // topic.
                if (currentSwipe.x < -widthPercentage || currentSwipe.x > widthPercentage || currentSwipe.y < -heigthPercentage || currentSwipe.y > heigthPercentage)
                {
                    if (boxClick.hitTopic)
                    {
                        boxClick.ResetColor();
                    }
                }
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                secondPressPos = Input.GetTouch(0).position;
                xMovement = Input.GetTouch(0).position.x - firstPressPos.x;
                yMovement = Input.GetTouch(0).position.y - firstPressPos.y;
                currentSwipe = new Vector2(xMovement, yMovement);

                if (boxClick.hitTopic)
                {
                    if (Mathf.Abs(xMovement) < 50 && Mathf.Abs(yMovement) < 50)
                    {
                        RaycastHit hit;
                        Ray ray = boxClick.camera.ScreenPointToRay(secondPressPos);

                        // prevent the click when a dustswipe is ongoing
                        if (Physics.Raycast(ray, out hit, 1000, combinedLayerMask) && !GameManager.instance.dustswiper.activeInHierarchy)
                        {
                            boxClick.startTopic = true;
                            boxClick.HandleBoxHit(hit.collider.name);
                        }
                        else
                        {
                            boxClick.ResetColor();
                            CheckSwipeCondition();
                        }
                    }
                    else
                    {
                        boxClick.ResetColor();
                        CheckSwipeCondition();
                    }
                }
                else
                {
                    CheckSwipeCondition();
                }
            }
        }
    }
    #endregion Touch Swipe

    public void ReenableSwipe()
    {
        //screenswiper will reset the touch manager swipe bool every time a dust swipe is ended
        //this is a quick and dirty fix so a swipe will only be ednabled after the swipe animation to room 2 is finished
        StartCoroutine(DelayedSwipe());
    }

    /// <summary>
    /// Waits two seconds after the dust swipe ends before swipes are allowed again.
    /// </summary>
    IEnumerator DelayedSwipe()
    {
        yield return new WaitForSeconds(2);
        // Goes through the property, so each re-enable is also logged.
        instance.SwipeEnabled = true;
    }

    /// <summary>
    /// Setting the value logs it, which makes every enable and disable of swipes visible in the
    /// log.
    /// </summary>
    public bool SwipeEnabled
    {
        get
        {
            return swipeEnabled;
        }
        set
        {
            swipeEnabled = value;
            Debug.Log("Set swipe " + value);
        }
    }
}
