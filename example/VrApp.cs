using System.Collections.Generic;
using System.Reflection;
using de.garneno.EB.Standalone.UII.FloorSelection;
using de.garneno.EB.Universal.PSM;
using UII;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using VRTK;

namespace Example
{
    /// <summary>The VR app's scene as Unity would hold it; the fields are what the host drives and reads.</summary>
    public class VrScene
    {
        public PlayerSteamVRTK Player;
        public Transform Rig, Head, LeftCtl, RightCtl, LeftHand, RightHand, FingerRoot, Bone, Tip, Tablet, ScreenParent;
        public VRTK_ControllerEvents LeftEvents, RightEvents;
        public TabletTouchEvents Touch;
        public VRTK_Pointer Pointer;
        public ChangeColor Swatch;
        public Button TakeVr, TakeScreen;
        public MaterialPage Page;
        public SwitchUI Switch;
        public ActivateSecondDisplay Operator;
        public Canvas Canvas;
        public CanvasGroup Handle;
        public FloorSelector Selector;
        public PatternShaderManager[] Floors = new PatternShaderManager[3];
        public Transform Cursor => Find("Cursor");
        public Transform Tracer => Find("Tracer");

        static Transform Find(string end) => System.Array.Find(Object.FindObjectsOfType<Transform>(), t => t.name.EndsWith(end));

        static GameObject O(string name, Transform parent, Vector3 pos = default, bool ui = false)
        {
            var go = new GameObject(name);
            if (ui) go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            return go;
        }

        static T Trigger<T>(GameObject go, int layer) where T : Collider
        {
            var c = go.AddComponent<T>();
            c.isTrigger = true; go.layer = layer;
            return c;
        }

