/*
 * Moves the camera by steering a target point on a pan plane and easing the camera toward it.
 * Awake casts the camera's forward ray onto the plane to find the starting target, and the offset
 * found there fixes the view direction and base distance. Each Update turns pan axes, screen-edge
 * position, zoom buttons, drag-pan and follow toggling into target movement and clamps the target
 * to the bounds. It then lerps the camera and an optional listener object toward zoom-scaled
 * offsets and adds optional shake. Public helpers map screen points onto the plane or onto physics
 * colliders.
 */
using UnityEngine;
using Rewired;

[RequireComponent (typeof(AutoGet))]
[RequireComponent (typeof(Camera))]
public class CameraController : MonoBehaviour
{
    public bool allowPlayerInput = true;

    // smoothing
    public float HorzSpeed = 1f;
    public float VertSpeed = 1f;
    /// <summary>
    /// Fraction of the remaining gap the camera closes per frame at 30 fps; wasdLerpScale replaces
    /// it on frames with axis pan input.
    /// </summary>
    public float targetLerpScale = 0.5f;
    public float wasdLerpScale = 0.5f;

    public bool lockCursor;

    /// <summary>
    /// These start at the float extremes, so the target is unbounded until MinTarget and MaxTarget
    /// are set.
    /// </summary>
    private Vector3 minTarget = Vector3.one * float.MinValue;
    private Vector3 maxTarget = Vector3.one * float.MaxValue;

    // zooming
    public float ZoomFactor = 0.8f;
    /// <summary>
    /// The zoom scale eases toward ZoomFactor raised to the level: with 0.8, level 3 gives about
    /// 0.51 and level -3 about 1.95 times the base distance.
    /// </summary>
    public int MaxZoomFactor = 3;
    public int MinZoomFactor = -3;

    private float zoomScale = 1f;

    public float edgePanSize;

    // all movement is relative to panning plane
    public Vector3 panPlanePoint = Vector3.zero;
    /// <summary>
    /// Awake builds the pan plane once from these values, so changing them later does not move it.
    /// </summary>
    public Vector3 panPlaneNormal = Vector3.back;
    public Vector3 panRight = Vector3.right;
    public Vector3 panUp = Vector3.up;

    public GameObject PlayerListener;

    [Header("Shake")]
    // shake
    public float shakeScale = 0.5f;
    public float shakeRate = 0.01f;

    [AutoGet] private Camera cam;
    private Vector3 BaseOffset; // offset from target to camera
    private float baseDistance;
    private int zoomLevel;

    /// <summary>
    /// Holds a screen position, which is projected onto the plane again each frame while dragging.
    /// </summary>
    private Vector3 dragAnchor; // drag anchor
    private Vector3 targetAnchor; // target anchor

    private bool didMousePan; // did we mouse pan last frame

    private Plane panPlane;

    private PlayerController controller;

    private bool followCam;

    // shake
    private float shake_magnitude;

    // for debugging
    private float debugListenerDistance;
    private float debugCamDistance;

    public Vector3 target { get; set; }
    public Vector3 MinTarget { set { minTarget = value; } }
    public Vector3 MaxTarget { set { maxTarget = value; } }

    public float LastHorz { get; set; }
    public float LastVert { get; set; }

    public bool DidMousePan { get { return didMousePan; } }
    public string DebugTargetPos { get { return target.ToString(); } }
    public string DebugScreenPos { get { return Input.mousePosition.ToString(); } }
    public string DebugWorldPos { get
    {
        Vector3 pos;
        RaycastScreenToGround(Input.mousePosition, out pos);
        float dist = (transform.position - pos).magnitude;
        return string.Format("{0}, camera distance {1:0.00}", pos.ToString(), dist);
    } }
    public string DebugZoom { get { return string.Format("level {0}, scale {1:0.00}, camera dist {2:0.00}, listener dist {3:0.00}", zoomLevel, zoomScale, debugCamDistance, debugListenerDistance); } }
    public bool FollowCam { get { return followCam; } set { followCam = value; } }

    private bool IsInputAllowed { get { return allowPlayerInput && controller.Playing; } }

    void Awake()
    {
        Application.targetFrameRate = 60;

        panPlane = new Plane(panPlaneNormal, panPlanePoint);
        // extend pan ray to start plane
        float pan_dist;
        Ray pan_ray = new Ray(cam.transform.position, cam.transform.forward);
        // The ray misses when the camera faces parallel to or away from the plane; the offset then
        // falls back to the camera's own position.
        if (panPlane.Raycast(pan_ray, out pan_dist))
        {
            target = pan_ray.GetPoint(pan_dist);
            BaseOffset = transform.position - target;
        }
        else
        {
            Debug.LogError("Failed to hit ground.");
            BaseOffset = transform.position;
        }

        baseDistance = BaseOffset.magnitude;
        controller = PlayerController.Instance;
    }

