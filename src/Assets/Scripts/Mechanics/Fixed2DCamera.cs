using UnityEngine;

public class Fixed2DCamera : MonoBehaviour {

    public float zoomSpeed = 1; //!< Speed of zooming
    public float minZoomFOV = 0.5f; //!< Minimum zoom how much view is shown
    public float maxZoomFOV = 40f; //!< Maximum zoom how much view is shown 
    public float moveSpeed = 2.3f; //!< Speed of movement
    private bool moveable = true; //!< If the player is able to move or not
    private Vector3 lastMousePosition; //!< Used for editor only, last position of mouse.
    private Vector3 moveOrigin; //!< Last camera/move orgin position
    private Vector3 startMousePosition; //!< Holding start mouse position for calculating move

    /** If the player is able to move or not
     */
    public bool Moveable
    {
        get { return moveable; }
        set { moveable = value; }
    }

    /** Used for editor to determine the border of grid and restrict the 
     * movement for player
     */
    private float bottom, top, left, right;

    //!< Link to the parent grid.
    private EditorGrid mapGrid; 

    /** At first, we adjust our orthagonal view to always show all of the 
     * editor area. 
     */
    void Start()
    {
        //Adjusting...

        //adjust to vertical
        GetComponent<Camera>().orthographicSize = GetComponent<Camera>().orthographicSize * Screen.height / Screen.width;

        //Now detemining the grid's border
        mapGrid = GameObject.Find("Grid").GetComponent<EditorGrid>();
        bottom = -(mapGrid.height * mapGrid.cellSize) / 2;
        top = (mapGrid.height * mapGrid.cellSize) / 2;
        left = -(mapGrid.width * mapGrid.cellSize) / 2;
        right = (mapGrid.width * mapGrid.cellSize) / 2;
    }

    /** Every frame, we watch mouse scroll wheel and middle mouse button to determine
     * the action of zooming or moving. Besides, there is a check for no mouse action
     * and exit the moving progress.
     */
    void Update()
    {

        //Check whether the cursor can be seen
        if (!Moveable)
        {
            if (GameObject.Find("Cursor").GetComponent<Cursor>().MouseCanDrag == false){ 
                GameObject.Find("Cursor").GetComponent<MeshRenderer>().enabled = false;
            }
        }
        else
        {
            GameObject.Find("Cursor").GetComponent<MeshRenderer>().enabled = true;
        }

        if (Input.GetAxis("Mouse ScrollWheel") > 0 && GetComponent<Camera>().orthographicSize != minZoomFOV && Moveable)
        {
            zoomIn();
        }

        if (Input.GetAxis("Mouse ScrollWheel") < 0 && GetComponent<Camera>().orthographicSize != maxZoomFOV && Moveable)
        {
            zoomOut();
        }

        if (Input.GetMouseButtonDown(1)
            && Moveable)
        {
            initMove();
        }

        if (Input.GetMouseButton(1))
        {
            if (lastMousePosition != Input.mousePosition)
            {
                if (drag == true)
                    move();
            }
        }

        if (Input.GetMouseButtonUp(1))
        {
            endMove();
        }

        finalPosition();

    }

    /**When exseed the edge, move back
     * 
     */
    private void finalPosition()
    {

        if (transform.position.x < left)
        {
            transform.position = new Vector3(left, transform.position.y, transform.position.z);
        }

        if (transform.position.x > right)
        {
            transform.position = new Vector3(right, transform.position.y, transform.position.z);
        }

        if (transform.position.y < bottom)
        {
            transform.position = new Vector3(transform.position.x, bottom, transform.position.z);
        }

        if (transform.position.y > top)
        {
            transform.position = new Vector3(transform.position.x, top, transform.position.z);
        }
    }


    /** Init when move is triggered.
     * Determine the starting position of moving.
     * Also record orginial position.
     * Hide mouse.
     */
    private void initMove()
    {
        //set position from which movement will be calculated 
        startMousePosition = Input.mousePosition;
        lastMousePosition = Input.mousePosition;
        moveOrigin = transform.position;
        drag = true;

        UnityEngine.Cursor.visible = false;
        GameObject.Find("Cursor").GetComponent<MeshRenderer>().enabled = false;
    }

    private bool drag = false; //!< Used to determine whether it should run move

    /** Move it!
     * Firstly, check for mouse position. Otherwise, we cannot calculate the right
     * moving distance.
     * Then compare with original and starting position. Calculate a new position and
     * apply it.
     */
    private void move()
    {

        //calculate
        lastMousePosition = Input.mousePosition;
        Vector3 move = GetComponent<Camera>().ScreenToViewportPoint(lastMousePosition - startMousePosition);

        //apply it
        transform.position = new Vector3(
            moveOrigin.x + move.x * moveSpeed * GetComponent<Camera>().orthographicSize,
            moveOrigin.y - move.y * moveSpeed * GetComponent<Camera>().orthographicSize * Screen.height / Screen.width,
            moveOrigin.z);

    }

    /** End move, reset the data and show mouse again.
     * 
     * 
     */
    private void endMove()
    {
        drag = false;

        UnityEngine.Cursor.visible = true;
        GameObject.Find("Cursor").GetComponent<MeshRenderer>().enabled = true;
    }

    /** Zoom method
     * 
     */
    private void zoomIn()
    {
        //get world position for old one
        Vector3 zoomInPos = GetComponent<Camera>().ScreenToWorldPoint(
            new Vector3(Input.mousePosition.x, Input.mousePosition.y, transform.position.z));

        //finding middle part
        Vector3 middle = GetComponent<Camera>().ScreenToWorldPoint(
            new Vector3(Screen.width / 2f, Screen.height / 2f, transform.position.z));

        //apply movement
        transform.position = new Vector3(transform.position.x + (zoomInPos.x - middle.x) / (GetComponent<Camera>().orthographicSize * zoomSpeed),
            transform.position.y + (zoomInPos.y - middle.y) / (GetComponent<Camera>().orthographicSize * zoomSpeed),
            transform.position.z);

        //apply zoom
        GetComponent<Camera>().orthographicSize -= zoomSpeed;
        GetComponent<Camera>().orthographicSize =
            Mathf.Clamp(GetComponent<Camera>().orthographicSize, minZoomFOV, maxZoomFOV);

    }

    /** ZoomOut
     * 
     */
    private void zoomOut()
    {

        Vector3 zoomInPos = GetComponent<Camera>().ScreenToWorldPoint(
            new Vector3(Input.mousePosition.x, Input.mousePosition.y, transform.GetComponent<Camera>().transform.position.z));

        Vector3 middle = GetComponent<Camera>().ScreenToWorldPoint(
            new Vector3(Screen.width / 2f, Screen.height / 2f, transform.GetComponent<Camera>().transform.position.z));

        transform.GetComponent<Camera>().transform.position = new Vector3(
            transform.GetComponent<Camera>().transform.position.x - (zoomInPos.x - middle.x) / (GetComponent<Camera>().orthographicSize * zoomSpeed),
            transform.GetComponent<Camera>().transform.position.y - (zoomInPos.y - middle.y) / (GetComponent<Camera>().orthographicSize * zoomSpeed),
            transform.GetComponent<Camera>().transform.position.z);

        GetComponent<Camera>().orthographicSize += zoomSpeed;
        GetComponent<Camera>().orthographicSize =
            Mathf.Clamp(GetComponent<Camera>().orthographicSize, minZoomFOV, maxZoomFOV);


    }

}