        /// <summary>Scene 0: SteamVR's camera rig (head, controllers with VRTK script aliases), the tablet in the left
        /// hand at world z 0.5, the finger in the right hand pointing +z, the operator display, three rooms ahead.</summary>
        public static VrScene Build()
        {
            var s = new VrScene();
            LayerMask.StandInSetLayerName(8, "TouchCollider");
            s.Rig = O("[CameraRig]", null).transform;
            s.Head = O("Camera (head)", s.Rig, new Vector3(0.1f, 1.7f, -0.1f)).transform;
            s.Head.gameObject.AddComponent<Camera>();
            s.LeftCtl = O("Controller (left)", s.Rig, new Vector3(-0.2f, 1.2f, 0.4f)).transform;
            s.LeftCtl.gameObject.AddComponent<SteamVR_TrackedObject>().index = SteamVR_TrackedObject.EIndex.Device1;
            s.RightCtl = O("Controller (right)", s.Rig, new Vector3(0.2f, 1.2f, 0.2f)).transform;
            s.RightCtl.gameObject.AddComponent<SteamVR_TrackedObject>().index = SteamVR_TrackedObject.EIndex.Device2;
            s.LeftEvents = (s.LeftHand = O("LeftControllerAlias", s.LeftCtl).transform).gameObject.AddComponent<VRTK_ControllerEvents>();
            s.RightEvents = (s.RightHand = O("RightControllerAlias", s.RightCtl).transform).gameObject.AddComponent<VRTK_ControllerEvents>();
            O("HideController", s.RightCtl).AddComponent<HideController>();
            s.Player = O("[Player]", null).AddComponent<PlayerSteamVRTK>();
            s.Player.cameraRigAlias = O("PlayAreaAlias", s.Rig).transform; s.Player.hmdAlias = s.Head;
            s.Player.leftHandAlias = s.LeftHand; s.Player.rightHandAlias = s.RightHand;

            // The finger: root (with the floor selector's tall trigger box), bone (0.05 long, up = +z), fingertip.
            var finger = O("Tablerider-Finger", s.RightHand, new Vector3(-0.2f, 0, 0));
            s.FingerRoot = O("FingerRoot", finger.transform).transform;
            Trigger<BoxCollider>(s.FingerRoot.gameObject, 2).size = new Vector3(0.1f, 4, 0.1f);
            s.Selector = s.FingerRoot.gameObject.AddComponent<FloorSelector>();
            s.Bone = O("Finger", finger.transform, new Vector3(0, 0, 0.05f)).transform;
            s.Bone.localScale = new Vector3(0.01f, 0.05f, 0.01f); s.Bone.localRotation = Quaternion.Euler(90, 0, 0);
            s.Tip = O("TouchCollider (Fingertip)", finger.transform, new Vector3(0, 0, 0.1f)).transform;
            s.Tip.localScale = Vector3.one * 0.01f;
            Trigger<SphereCollider>(s.Tip.gameObject, 2);
            s.Touch = s.Tip.gameObject.AddComponent<TabletTouchEvents>();
            var laser = O("PointerLaser", s.RightHand);
            var ray = laser.AddComponent<TabletRaycast>(); ray.finger = finger;
            var renderer = laser.AddComponent<Tablet_StrightPointRenderer>(); renderer.customRaycast = ray;
            s.Pointer = laser.AddComponent<VRTK_Pointer>(); s.Pointer.pointerRenderer = renderer; s.Pointer.customOrigin = s.FingerRoot;

            // The tablet: hover z 0.41-0.49, click 0.49-0.51, backward 0.51-0.57 (world), on layer TouchCollider.
            s.Tablet = O("Tablet", s.LeftHand, new Vector3(0.2f, 0, 0.1f)).transform;
            foreach (var (name, z, depth) in new[] { ("HoverCollider", -0.05f, 0.08f), ("ClickCollider", 0f, 0.02f), ("BackwardCollider", 0.04f, 0.06f) })
                Trigger<BoxCollider>(O(name, s.Tablet, new Vector3(0, 0, z)), 8).size = new Vector3(0.3f, 0.2f, depth);
            var canvas = O("TabletCanvas", s.Tablet, default, true);
            s.Canvas = canvas.AddComponent<Canvas>();
            canvas.AddComponent<VRTK_UICanvas>(); canvas.AddComponent<CanvasScaler>();
            var swatch = O("ColorButton", canvas.transform, default, true);
            swatch.AddComponent<Image>();
            s.Swatch = swatch.AddComponent<ChangeColor>(); s.Swatch.events = s.Touch;
            var button = swatch.AddComponent<Button>();
            button.onClick.AddListener(s.Swatch.ChangeColorRand_shortClick);
            button.onClick.AddListener(s.Swatch.ChangeColorRand_longClick);
            // VRTK's UI pointer: a trigger click with the cursor on the tablet clicks the button under it.
            s.RightEvents.TriggerClicked += (o, e) => button.onClick.Invoke();
            s.Page = O("MaterialPage", canvas.transform, default, true).AddComponent<MaterialPage>();
            s.Page.itemsPerPage = 2;
            s.Handle = O("TabSliderHandle", canvas.transform, default, true).AddComponent<CanvasGroup>();

            // The operator display (second monitor or console) with its take-control buttons; the screen UI parent.
            var op = O("OperatorDisplay", null);
            s.Operator = op.AddComponent<ActivateSecondDisplay>();
            s.Operator.useSecondScreen = true;
            s.Operator.secondScreenCamera = O("SecondScreenCamera", op.transform).AddComponent<Camera>();
            Canvas C(string n) => O(n, op.transform, default, true).AddComponent<Canvas>();
            s.Operator.secondScreenBackgroundCanvas = C("Background");
            s.Operator.releaseControllCanvas = C("ReleaseControl");
            s.Operator.takeoverControllCanvas = C("TakeoverControl");
            s.Operator.infoScreenCanvas = new[] { C("InfoScreen") };
            s.TakeVr = O("VrTakeControl", s.Operator.releaseControllCanvas.transform, default, true).AddComponent<Button>();
            s.TakeScreen = O("ScreenTakeControl", s.Operator.takeoverControllCanvas.transform, default, true).AddComponent<Button>();
            s.ScreenParent = O("ScreenUI", null, default, true).transform;
            s.Switch = canvas.AddComponent<SwitchUI>();
            s.Switch.secondScreenController = s.Operator;
            s.Switch.vrParent = s.Tablet; s.Switch.screenParent = s.ScreenParent;
            s.Switch.vrTakeControllCanvas = s.TakeVr.gameObject; s.Switch.screenTakeControllCanvas = s.TakeScreen.gameObject;
            s.Switch.vrScale = Vector3.one * 0.001f; s.Switch.vrWidthHeight = new Vector2(300, 200);
            s.Switch.tabSliderHandles = new List<CanvasGroup> { s.Handle }; s.Switch.tabSlider = new List<CanvasGroup>();
            s.TakeVr.onClick.AddListener(s.Switch.SwitchUIToVR);
            s.TakeScreen.onClick.AddListener(s.Switch.SwitchUIToScreen);

            var xr = O("XRSettings", null);
            xr.AddComponent<NAMESPACE.DeactivateVR>();
            var scale = xr.AddComponent<VRStandardAssets.Examples.ExampleRenderScale>();
            scale.GetType().GetField("m_RenderScale", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scale, 1.4f);

            // Rooms at x -4, 0, 4, z 1-5; each room volume a FloorCollider trigger; room 1 has two (z 1-3, 3-5).
            for (int i = 0; i < 3; i++)
            {
                var floor = O("Floor " + i, null, new Vector3((i - 1) * 4, 0, 3));
                floor.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                s.Floors[i] = floor.AddComponent<PatternShaderManager>();
                for (int k = 0; k < (i == 1 ? 2 : 1); k++)
                {
                    var vol = O("FloorCollider", floor.transform, new Vector3(0, 1.5f, i == 1 ? k * 2 - 1 : 0));
                    Trigger<BoxCollider>(vol, 2).size = new Vector3(i == 1 ? 5 : 4, 3, i == 1 ? 2 : 4);
                    vol.AddComponent<FloorCollider>().middle = floor.transform;
                }
            }
            return s;
        }

