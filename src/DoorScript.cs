/*
 * Slides two door panels apart and back when the player, standing inside this object's trigger,
 * presses F while a ray from RayCastSource hits an object tagged "Door". The trigger callbacks
 * keep canOpenDoor current, Update checks the key and the ray, and DoDoorOpening runs the whole
 * open, hold and close cycle. bIsDoorOpen stays set for the full cycle, so presses are ignored
 * until the doors have closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoorScript : MonoBehaviour
{

    public Transform LeftDoor;
    public Transform RightDoor;
    public Transform RayCastSource;
    public LayerMask mask;
    public AnimationCurve doorCurve;

    private bool canOpenDoor;
    private bool bIsDoorOpen;

    private AudioSource audioSource;


    // Start is called before the first frame update
    void Start()
    {
        
        audioSource = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            canOpenDoor = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            canOpenDoor = false;
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        {


            if(canOpenDoor && !bIsDoorOpen && Input.GetKeyDown(KeyCode.F))
            {
                RaycastHit hit;

                if(Physics.Raycast(RayCastSource.position,RayCastSource.forward, out hit, 20, mask))
                {
                    if(hit.collider.gameObject.tag == "Door")
                    {
                        Debug.Log("Yip");
                        StartCoroutine(DoDoorOpening());
                        // Starts the cycle on the hit door's own DoorScript too, so its panels
                        // move as well.
                        StartCoroutine(hit.collider.gameObject.GetComponent<DoorScript>().DoDoorOpening());


                    }
                }
            }


        }           

    }

    public IEnumerator DoDoorOpening()
    {
        bIsDoorOpen = true;
        Vector3 LeftDoorPos = LeftDoor.localPosition;
        Vector3 RightDoorPos = RightDoor.localPosition;
        float openDist = 2.0f;
        int nFrames = 300;

        // Each frame moves the panels by 2/300, about 0.0067 units, so opening takes about 300
        // frames.
        for (float i = 0; i <= openDist; i += openDist / nFrames)
        {
            LeftDoor.localPosition = LeftDoorPos + Vector3.right * i;
            RightDoor.localPosition = RightDoorPos - Vector3.right * i;
            yield return null;
        }

        yield return new WaitForSeconds(5.0f);

        for (float i = 0; i <= openDist; i += openDist / nFrames)
        {
            LeftDoor.localPosition = LeftDoorPos + Vector3.right * (openDist - i);
            RightDoor.localPosition = RightDoorPos - Vector3.right * (openDist - i);
            yield return null;
        }

        // Restores the recorded start positions, since summed float steps may leave a tiny offset.
        LeftDoor.localPosition = LeftDoorPos;
        RightDoor.localPosition = RightDoorPos;

        bIsDoorOpen = false;

    }
}