    private void Start()
    {
        // Lock state is reapplied only here and on focus changes, so toggling lockCursor at
        // runtime takes effect at the next focus change.
        UpdateCursorLockState();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        UpdateCursorLockState();
    }

    private void UpdateCursorLockState()
    {
        if (Application.isFocused && lockCursor)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
    }

    void Update()
    {
        // A menu pause returns before clamping and positioning, so the camera, shake and listener
        // all freeze.
        if (controller && controller.IsMenuPaused)
            return; // don't update

        bool moved = false;

        if (allowPlayerInput)
        {
            if (controller == null || controller.Playing)
            {
                // With a gamepad and a reticle present, the reticle stands in for the mouse in
                // edge and drag panning.
                Vector2 pt_mouse =
                    Game.IsGamepadActive && ReticleController.Instance
                    ? (Vector2)ReticleController.Instance.screenPosition
                    : Game.Player.controllers.Mouse.screenPosition;


                // Keyboard panning
                float r = Game.Player.GetAxis((int)PlayerController.Actions.CameraX);
                float u = Game.Player.GetAxis((int)PlayerController.Actions.CameraY);

                LastHorz = r;
                LastVert = u;

                moved = Mathf.Abs(r) > float.Epsilon || Mathf.Abs(u) > float.Epsilon;

                // Edge pan, only if not using mouse to pan && is what we want
                if (!Game.IsGamepadActive && Game.Instance.edgePanSpeed > 0f)
                {
                    // Edge panning fills only an axis that has no input, and it does not count as
                    // moved. With edgePanSize 20 and the cursor at x 10, r becomes minus twice
                    // edgePanSpeed.
                    if (Mathf.Approximately(r, 0f))
                    {
                        if (pt_mouse.x >= 0f && pt_mouse.x < edgePanSize)
                            r = -2f * Game.Instance.edgePanSpeed;
                        else if (pt_mouse.x <= Screen.width && pt_mouse.x > Screen.width - edgePanSize)
                            r = 2f * Game.Instance.edgePanSpeed;
                    }
                    if (Mathf.Approximately(u, 0f))
                    {
                        if (pt_mouse.y >= 0f && pt_mouse.y < edgePanSize)
                            u = -2f * Game.Instance.edgePanSpeed;
                        else if (pt_mouse.y <= Screen.height && pt_mouse.y > Screen.height - edgePanSize)
                            u = 2f * Game.Instance.edgePanSpeed;
                    }
                }

                // Unscaled delta time keeps panning and zoom easing working while Time.timeScale
                // is zero or slowed.
                r *= HorzSpeed * Time.unscaledDeltaTime;
                u *= VertSpeed * Time.unscaledDeltaTime;

                // zoom
                if (Game.Player.GetButtonDown((int)PlayerController.Actions.ZoomOut))
                    zoomLevel--;
                if (Game.Player.GetButtonDown((int)PlayerController.Actions.ZoomIn))
                    zoomLevel++;

                zoomLevel = Mathf.Clamp(zoomLevel, MinZoomFactor, MaxZoomFactor);
                // The zoom scale also multiplies the pan steps below, so panning covers more
                // ground when zoomed out.
                zoomScale = Mathf.Lerp(zoomScale, Mathf.Pow(ZoomFactor, zoomLevel), 5f * Time.unscaledDeltaTime);

                target += panRight * r * zoomScale;
                target += panUp * u * zoomScale;

                // After keyboard input, check right-drag

                // Initiate drag pan
                if (Game.Player.GetButtonDown((int)PlayerController.Actions.DragPan))
                {
                    // Stores the cursor's screen point together with the target as it was at press
                    // time.
                    dragAnchor = pt_mouse;
                    targetAnchor = target;
                    didMousePan = false;
                }
                else if (Game.Player.GetButtonUp((int)PlayerController.Actions.DragPan))
                {
                    didMousePan = false;
                }
                else
                {
                    Vector3 pt_curr_ground, pt_drag_anchor_ground;
                    if (
                        Game.Player.GetButton((int)PlayerController.Actions.DragPan)
                        && RaycastScreenToGround(pt_mouse, out pt_curr_ground)
                        && RaycastScreenToGround(dragAnchor, out pt_drag_anchor_ground))
                    {

                        Vector3 drag_delta = pt_curr_ground - pt_drag_anchor_ground;

                        // A drag longer than half a world unit stops follow mode and blocks follow
                        // snapping until the button is released or pressed again.
                        if (drag_delta.magnitude > 0.5)
                        {
                            didMousePan = true;
                            followCam = false;
                        }

                        // Keeps the ground point grabbed at press under the cursor: dragging 3
                        // units to the right moves the target 3 units left of where it started.
                        target = targetAnchor - drag_delta;
                    }
                }

                // And do some other nice things to make it easier to play

                // Toggle cam 
                if (Game.Player.GetButtonDown((int)PlayerController.Actions.CamFollow))
                {
                    followCam = !followCam;
                }

                // Any WASD movement should stop the followCam
                if (!Mathf.Approximately(r, 0f) || !Mathf.Approximately(u, 0f))
                {
                    // r and u include edge panning by this point, so edge panning also cancels
                    // follow mode.
                    followCam = false;
                }

                // If followCam, do that instead
                if (followCam && controller && controller.ShouldCameraFollow && !DidMousePan)
                {
                    target = controller.FollowUnit.transform.position;
                    // cause I usually just like pointing at the ground best
                    // doesn't work for all cameras but whatever
                    target = new Vector3(target.x, 0f, target.z);
                }
            }
        }
        target = Vector3.Max(target, minTarget);
        target = Vector3.Min(target, maxTarget);


        // position
        float dist = baseDistance * zoomScale;
        Vector3 desiredPos = target + BaseOffset.normalized * dist;
        debugCamDistance = desiredPos.magnitude;
        
        float camLerpScale = moved ? wasdLerpScale : targetLerpScale;

        float framerate = 30f;
        // Smoothing is frame-rate independent and defined at 30 fps. With camLerpScale 0.5 at 60
        // fps the factor is 1 - 0.5^0.5 ≈ 0.29, and two such frames leave half the gap, as one 30
        // fps frame does.
        float lerp_factor = 1f - Mathf.Pow(1f - camLerpScale, Time.unscaledDeltaTime * framerate);

        transform.position = Vector3.Lerp(transform.position, desiredPos, lerp_factor);

        // shake
        if (shake_magnitude * shakeScale > Mathf.Epsilon)
        {
            // Shake keeps the last magnitude given to Shake until it is called again. Each axis
            // samples its own Perlin row, the y one 1.1 times faster, and subtracting 0.5 gives
            // offsets of about plus or minus half of magnitude times shakeScale on world x and y.
            float x = shake_magnitude * shakeScale * (Mathf.PerlinNoise(Time.time * shakeRate, .111f) - .5f);
            float y = shake_magnitude * shakeScale * (Mathf.PerlinNoise(Time.time * shakeRate * 1.1f, .222f) - .5f);
            transform.position += new Vector3(x, y, 0);
        }

        // update PlayerListener too
        if (PlayerListener)
        {
            // The listener sits at half the camera distance along the same offset and is eased by
            // a plain lerp at 5 per second.
            Vector3 desiredListenerPos = target + BaseOffset.normalized * dist / 2f;
            PlayerListener.transform.position = Vector3.Lerp(PlayerListener.transform.position, desiredListenerPos, 5f * Time.unscaledDeltaTime);
            debugListenerDistance = (desiredListenerPos - target).magnitude;
        }
        debugCamDistance = (desiredPos - target).magnitude;
    }

