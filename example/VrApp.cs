/*
 * Builds a VR scene entirely in code and plays a short session in it. VrScene.Build creates a
 * camera rig with a head and two tracked controllers carrying VRTK aliases, a finger with a
 * fingertip trigger on the right hand, and a tablet with three stacked trigger boxes and a canvas
 * on the left hand. It also adds an operator display and three rooms of floor triggers.
 * VrApp.Register installs Build as scene 0 and loads it, which fills VrApp.Scene. Run then moves
 * the right controller and fires controller events through VrScene's input methods, logging how
 * the player, tablet, pointer, UI switching and floor selection respond.
 */
using System.Collections.Generic;
using System.Linq;
using de.garneno.EB.Standalone.UII.FloorSelection;
using UII;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using VRTK;

namespace Example;

/// <summary>The VR app's scene as Unity would hold it; the fields are what the host drives and reads.</summary>
public class VrScene
{
    public PlayerSteamVRTK Player;
    public Transform Rig, Head, LeftCtl, RightCtl, LeftHand, RightHand, FingerRoot, Bone, Tip, Tablet, ScreenParent;
    public VRTK_ControllerEvents LeftEvents, RightEvents;
    public TabletTouchEvents Touch; public VRTK_Pointer Pointer; public ChangeColor Swatch; public MaterialPage Page;
    public Button TakeVr, TakeScreen; public SwitchUI Switch; public ActivateSecondDisplay Operator;
    public Canvas Canvas; public CanvasGroup Handle; public FloorSelector Selector;
    /// <summary>
    /// Cursor and Tracer are not created by Build, so they are searched by name on each read
    /// instead of being kept in fields.
    /// </summary>
    public Transform Cursor => Find("Cursor");
    public Transform Tracer => Find("Tracer");

    /// <summary>
    /// Scans every Transform and returns the first whose name ends with the text, or null if there
    /// is none; a missing object only shows up when its position is read.
    /// </summary>
    static Transform Find(string end) => System.Array.Find(Object.FindObjectsOfType<Transform>(), t => t.name.EndsWith(end));

    /// <summary>
    /// The RectTransform is added before parenting so UI objects have one. SetParent with false
    /// keeps pos as a local position, and a null parent leaves the object at the scene root.
    /// </summary>
    public static GameObject O(string name, Transform parent, Vector3 pos = default, bool ui = false)
    {
        var go = new GameObject(name);
        if (ui) go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        return go;
    }

    /// <summary>
    /// The layer is set on the whole GameObject, so every component on it shares that layer.
    /// </summary>
    static T Trigger<T>(GameObject go, int layer) where T : Collider
    {
        var c = go.AddComponent<T>();
        c.isTrigger = true; go.layer = layer;
        return c;
    }

