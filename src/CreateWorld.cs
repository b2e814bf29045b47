/*
 * Builds a cube of NumberOfSides³ blocks on a grid spaced elementScale apart, then lets the player
 * turn part of it by 90 degrees around the cube's center. Update checks the player's position each
 * frame. Near a block column's center in x and z it switches gravity off, and pressing K starts
 * the ChangeCubes coroutine. ChangeCubes picks an axis and a slice from the player's position,
 * animates the blocks beyond that slice over several frames, then snaps them back onto the grid
 * and re-sorts listCubes. listCubes must stay ordered by grid cell as x*N*N + y*N + z, because the
 * turn loop reads each block's cell from its index and not from its position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.Characters.FirstPerson;

public class CreateWorld : MonoBehaviour
{
    /// <summary>
    /// ChangeCubes maps RIGHT, UP and FORWARD to Vector3.right, Vector3.up and Vector3.forward as
    /// the turn axis.
    /// </summary>
    private enum DIRECTION { RIGHT, UP, FORWARD };
    /// <summary>
    /// Snapshot of a block's pose taken before a turn, so each frame's rotation can start from it.
    /// </summary>
    private struct TransformInfo {
        public Vector3 pos;
        public Quaternion rot;
        public TransformInfo (Vector3 _pos, Quaternion _rot) {
            pos = _pos;
            rot = _rot;
        }
    };
    public Transform player;
    public Transform BuildingBlock;
    public int NumberOfSides;
    public int direction = 1;
    public float turningTime = 3.0f;
    public float elementScale = 10.0f;
    public Vector3 normalGravity = new Vector3(0, -9.81f, 0);
    public Vector3 changedGravity = new Vector3(-9.81f, 0, 0);
    public AnimationCurve turningCurve;
    public AudioClip Swoosh;
    public AudioClip GravityLost;
    public AudioClip GravityOn;
    public AudioClip Ambient;
    public AudioSource audioSourceTech;
    private AudioSource audioSourcePlayer;
    /// <summary>
    /// World-space point all turns rotate around. With N cells per side it sits at (N-1)/2 cells on
    /// each axis, so a 90-degree turn maps grid cells onto grid cells; with N = 4, cell 0 goes to
    /// cell 3.
    /// </summary>
    private Vector3 cubeCenter;
    private int nCubes;
    private float sizeOfCube = 1.0f;
    /// <summary>
    /// Blocks indexed by grid cell as x*N*N + y*N + z.
    /// </summary>
    private List<Transform> listCubes = new List<Transform>(1024);
    /// <summary>
    /// Holds the same blocks. After a turn each block is written into the slot for its new cell,
    /// then the list is copied back into listCubes.
    /// </summary>
    private List<Transform> listCubesTmp = new List<Transform>(1024);
    /// <summary>
    /// Poses of listCubes at the start of a turn, in the same order.
    /// </summary>
    private List<TransformInfo> listTInfos = new List<TransformInfo>(1024);
    private FirstPersonController_GravityCanChange firstPersonController;
    /// <summary>
    /// Set while ChangeCubes runs, so K cannot start a second turn over the shared lists.
    /// </summary>
    private bool isTurning;
    /// <summary>
    /// Tracks whether gravity is currently off, so the sounds and the gravity switch fire only when
    /// the state changes.
    /// </summary>
    private bool isFloating;
    private bool isGravityChanged;


    // Use this for initialization
	void Start ()
	{
        audioSourcePlayer = player.GetComponent<AudioSource>();
        firstPersonController = player.GetComponent<FirstPersonController_GravityCanChange>();
        // For N = 3 this gives 1 cell, so with scale 10 the center is (10, 10, 10).
        float CubeCenterLocation = (NumberOfSides - sizeOfCube) / 2;
        cubeCenter = new Vector3(CubeCenterLocation, CubeCenterLocation, CubeCenterLocation) * elementScale;
        for (int x = 0; x < NumberOfSides; x++)
        {
            for (int y = 0; y < NumberOfSides; y++)
            {
                for (int z = 0; z < NumberOfSides; z++)
                {
                    // Cell (x, y, z) lands at index x*N*N + y*N + z, matching the nested loop
                    // order.
                    Transform t = Instantiate(BuildingBlock, new Vector3(x * elementScale, y * elementScale, z * elementScale), Quaternion.Euler(new Vector3(180, 0, 0)));
                    listCubes.Add(t);
                    listCubesTmp.Add(t);
                    nCubes++;
                }
            }
        }
    }

    /// <summary>
    /// Runs across frames after Update sets isTurning, and clears it when done.
    /// </summary>
    IEnumerator ChangeCubes()
    {
        float stepsize = 0.0f;
        float lastFrameStart = Time.time;
        // Convert player coords to cube coords
        float xPos = player.position.x / elementScale;
        float yPos = player.position.y / elementScale;
        float zPos = player.position.z / elementScale;
        // round these
        float xIndex = Mathf.Round(xPos);
        float yIndex = Mathf.Round(yPos);
        float zIndex = Mathf.Round(zPos);
        // what is the diff to the cube?
        float xDiff = xPos - xIndex;
        float yDiff = yPos - yIndex;
        float zDiff = zPos - zIndex;
        // which direction do we have to turn?
        DIRECTION direction;
        int slice;
        bool directionIsPositive;
        // The axis on which the player is farthest from a cell center wins, and ties fall to y or
        // z. For example, a player at (43, 2, 21) with scale 10 gives diffs 0.3, 0.2 and 0.1, so
        // the turn is RIGHT with slice 4, positive, and the blocks with x > 4 turn.
        if (Mathf.Abs(xDiff) > Mathf.Abs(yDiff) && Mathf.Abs(xDiff) > Mathf.Abs(zDiff))
        {
            direction = DIRECTION.RIGHT;
            slice = (int)xIndex;
            directionIsPositive = Mathf.Sign(xDiff) > 0;
        }
        else if (Mathf.Abs(yDiff) > Mathf.Abs(zDiff))
        {
            direction = DIRECTION.UP;
            slice = (int)yIndex;
            directionIsPositive = Mathf.Sign(yDiff) > 0;
        }
        else
        {
            direction = DIRECTION.FORWARD;
            slice = (int)zIndex;
            directionIsPositive = Mathf.Sign(zDiff) > 0;
        }
        // backup the current state of the transform
        listTInfos.Clear();
        // Each frame rotates from this pose, so the angle is absolute and does not add up frame by
        // frame.
        foreach (Transform t in listCubes)
        {
            listTInfos.Add(new TransformInfo(t.position, t.rotation));
        }

        // The last pass comes once angle has reached 1, where the curve holds its end value, so the
        // turn ends at the full 90 degrees and not up to a frame's step short of it.
        for (float angle = 0.0f; angle < 1.0f + stepsize; angle += stepsize)
        {
            // wait a frame
            yield return null;
            float currentFrameStart = Time.time;
            float currentFrameDuration = currentFrameStart - lastFrameStart;
            lastFrameStart = currentFrameStart;
            // Fraction of the turn to advance, so the turn lasts about turningTime seconds
            // whatever the frame rate; angle stays 0 on the first pass.
            stepsize = currentFrameDuration / turningTime;
            int nProcessed = 0;
            // Same order as in Start, so nProcessed is the index of cell (x, y, z) in listCubes.
            for (int x = 0; x < NumberOfSides; x++)
            {
                for (int y = 0; y < NumberOfSides; y++)
                {
                    for (int z = 0; z < NumberOfSides; z++)
                    {
                        if (direction == DIRECTION.RIGHT)
                        {
                            if (directionIsPositive && x > slice || !directionIsPositive && x < slice )
                            {
                                // Only blocks strictly past the slice on the chosen side move; the
                                // slice itself and the other side stay put.
                                listCubes[nProcessed].position = listTInfos[nProcessed].pos;
                                listCubes[nProcessed].rotation = listTInfos[nProcessed].rot;
                                // turningCurve maps progress from 0 to 1 to a turn fraction, which
                                // is scaled to 90 degrees.
                                listCubes[nProcessed].RotateAround(cubeCenter, Vector3.right, turningCurve.Evaluate(angle) * 90.0f);
                            }
                        }
                        else if (direction == DIRECTION.UP)
                        {
                            if (directionIsPositive && y > slice || !directionIsPositive && y < slice)
                            {
                                listCubes[nProcessed].position = listTInfos[nProcessed].pos;
                                listCubes[nProcessed].rotation = listTInfos[nProcessed].rot;
                                listCubes[nProcessed].RotateAround(cubeCenter, Vector3.up, turningCurve.Evaluate(angle) * 90.0f);
                            }
                        }
                        else
                        {
                            if (directionIsPositive && z > slice || !directionIsPositive && z < slice)
                            {
                                listCubes[nProcessed].position = listTInfos[nProcessed].pos;
                                listCubes[nProcessed].rotation = listTInfos[nProcessed].rot;
                                listCubes[nProcessed].RotateAround(cubeCenter, Vector3.forward, turningCurve.Evaluate(angle) * 90.0f);
                            }
                        }
                        nProcessed++;
                    }
                }
            }
        }
        // Turn is done, now round the positions again but reverse elementScale
        foreach (Transform t in listCubes)
        {
            // Rounding to whole degrees and grid cells removes float drift, so later turns still
            // land on the grid.
            Vector3 newRot = t.rotation.eulerAngles;
            newRot = new Vector3(Mathf.Round(newRot.x), Mathf.Round(newRot.y), Mathf.Round(newRot.z));
            t.rotation = Quaternion.Euler(newRot);
            Vector3 oldPos = t.position / elementScale;
            t.position = new Vector3(Mathf.Round(oldPos.x), Mathf.Round(oldPos.y), Mathf.Round(oldPos.z)) * elementScale;
            // The block's new cell gives its slot; for example, cell (2, 0, 1) with N = 3 goes to
            // 2*9 + 0*3 + 1 = 19. Blocks that did not move round back to their own slot.
            int newIndex = (int)(Mathf.Round(oldPos.x) * (NumberOfSides * NumberOfSides) + Mathf.Round(oldPos.y) * NumberOfSides + Mathf.Round(oldPos.z));
            listCubesTmp[newIndex] = t;
        }
        // copy the entire tmp array into the current array
        listCubes.Clear();
        // listCubes is again ordered by cell for the next turn.
        listCubes.AddRange(listCubesTmp);
        isTurning = false;
    }
    // Update is called once per frame
    void Update ()
    {
        // Same cell-offset computation as in ChangeCubes.
        float xPos = player.position.x / elementScale;
        float yPos = player.position.y / elementScale;
        float zPos = player.position.z / elementScale;
        // round these
        float xIndex = Mathf.Round(xPos);
        float yIndex = Mathf.Round(yPos);
        float zIndex = Mathf.Round(zPos);
        // what is the diff to the cube?
        float xDiff = xPos - xIndex;
        float yDiff = yPos - yIndex;
        float zDiff = zPos - zIndex;
        float threshold = 0.18f;
        // Gravity is off while the player is within 0.18 cells of a cell center in both x and z,
        // whatever y is. For example, x = 41.5 with scale 10 gives an offset of 0.15.
        if (Mathf.Abs(xDiff) < threshold && Mathf.Abs(zDiff) < threshold)
        {
            if (!isFloating)
            {
                audioSourceTech.PlayOneShot(GravityLost);
                Physics.gravity = Vector3.zero;
                isFloating = true;
                // Define Flag in PlayerController that Physics.gravity is not set!
                firstPersonController.externalUngroundingFlag = true;
            }
        }
        else
        {
            if (isFloating)
            {
                // Set Gravity for this level
                audioSourceTech.PlayOneShot(GravityOn);
                // Restores the level's gravity when the player leaves the zone.
                Physics.gravity = isGravityChanged ? changedGravity : normalGravity;
                isFloating = false;
                firstPersonController.externalUngroundingFlag = false;
            }
        }
        // isTurning blocks a new turn until ChangeCubes finishes.
        if (Input.GetKeyDown(KeyCode.K) && !isTurning)
        {
            isTurning = true;
            audioSourceTech.PlayOneShot(Swoosh);
            StartCoroutine(ChangeCubes());
        }
    }
}
