/*
 * Drives the VR app on the example scene and checks the components it wires up. The constructor
 * calls Load for two displays, which presets the XR settings, registers the app, keeps the
 * registered scene in S and clears the recorded haptic pulses. Each test then moves hands,
 * fingertip or touchpads through VrScene helpers, advances frames with EngineHost, and asserts on
 * the resulting state, events and pulses.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Valve.VR.InteractionSystem;
using VRTK;
using Xunit;

/// <summary>The VR app's jobs on the example's scene (example/VrApp.cs), driven as the host drives it there.</summary>
public class VrTests : EngineTest
{
    VrScene S;

    /// <summary>
    /// xUnit builds a new instance for every test, so this registration runs before each one.
    /// </summary>
    public VrTests() { Load(2); }

    void Load(int displays)
    {
        // These values are the opposite of what registration applies, so the switch-UI test can
        // see that registering overrode them to false and 1.4.
        XRSettings.showDeviceView = true; XRSettings.eyeTextureResolutionScale = 1;
        VrApp.Register(displays);
        S = VrApp.Scene;
        // SentPulses is static and shared, so clearing it lets each test count only its own
        // pulses.
        VRTK_ControllerHaptics.SentPulses.Clear();
    }

    [Fact]
    public void PlayerFindsRigAndFollowsTouchpadsHoverLocksAndDevices()
    {
        var p = S.Player;
        Assert.Same(S.Rig, p.cameraRig);
        S.Touchpad(false, true);
        Assert.True(p.ButtonDown(S.RightHand) && p.ButtonPressed(S.RightHand) && !p.ButtonDown(S.LeftHand));
        S.Touchpad(false, false);
        // Pressed stays latched after the release and is only cleared by ResetButtonValues.
        Assert.True(!p.ButtonDown(S.RightHand) && p.ButtonReleased(S.RightHand) && p.ButtonPressed(S.RightHand));
        p.ResetButtonValues();
        Assert.False(p.ButtonPressed(S.RightHand) || p.ButtonReleased(S.RightHand));

        var (a, b) = (S.Rig.gameObject.AddComponent<Interactable>(), S.Head.gameObject.AddComponent<Interactable>());
        p.HoverLock(a, S.LeftHand);
        // Unlocking with a different interactable leaves the lock held by a; only unlocking a
        // clears it.
        p.HoverUnlock(b, S.LeftHand);
        Assert.True(p.HoverLocked(S.LeftHand));
        Assert.False(p.HoverLocked(S.RightHand));
        p.HoverUnlock(a, S.LeftHand);
        Assert.False(p.HoverLocked(S.LeftHand));

        S.Rig.position = new Vector3(1, 0.5f, 2);
        // A rig at (1, 0.5, 2) gives a feet guess of (1.1, 0.5, 1.9). Comparing the ToString forms
        // rounds away small float error.
        Assert.Equal(new Vector3(1.1f, 0.5f, 1.9f).ToString(), p.FeetPosGuess().ToString());
        // The left hand maps to device index 1 and the right hand to the shared Input(2)
        // controller; the head has no controller.
        Assert.Equal(1u, p.Controller(S.LeftHand).index);
        Assert.Same(SteamVR_Controller.Input(2), p.Controller(S.RightHand));
        Assert.Null(p.Controller(S.Head));
    }

    [Fact]
    public void FingerOnTabletClicksPressesAndReleasesOnceWithPulsesTracerAndCursor()
    {
        var ev = new List<string>();
        S.RightEvents.TriggerClicked += (o, e) => ev.Add("click");
        S.RightEvents.TriggerPressed += (o, e) => ev.Add("press");
        S.RightEvents.TriggerReleased += (o, e) => ev.Add("release");
        S.Pointer.Toggle(true);
        // At 0.45 the tip is only in the hover collider, so no trigger event fires yet.
        S.TipTo(0.45f);
        Assert.Empty(ev);
        Assert.Equal(0.41f, S.Cursor.position.z, 3); // the hover collider's face, hit from FingerRoot
        Assert.Equal(S.Bone.position, S.Tracer.position);
        // At 0.5 the tip enters the click collider, which sets click, press and the touch's
        // clicked state together.
        S.TipTo(0.5f);
        Assert.True(S.RightEvents.triggerClicked && S.RightEvents.triggerPressed && S.Touch.isClicked);
        S.TipTo(0.54f);
        Assert.Equal(0.49f, S.Cursor.position.z, 3); // the click face, hit from FingerRoot inside the hover collider
        // Backing out to the hover depth clears every trigger flag, even though the tip is still
        // in the hover collider.
        S.TipTo(0.45f);
        Assert.False(S.RightEvents.triggerClicked || S.RightEvents.triggerPressed || S.RightEvents.triggerHairlinePressed
            || S.RightEvents.triggerTouched || S.Touch.isClicked);
        S.TipTo(0.3f, 3);
        Assert.Equal(new[] { "click", "press", "release" }, ev);
        // Exactly one full-strength pulse and then one 0.05 pulse are sent, both to the right
        // controller.
        Assert.Equal(new[] { 1f, 0.05f }, VRTK_ControllerHaptics.SentPulses.Select(q => q.strength));
        Assert.All(VRTK_ControllerHaptics.SentPulses, q => Assert.Same(S.RightEvents.gameObject, q.controller));

        // Pulled out of the click collider sideways: released without passing the hover collider.
        S.TipTo(0.45f); S.TipTo(0.5f);
        S.RightCtl.position += Vector3.right;
        EngineHost.Frames(3);
        Assert.Equal(2, ev.Count(e => e == "release"));
    }

    [Fact]
    public void ChangeColorShortClickLongPressAndEarlyRelease()
    {
        var img = S.Swatch.GetComponent<Image>();
        // Holds of 0.5 s or longer count as long presses.
        S.Swatch.longClickTime = 0.5f;
        // Clicks, runs during once half of hold has passed, waits for the full hold, releases,
        // settles for 30 frames and returns the colour from before the click.
        Color Click(float hold, System.Action during = null)
        {
            var before = img.color;
            S.TipTo(0.45f); S.TipTo(0.5f);
            Until(() => S.Touch.clickedSince >= hold / 2);
            during?.Invoke();
            Until(() => S.Touch.clickedSince >= hold);
            S.TipTo(0.45f); S.TipTo(0.3f);
            EngineHost.Frames(30);
            return before;
        }
        Assert.NotEqual(Click(0), img.color);

        Color mid = default;
        var old = Click(0.6f, () => mid = img.color);
        Assert.NotEqual(old, img.color);
        // The colour at mid-hold differs from the final colour, so a long press keeps changing it
        // after half the hold.
        Assert.NotEqual(mid, img.color);
        int Full() => VRTK_ControllerHaptics.SentPulses.Count(q => q.strength == 1);
        Assert.Equal(3, Full()); // two clicks and the kept colour

        // A 0.3 s hold is longer than the instant click but shorter than longClickTime; it leaves
        // the colour unchanged and adds one full pulse.
        Assert.Equal(Click(0.3f), img.color);
        Assert.Equal(4, Full());
    }

    [Fact]
    public void HideControllerHidesLateModelAndMaterialPageTakesUpToItsSize()
    {
        // The model is created after registration, yet one frame is enough to disable its
        // renderer.
        var model = VrScene.O("Model", S.RightCtl);
        var r = VrScene.O("Mesh", model.transform).AddComponent<MeshRenderer>();
        EngineHost.Frame();
        Assert.False(r.enabled);

        var tiles = Enumerable.Range(0, 3).Select(i => new GameObject("Tile", typeof(RectTransform))).ToArray();
        // The page holds two items; the third AddItem returns false.
        Assert.Equal(new[] { true, true, false }, tiles.Select((t, i) => S.Page.AddItem(i, t)));
        Assert.Same(S.Page.transform, tiles[1].transform.parent);
        S.Page.ClearPage();
        Assert.Empty(S.Page.materials);
        Assert.Null(tiles[0].transform.parent);
    }

    [Fact]
    public void SwitchUIMovesCanvasAndDisplaysAndXRSettingsApply()
    {
        Assert.False(XRSettings.showDeviceView);
        Assert.Equal(1.4f, XRSettings.eyeTextureResolutionScale);
        Assert.True(Display.displays[1].active && S.Operator.secondScreenCamera.gameObject.activeSelf);
        Assert.Equal(1, S.Operator.takeoverControllCanvas.targetDisplay);
        Assert.Equal(RenderMode.WorldSpace, S.Canvas.renderMode);
        Assert.True(S.TakeScreen.gameObject.activeSelf && !S.TakeVr.gameObject.activeSelf);

        // Taking the canvas to the screen turns off VR interaction and hides the handle.
        S.TakeScreen.onClick.Invoke();
        Assert.Same(S.ScreenParent, S.Canvas.transform.parent);
        Assert.Equal((RenderMode.ScreenSpaceOverlay, 1), (S.Canvas.renderMode, S.Canvas.targetDisplay));
        Assert.False(S.Canvas.GetComponent<VRTK_UICanvas>().enabled || S.Handle.interactable || S.TakeScreen.gameObject.activeSelf);
        Assert.Equal(0, S.Handle.alpha);

        // Back in VR the canvas returns to the tablet at 0.001 scale and at the switch's stored
        // position.
        S.TakeVr.onClick.Invoke();
        Assert.Same(S.Tablet, S.Canvas.transform.parent);
        Assert.Equal((RenderMode.WorldSpace, 0), (S.Canvas.renderMode, S.Canvas.targetDisplay));
        Assert.Equal(Vector3.one * 0.001f, S.Canvas.transform.localScale);
        Assert.Equal(S.Switch.vrPosition, S.Canvas.transform.localPosition);
        Assert.True(S.Canvas.GetComponent<VRTK_UICanvas>().enabled && S.Handle.interactable);

        // Registration keeps forcing this setting off, so a frame later it is false again.
        XRSettings.showDeviceView = true;
        EngineHost.Frame();
        Assert.False(XRSettings.showDeviceView);

        // With one display the operator stays on screen 0 and the canvas targets display 0.
        EngineHost.Reset(DataPath);
        Load(1);
        Assert.Equal(0, S.Operator.operatorScreenId);
        Assert.False(S.Operator.secondScreenCamera.gameObject.activeSelf);
        S.TakeScreen.onClick.Invoke();
        Assert.Equal(0, S.Canvas.targetDisplay);
    }

    [Fact]
    public void FloorSelectorPicksTheTouchedFloorNearestTheLookAndRaisesOnChange()
    {
        var changed = new List<string>();
        // changed records the active manager's name at each floor switch.
        S.Selector.FloorChanged += (o, e) => changed.Add(e.ActiveManager.name);
        S.HandTo(0, 0.2f, 0);
        Assert.Null(S.Selector.Selected);
        S.HandTo(0, 2, 0);
        // Entering floor 1's second collider raises no event but adds a second active entry.
        S.HandTo(0, 3, 0); // both colliders of floor 1
        Assert.Equal(2, S.Selector.activeFloors.Count);
        S.HandTo(2.4f, 2, 90);
        // From the same position, turning the look from 90 to -90 switches from Floor 2 back to
        // Floor 1.
        S.HandTo(2.4f, 2, -90);
        S.HandTo(-2.4f, 2, -90);
        S.HandTo(0, 0.2f, 0); // touching none: the last floor stays
        Assert.Equal(new[] { "Floor 1", "Floor 2", "Floor 1", "Floor 0" }, changed);
        Assert.Equal("Floor 0", S.Selector.Selected.name);
    }
}