    /// <summary>Scene 0: SteamVR's rig (head, hands with VRTK aliases), tablet in the left hand, finger in the right.</summary>
    public static VrScene Build()
    {
        var s = new VrScene();
        // Layer 8 is named TouchCollider here; the tablet's boxes are put on it below.
        LayerMask.StandInSetLayerName(8, "TouchCollider");
        s.Rig = O("[CameraRig]", null).transform;
        s.Head = O("Camera (head)", s.Rig, new Vector3(0.1f, 1.7f, -0.1f)).transform;
        s.Head.gameObject.AddComponent<Camera>();
        // The controller stands at height 1.2 with its SteamVR index taken from device. The VRTK
        // events sit on a child alias, which is what the player's hand aliases point at.
        VRTK_ControllerEvents Hand(string side, float x, float z, int device, out Transform ctl, out Transform alias)
        {
            ctl = O($"Controller ({side})", s.Rig, new Vector3(x, 1.2f, z)).transform;
            ctl.gameObject.AddComponent<SteamVR_TrackedObject>().index = (SteamVR_TrackedObject.EIndex)device;
            alias = O(side + "ControllerAlias", ctl).transform;
            return alias.gameObject.AddComponent<VRTK_ControllerEvents>();
        }
        s.LeftEvents = Hand("left", -0.2f, 0.4f, 1, out s.LeftCtl, out s.LeftHand);
        s.RightEvents = Hand("right", 0.2f, 0.2f, 2, out s.RightCtl, out s.RightHand);
        O("HideController", s.RightCtl).AddComponent<HideController>();
        s.Player = O("[Player]", null).AddComponent<PlayerSteamVRTK>();
        s.Player.cameraRigAlias = O("PlayAreaAlias", s.Rig).transform; s.Player.hmdAlias = s.Head;
        s.Player.leftHandAlias = s.LeftHand; s.Player.rightHandAlias = s.RightHand;

        // The finger: root (with the floor selector's tall trigger box), bone (0.05 long, up = +z), fingertip.
        var finger = O("Tablerider-Finger", s.RightHand, new Vector3(-0.2f, 0, 0));
        // With the right controller unrotated at x 0.2, the finger's -0.2 offset puts the finger
        // at world x 0, the same x as the tablet.
        s.FingerRoot = O("FingerRoot", finger.transform).transform;
        // The box is 4 tall around the root at height 1.2, so it reaches from -0.8 to 3.2 and
        // overlaps the room volumes, which run from height 0 to 3.
        Trigger<BoxCollider>(s.FingerRoot.gameObject, 2).size = new Vector3(0.1f, 4, 0.1f);
        s.Selector = s.FingerRoot.gameObject.AddComponent<FloorSelector>();
        s.Bone = O("Finger", finger.transform, new Vector3(0, 0, 0.05f)).transform;
        s.Bone.localScale = new Vector3(0.01f, 0.05f, 0.01f); s.Bone.localRotation = Quaternion.Euler(90, 0, 0);
        // The tip's local z of 0.1 puts it at world z 0.3 while the controller is at its start,
        // short of the hover box, which begins at 0.41.
        s.Tip = O("TouchCollider (Fingertip)", finger.transform, new Vector3(0, 0, 0.1f)).transform;
        s.Tip.localScale = Vector3.one * 0.01f;
        Trigger<SphereCollider>(s.Tip.gameObject, 2);
        s.Touch = s.Tip.gameObject.AddComponent<TabletTouchEvents>();
        var laser = O("PointerLaser", s.RightHand);
        var r = laser.AddComponent<Tablet_StrightPointRenderer>();
        // The raycast is given the finger object and set as the renderer's custom raycast; the
        // renderer is then handed to the pointer.
        var ray = laser.AddComponent<TabletRaycast>(); ray.finger = finger; r.customRaycast = ray;
        (s.Pointer = laser.AddComponent<VRTK_Pointer>()).pointerRenderer = r;

        // The tablet: hover z 0.41-0.49, click 0.49-0.51, backward 0.51-0.57 (world), on layer TouchCollider.
        s.Tablet = O("Tablet", s.LeftHand, new Vector3(0.2f, 0, 0.1f)).transform;
        // With the left hand at (-0.2, 1.2, 0.4), the tablet's origin lands at world (0, 1.2,
        // 0.5). Each box is centred at 0.5 + z with the given depth; Hover, for example, is
        // centred at 0.45 and spans 0.41 to 0.49.
        foreach (var (name, z, depth) in new[] { ("HoverCollider", -0.05f, 0.08f), ("ClickCollider", 0f, 0.02f), ("BackwardCollider", 0.04f, 0.06f) })
            Trigger<BoxCollider>(O(name, s.Tablet, new Vector3(0, 0, z)), 8).size = new Vector3(0.3f, 0.2f, depth);
        var canvas = O("TabletCanvas", s.Tablet, default, true);
        s.Canvas = canvas.AddComponent<Canvas>();
        canvas.AddComponent<VRTK_UICanvas>(); canvas.AddComponent<CanvasScaler>();
        var button = O("ColorButton", canvas.transform, default, true).AddComponent<Button>();
        button.gameObject.AddComponent<Image>();
        (s.Swatch = button.gameObject.AddComponent<ChangeColor>()).events = s.Touch;
        // Both handlers are on one onClick, so each click runs the short-click handler and then
        // the long-click one.
        button.onClick.AddListener(s.Swatch.ChangeColorRand_shortClick);
        button.onClick.AddListener(s.Swatch.ChangeColorRand_longClick);
        // VRTK's UI pointer: a trigger click with the cursor on the tablet clicks the button under it.
        s.RightEvents.TriggerClicked += (o, e) => button.onClick.Invoke();
        s.Page = O("MaterialPage", canvas.transform, default, true).AddComponent<MaterialPage>();
        // Two items per page, so the third of the three items added in VrApp.Run falls past the
        // first page.
        s.Page.itemsPerPage = 2;
        s.Handle = O("TabSliderHandle", canvas.transform, default, true).AddComponent<CanvasGroup>();

        // The operator display (second monitor or console) with its take-control buttons; the screen UI parent.
        var op = s.Operator = O("OperatorDisplay", null).AddComponent<ActivateSecondDisplay>();
        op.useSecondScreen = true;
        op.secondScreenCamera = O("SecondScreenCamera", op.transform).AddComponent<Camera>();
        Canvas C(string n) => O(n, op.transform, default, true).AddComponent<Canvas>();
        op.secondScreenBackgroundCanvas = C("Background");
        op.infoScreenCanvas = new[] { C("InfoScreen") };
        // Each assignment sets the display's canvas field and yields the canvas, whose object then
        // gets the button: TakeVr sits on ReleaseControl and TakeScreen on TakeoverControl.
        s.TakeVr = (op.releaseControllCanvas = C("ReleaseControl")).gameObject.AddComponent<Button>();
        s.TakeScreen = (op.takeoverControllCanvas = C("TakeoverControl")).gameObject.AddComponent<Button>();
        s.ScreenParent = O("ScreenUI", null, default, true).transform;
        var sw = s.Switch = canvas.AddComponent<SwitchUI>();
        sw.secondScreenController = op; sw.vrParent = s.Tablet; sw.screenParent = s.ScreenParent;
        sw.vrTakeControllCanvas = s.TakeVr.gameObject; sw.screenTakeControllCanvas = s.TakeScreen.gameObject;
        // At 0.001 scale the 300 by 200 canvas measures 0.3 by 0.2 in the world, the same face as
        // the tablet's trigger boxes.
        sw.vrScale = Vector3.one * 0.001f; sw.vrWidthHeight = new Vector2(300, 200);
        // Run logs this one handle's alpha after each switch.
        sw.tabSliderHandles = new List<CanvasGroup> { s.Handle }; sw.tabSlider = new List<CanvasGroup>();
        s.TakeVr.onClick.AddListener(sw.SwitchUIToVR);
        s.TakeScreen.onClick.AddListener(sw.SwitchUIToScreen);

        var scale = O("XRSettings", null).AddComponent<VRStandardAssets.Examples.ExampleRenderScale>();
        scale.gameObject.AddComponent<NAMESPACE.DeactivateVR>();
        // GetField returns null if no field of that name exists, and SetValue then throws.
        scale.GetType().GetField("m_RenderScale", (System.Reflection.BindingFlags)36).SetValue(scale, 1.4f); // [SerializeField] private

        // Rooms at x -4, 0, 4, z 1-5; each room volume a FloorCollider trigger; room 1 has two (z 1-3, 3-5).
        for (int i = 0; i < 3; i++)
        {
            var floor = O("Floor " + i, null, new Vector3((i - 1) * 4, 0, 3));
            floor.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            floor.AddComponent<de.garneno.EB.Universal.PSM.PatternShaderManager>();
            for (int k = 0; k < (i == 1 ? 2 : 1); k++)
            {
                var vol = O("FloorCollider", floor.transform, new Vector3(0, 1.5f, i == 1 ? k * 2 - 1 : 0));
                // Width 5 gives room 1 the span x -2.5 to 2.5, and width 4 gives rooms 0 and 2 the
                // spans -6 to -2 and 2 to 6, so room 1 overlaps each neighbour by 0.5. Every
                // volume runs from height 0 to 3.
                Trigger<BoxCollider>(vol, 2).size = new Vector3(i == 1 ? 5 : 4, 3, i == 1 ? 2 : 4);
                // Each volume points at its floor object, which carries the material and the
                // PatternShaderManager.
                vol.AddComponent<FloorCollider>().middle = floor.transform;
            }
        }
        return s;
    }

