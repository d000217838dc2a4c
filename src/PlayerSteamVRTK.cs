/*
 * Keeps per-hand touchpad state and hover locks for the two hand alias transforms and finds the
 * camera rig, so other components can query them by passing a hand transform. Update keeps trying
 * until it can attach touchpad handlers on both hands. Those handlers set the Down flags and latch
 * the Pressed and Released flags until ResetButtonValues clears them. A coroutine started in Start
 * fills cameraRig once the rig alias is found under a suitable parent, and FeetPosGuess depends on
 * that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRTK;
using Valve.VR.InteractionSystem;

/// <summary>
/// This Script holds basic Information for other Scripts to access. Which players are in VR mode, what is their position etc.
/// </summary>
public class PlayerSteamVRTK : MonoBehaviour
{
    public Transform cameraRigAlias; //INPUT Only. Remember that the cameraRigAlias is somewhere inside the cameraRig and leads to the right one.
    [HideInInspector]
    public Transform cameraRig; //OUTPUT 
    public Transform hmdAlias;
    public Transform leftHandAlias;
    public Transform rightHandAlias;

    // ist braucht ihr nicht ist nur wichtig für mich
    public bool leftHandButtonPressed;
    public bool rightHandButtonPressed;
    /// <summary>
    /// Follow the touchpad: true from a press event until the matching release event;
    /// ResetButtonValues does not touch them.
    /// </summary>
    public bool leftHandButtonDown;
    public bool rightHandButtonDown;
    public bool leftHandButtonReleased;
    public bool rightHandButtonReleased;
    private bool hoverLockedLeft = false;
    private Interactable hoveringInteractableLeft;
    private bool hoverLockedRight = false;
    private Interactable hoveringInteractableRight;

    /// <summary>
    /// Becomes true once all four handlers are attached, and then stops Update from attaching them
    /// again.
    /// </summary>
    private bool subscribedEvents;
    private void Start()
    {
        StartCoroutine(GetCameraRigByAlias());
    }

    private void Update()
    {
        if (!subscribedEvents)
        {
            // Retried each frame until every hand has VRTK_ControllerEvents; a
            // NullReferenceException means not yet, so try again. Nothing is subscribed before
            // the right hand has them too, so the left hand is not subscribed twice.
            try
            {
                if (rightHandAlias.GetComponentInChildren<VRTK_ControllerEvents>() == null)
                    return;
                leftHandAlias.GetComponentInChildren<VRTK_ControllerEvents>().TouchpadPressed += new ControllerInteractionEventHandler(PlayerSteamVRTK_TouchpadPressedLeft);
                leftHandAlias.GetComponentInChildren<VRTK_ControllerEvents>().TouchpadReleased += new ControllerInteractionEventHandler(PlayerSteamVRTK_TouchpadReleasedLeft);
                rightHandAlias.GetComponentInChildren<VRTK_ControllerEvents>().TouchpadPressed += new ControllerInteractionEventHandler(PlayerSteamVRTK_TouchpadPressedRight);
                rightHandAlias.GetComponentInChildren<VRTK_ControllerEvents>().TouchpadReleased += new ControllerInteractionEventHandler(PlayerSteamVRTK_TouchpadReleasedRight);
                subscribedEvents = true;
            }
            catch (System.NullReferenceException)
            {
            }
        }
    }

    /// <summary>
    /// Checks only the direct parent of the alias, once per frame, and compares case-insensitively:
    /// a parent named "[CameraRig]" passes because its lowercased name contains "rig". If no such
    /// parent ever appears, the loop keeps running and cameraRig stays null.
    /// </summary>
    IEnumerator GetCameraRigByAlias()
    {
        while (true)
        {
            if (cameraRigAlias.parent != null && cameraRigAlias.parent.name.ToLower().Contains("rig"))
                break;
            yield return null;
        }
        Debug.Log("Found CameraRig: " + cameraRigAlias.parent);
        cameraRig = cameraRigAlias.parent;
    }

    private void PlayerSteamVRTK_TouchpadReleasedRight(object sender, ControllerInteractionEventArgs e)
    {
        rightHandButtonDown = false;
        rightHandButtonReleased = true;
    }

    private void PlayerSteamVRTK_TouchpadPressedRight(object sender, ControllerInteractionEventArgs e)
    {
        rightHandButtonDown = true;
        rightHandButtonPressed = true;
    }

    private void PlayerSteamVRTK_TouchpadReleasedLeft(object sender, ControllerInteractionEventArgs e)
    {
        leftHandButtonDown = false;
        leftHandButtonReleased = true;
    }

    private void PlayerSteamVRTK_TouchpadPressedLeft(object sender, ControllerInteractionEventArgs e)
    {
        Debug.Log("ButtonTwoPressed");
        leftHandButtonDown = true;
        leftHandButtonPressed = true;
    }

    /// <summary>
    /// Clears only the latched Pressed and Released flags of both hands; the Down flags keep
    /// following the touchpad. Until this is called, a single press keeps ButtonPressed returning
    /// true.
    /// </summary>
    public void ResetButtonValues()
    {
        leftHandButtonPressed = false;
        leftHandButtonReleased = false;
        rightHandButtonPressed = false;
        rightHandButtonReleased = false;
    }

    /// <summary>
    /// Hands are matched by reference against the alias transforms, and any other transform gives
    /// false. The other per-hand queries below follow the same pattern.
    /// </summary>
    public bool ButtonDown(Transform hand)
    {
        if (hand == leftHandAlias) return leftHandButtonDown;
        if (hand == rightHandAlias) return rightHandButtonDown;
        return false;
    }

    /// <summary>
    /// Gets the Feet Position of the Player
    /// </summary>
    public Vector3 FeetPosGuess()
    {
        // Takes x and z from the headset and y from the rig: a head at (1, 1.7, 2) with the rig at
        // height 0 gives (1, 0, 2).
        Vector3 headPosition = hmdAlias.position;
        return new Vector3(headPosition.x, cameraRig.position.y, hmdAlias.position.z);
    }

    public void HoverLock(Interactable interactable, Transform hand)
    {
        if (hand == leftHandAlias)
        {
            hoverLockedLeft = true;
            hoveringInteractableLeft = interactable;
        }
        if (hand == rightHandAlias)
        {
            hoverLockedRight = true;
            hoveringInteractableRight = interactable;
        }
    }

    /// <summary>
    /// Unlocks only if the given interactable is the one locked for that hand, so an unlock from a
    /// different interactable is ignored. The stored interactable is not cleared, so
    /// HoveringInteractable still returns it afterwards.
    /// </summary>
    public void HoverUnlock(Interactable interactable, Transform hand)
    {
        if (hand == leftHandAlias && hoveringInteractableLeft == interactable)
        {
            hoverLockedLeft = false;
        }
        if (hand == rightHandAlias && hoveringInteractableRight == interactable)
        {
            hoverLockedRight = false;
        }
    }

    public bool HoverLocked(Transform hand)
    {
        if (hand == leftHandAlias) return hoverLockedLeft;
        if (hand == rightHandAlias) return hoverLockedRight;
        return false;
    }

    public Interactable HoveringInteractable(Transform hand)
    {
        if (hand == leftHandAlias) return hoveringInteractableLeft;
        if (hand == rightHandAlias) return hoveringInteractableRight;
        return null;
    }

    public SteamVR_Controller.Device Controller(Transform hand)
    {
        // Walks up from the hand alias to the nearest SteamVR_TrackedObject and uses its device
        // index to fetch the SteamVR input device.
        if (hand == leftHandAlias) return SteamVR_Controller.Input((int)leftHandAlias.GetComponentInParent<SteamVR_TrackedObject>().index);
        if (hand == rightHandAlias) return SteamVR_Controller.Input((int)rightHandAlias.GetComponentInParent<SteamVR_TrackedObject>().index);

        return null;
    }

    public bool ButtonReleased(Transform hand)
    {
        if (hand == leftHandAlias) return leftHandButtonReleased;
        if (hand == rightHandAlias) return rightHandButtonReleased;
        return false;
    }

    public bool ButtonPressed(Transform hand)
    {
        if (hand == leftHandAlias) return leftHandButtonPressed;
        if (hand == rightHandAlias) return rightHandButtonPressed;
        return false;
    }
}