    /// <summary>
    /// Returns false with a zero point when the ray is parallel to the plane or the plane lies
    /// behind the camera.
    /// </summary>
    public bool RaycastScreenToGround(Vector3 screenPt, out Vector3 groundPt)
    {
        Ray ray = cam.ScreenPointToRay(screenPt);
        float dist;

        if (panPlane.Raycast(ray, out dist))
        {
            groundPt = ray.GetPoint(dist);
            return true;
        }
        else
        {
            groundPt = Vector3.zero;
            return false;
        }
    }

    public bool RaycastScreenToGameObject(Vector3 screenPt, out GameObject go)
    {
        RaycastHit hit;
        Ray ray = cam.ScreenPointToRay(screenPt);

        if (Physics.Raycast(ray, out hit))
        {
            go = hit.collider.gameObject;
            return true;
        }
        else
        {
            go = null;
            return false;
        }
    }

    public RaycastHit[] RaycastScreenToGameObjectAll(Vector3 screenPt, int layerMask)
    {
        Ray ray = cam.ScreenPointToRay(screenPt);

        return Physics.RaycastAll(ray, float.MaxValue, layerMask);
    }

    // external api
    public void Shake(float magnitude)
    {
        shake_magnitude = magnitude;
    }

    /// <summary>
    /// Places the camera at once, with no lerp, shake or clamping, and leaves the listener where it
    /// is.
    /// </summary>
    public void WarpToTarget()
    {
        // do it again
        // position
        float dist = baseDistance * zoomScale;
        Vector3 desiredPos = target + BaseOffset.normalized * dist;

        transform.position = desiredPos;
    }
}