    // Host input: VRTK's events for a touchpad press or release; the right hand moved (fingertip to world z, or placed).
    public void Touchpad(bool left, bool down)
    {
        var e = left ? LeftEvents : RightEvents;
        // The pressed flag is set before the event fires, so handlers that read it see the new
        // state; one frame then runs.
        e.touchpadPressed = down;
        if (down) e.OnTouchpadPressed(default); else e.OnTouchpadReleased(default);
        EngineHost.Frame();
    }

    public void TipTo(float z, int frames = 1)
    {
        // Only the z difference is applied and the rotation is kept, so the tip lands exactly at
        // world z while x and y stay put. TipTo(0.5) from the start moves the controller from z
        // 0.2 to 0.4.
        RightCtl.position += new Vector3(0, 0, z - Tip.position.z);
        EngineHost.Frames(frames);
    }

    public void HandTo(float x, float z, float yaw)
    {
        // Height is fixed at 1.2 and yaw replaces the rotation, so the finger's sideways 0.2
        // offset turns with it. At yaw 0, HandTo(0, 2, 0) puts the finger root at (-0.2, 1.2, 2),
        // inside room 1's first volume.
        RightCtl.position = new Vector3(x, 1.2f, z);
        RightCtl.rotation = Quaternion.Euler(0, yaw, 0);
        EngineHost.Frames(2);
    }
}

