using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson;

// The player's first-person controller; CreateWorld tells it when gravity is switched off.
public class FirstPersonController_GravityCanChange : MonoBehaviour
{
    // Set while Physics.gravity is off, so the controller does not treat the player as grounded.
    public bool externalUngroundingFlag;
}