        /// <summary>Host input: VRTK's controller events for a touchpad press or release, then a frame.</summary>
        public void Touchpad(bool left, bool down)
        {
            var e = left ? LeftEvents : RightEvents;
            e.touchpadPressed = down;
            if (down) e.OnTouchpadPressed(default); else e.OnTouchpadReleased(default);
            EngineHost.Frame();
        }

        /// <summary>Moves the right hand so the fingertip is at world z (the tablet lies across z 0.41-0.57).</summary>
        public void TipTo(float z, int frames = 1)
        {
            RightCtl.position += new Vector3(0, 0, z - Tip.position.z);
            EngineHost.Frames(frames);
        }

        public void HandTo(float x, float z, float yaw)
        {
            RightCtl.position = new Vector3(x, 1.2f, z);
            RightCtl.rotation = Quaternion.Euler(0, yaw, 0);
            EngineHost.Frames(2);
        }
    }

    public static class VrApp
    {
        public static VrScene Scene;

        public static void Register(int displays = 2)
        {
            Display.StandInSetDisplayCount(displays);
            EngineHost.RegisterScene(0, "VR", () => Scene = VrScene.Build());
            SceneManager.LoadScene(0);
            EngineHost.Frames(2);
        }

        public static void Run(string device)
        {
            EngineHost.Reset(device);
            Register();
            var s = Scene; var p = s.Player;
            Debug.Log($"XR: showDeviceView {XRSettings.showDeviceView}, eyeTextureResolutionScale {XRSettings.eyeTextureResolutionScale}");
            Debug.Log($"Operator display {s.Operator.operatorScreenId} active {Display.displays[1].active}; tablet {s.Canvas.renderMode} on display {s.Canvas.targetDisplay}");
            s.Touchpad(true, true);
            Debug.Log($"Left touchpad pressed: down {p.ButtonDown(s.LeftHand)} pressed {p.ButtonPressed(s.LeftHand)}");
            s.Touchpad(true, false);
            Debug.Log($"Left touchpad released: down {p.ButtonDown(s.LeftHand)} released {p.ButtonReleased(s.LeftHand)}");
            p.ResetButtonValues();
            Debug.Log($"Feet {p.FeetPosGuess()}, left hand device {p.Controller(s.LeftHand).index}, right {p.Controller(s.RightHand).index}");
            var a = s.Rig.gameObject.AddComponent<Valve.VR.InteractionSystem.Interactable>();
            p.HoverLock(a, s.RightHand); p.HoverUnlock(null, s.RightHand);
            Debug.Log($"Right hover locked, unlock by another: {p.HoverLocked(s.RightHand)}, left {p.HoverLocked(s.LeftHand)}");
            p.HoverUnlock(a, s.RightHand);
            Debug.Log($"Unlock by the same: {p.HoverLocked(s.RightHand)}");

            s.Pointer.Toggle(true);
            s.RightEvents.TriggerClicked += (o, e) => Debug.Log("Trigger clicked");
            s.RightEvents.TriggerReleased += (o, e) => Debug.Log("Trigger released");
            var pulses = VRTK_ControllerHaptics.SentPulses;
            foreach (var z in new[] { 0.45f, 0.5f, 0.53f, 0.45f, 0.3f })
            {
                s.TipTo(z);
                Debug.Log($"Fingertip z {z}: clicked {s.Touch.isClicked}, triggerClicked {s.RightEvents.triggerClicked}, tracer {s.Tracer.position}, cursor {s.Cursor.position}, pulses {pulses.Count}");
            }
            EngineHost.Frames(30);
            var img = s.Swatch.GetComponent<Image>();
            Debug.Log($"Short click: colour {img.color}");
            foreach (var hold in new[] { s.Swatch.longClickTime + 0.1f, 0.5f })
            {
                var before = img.color;
                s.TipTo(0.45f); s.TipTo(0.5f);
                EngineHost.FramesUntil(() => s.Touch.clickedSince > hold / 2, 500);
                Debug.Log($"Pressing {s.Touch.clickedSince:0.00} s: colour {img.color}");
                EngineHost.FramesUntil(() => s.Touch.clickedSince > hold, 500);
                s.TipTo(0.45f); s.TipTo(0.3f, 30);
                Debug.Log($"Released after {hold:0.0} s: colour {before} -> {img.color}, full pulses {pulses.FindAll(q => q.strength == 1).Count}");
            }

            var model = O("Model", s.RightCtl).AddComponent<MeshRenderer>();
            EngineHost.Frame();
            Debug.Log($"Controller model loaded, renderer enabled: {model.enabled}");
            for (int i = 0; i < 3; i++)
                Debug.Log($"Material page adds tile {i}: {s.Page.AddItem(i, new GameObject("Tile " + i, typeof(RectTransform)))}");
            s.Page.ClearPage();
            Debug.Log($"Page cleared: {s.Page.materials.Count} items");
            s.TakeScreen.onClick.Invoke();
            Debug.Log($"Tablet UI on screen: parent {s.Canvas.transform.parent.name}, {s.Canvas.renderMode} display {s.Canvas.targetDisplay}, handle alpha {s.Handle.alpha}");
            s.TakeVr.onClick.Invoke();
            Debug.Log($"Tablet UI in VR: parent {s.Canvas.transform.parent.name}, {s.Canvas.renderMode}, handle alpha {s.Handle.alpha}");

            s.Selector.FloorChanged += (o, e) => Debug.Log("Floor changed to " + e.ActiveManager.name);
            foreach (var (x, z, yaw) in new[] { (0f, 0.2f, 0f), (0f, 2f, 0f), (0f, 3f, 0f), (2.4f, 2f, 90f), (2.4f, 2f, -90f), (-2.4f, 2f, -90f) })
            {
                s.HandTo(x, z, yaw);
                Debug.Log($"Hand at x {x} z {z} facing {yaw}: floor colliders touched {s.Selector.activeFloors.Count}, selected {s.Selector.Selected?.name}");
            }
        }

        static GameObject O(string name, Transform parent) { var go = new GameObject(name); go.transform.SetParent(parent, false); return go; }
    }
}