public static class VrApp
{
    /// <summary>
    /// Assigned by the scene 0 builder when Register loads the scene; null before that.
    /// </summary>
    public static VrScene Scene;

    public static void Register(int displays = 2)
    {
        // Run reads Display.displays[1], which needs at least the default of two displays.
        Display.StandInSetDisplayCount(displays);
        // The builder runs when scene 0 loads, and that is when Scene is assigned.
        EngineHost.RegisterScene(0, "VR", () => Scene = VrScene.Build());
        SceneManager.LoadScene(0);
        EngineHost.Frames(2);
    }

    public static void Run(string device)
    {
        // Reset with the VR device path comes before Register, which builds the scene.
        EngineHost.Reset(device);
        Register();
        var s = Scene; var p = s.Player;
        Debug.Log($"XR showDeviceView {XRSettings.showDeviceView}, render scale {XRSettings.eyeTextureResolutionScale}; operator display {s.Operator.operatorScreenId} active {Display.displays[1].active}");
        s.Touchpad(true, true);
        // Both reads are taken while the touchpad is held, because releasing it changes them.
        var pressed = (p.ButtonDown(s.LeftHand), p.ButtonPressed(s.LeftHand));
        s.Touchpad(true, false);
        Debug.Log($"Left touchpad (down, pressed) {pressed}; released: down {p.ButtonDown(s.LeftHand)} released {p.ButtonReleased(s.LeftHand)}");
        var a = s.Rig.gameObject.AddComponent<Valve.VR.InteractionSystem.Interactable>();
        // Locks with a, unlocks with null, then reads the lock. This shows whether an unlock from
        // another interactable releases a's lock; a then unlocks its own.
        p.HoverLock(a, s.RightHand); p.HoverUnlock(null, s.RightHand);
        var locked = p.HoverLocked(s.RightHand);
        p.HoverUnlock(a, s.RightHand);
        Debug.Log($"Hover lock after another's unlock {locked}, own {p.HoverLocked(s.RightHand)}; feet {p.FeetPosGuess()}; devices {p.Controller(s.LeftHand).index} {p.Controller(s.RightHand).index}");

        s.Pointer.Toggle(true);
        // These handlers are added after Build's click handler, so on a trigger click the button
        // is invoked before this line is logged.
        s.RightEvents.TriggerClicked += (o, e) => Debug.Log("Trigger clicked");
        s.RightEvents.TriggerReleased += (o, e) => Debug.Log("Trigger released");
        var pulses = VRTK_ControllerHaptics.SentPulses;
        // 0.45 is in the hover box, 0.5 in click and 0.53 in backward, then back through hover and
        // out to 0.3, short of every box.
        foreach (var z in new[] { 0.45f, 0.5f, 0.53f, 0.45f, 0.3f })
        {
            s.TipTo(z);
            Debug.Log($"Fingertip z {z}: triggerClicked {s.RightEvents.triggerClicked}, tracer {s.Tracer.position}, cursor {s.Cursor.position}, pulses {pulses.Count}");
        }
        EngineHost.Frames(30);
        var img = s.Swatch.GetComponent<Image>();
        Debug.Log($"Short click: colour {img.color}");
        // The first hold lasts just over longClickTime and the second half a second; each is
        // sampled at half its length and at its end.
        foreach (var hold in new[] { s.Swatch.longClickTime + 0.1f, 0.5f })
        {
            var (before, t) = (img.color, s.Touch);
            s.TipTo(0.45f); s.TipTo(0.5f);
            // The fingertip's clickedSince is compared with half the hold and then with the whole
            // hold, each wait capped at 500 frames; a hold of 0.5 is sampled at 0.25.
            EngineHost.FramesUntil(() => t.clickedSince > hold / 2, 500);
            var mid = img.color;
            EngineHost.FramesUntil(() => t.clickedSince > hold, 500);
            // Leaves through the hover box as it came in; 30 frames pass before the colour after
            // release is read.
            s.TipTo(0.45f); s.TipTo(0.3f, 30);
            // Counts only the sent haptic pulses of strength 1.
            Debug.Log($"Pressed {hold:0.0} s: colour {before}, at half {mid}, after {img.color}; full pulses {pulses.FindAll(q => q.strength == 1).Count}");
        }

        // The renderer is added under the right controller, which has carried HideController since
        // Build, and is read after one frame.
        var model = VrScene.O("Model", s.RightCtl).AddComponent<MeshRenderer>();
        EngineHost.Frame();
        // AddItem's three results are joined for the log; ClearPage then empties the page, and
        // materials.Count shows what remains.
        var adds = string.Join(" ", new[] { 0, 1, 2 }.Select(i => s.Page.AddItem(i, new GameObject("Tile", typeof(RectTransform)))));
        s.Page.ClearPage();
        Debug.Log($"Controller model renderer enabled: {model.enabled}; material page adds {adds}, after ClearPage {s.Page.materials.Count}");
        // Screen first, then VR; after each switch the canvas's parent, render mode, target
        // display and handle alpha are logged.
        foreach (var b in new[] { s.TakeScreen, s.TakeVr })
        {
            b.onClick.Invoke();
            Debug.Log($"Tablet UI under {s.Canvas.transform.parent.name}: {s.Canvas.renderMode} on display {s.Canvas.targetDisplay}, handle alpha {s.Handle.alpha}");
        }

        s.Selector.FloorChanged += (o, e) => Debug.Log("Floor changed to " + e.ActiveManager.name);
        // With yaw 90 or -90 the finger offset turns into z, so the root keeps the hand's x. At x
        // 2.4 the 0.1-wide root box spans 2.35 to 2.45, inside room 1 and room 2; at x -2.4 it is
        // inside rooms 0 and 1. z 0.2 is before every room, and z 3 is where room 1's two volumes
        // meet.
        foreach (var (x, z, yaw) in new[] { (0f, 0.2f, 0f), (0f, 2f, 0f), (0f, 3f, 0f), (2.4f, 2f, 90f), (2.4f, 2f, -90f), (-2.4f, 2f, -90f) })
        {
            s.HandTo(x, z, yaw);
            Debug.Log($"Hand at x {x} z {z} yaw {yaw}: touching {s.Selector.activeFloors.Count}, selected {s.Selector.Selected?.name}");
        }
    }

}
