/*
 * Drives the mobile app's UI, sensor, camera, AR-plane and mesh components one test at a time
 * through the engine host. Each test builds GameObjects with the components it needs and wires
 * their public fields. It then advances frames with Frame, feeds keys and touches through the
 * Input setters, and asserts on what the component changed: CanvasGroup flags, colours,
 * transforms, events or generated meshes. The static builders Add, Tab, Buttons and Catalog set up
 * components the same way every time, so a test only sets the fields its case depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using de.garneno.arFoundationExt;
using de.garneno.CAM;
using de.garneno.delauny;
using de.garneno.EB.Android.UI;
using de.garneno.EB.ASD;
using de.garneno.EB.DB;
using de.garneno.EB.Enums;
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Universal.UI;
using de.garneno.sensor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using Xunit;

/// <summary>The mobile app's smaller components, each built as the app holds it and driven from its own component.</summary>
public class ComponentTests : EngineTest
{
    /// <summary>
    /// Creates a named GameObject, optionally parented, and adds the types in before ahead of T.
    /// Those components therefore already exist when T is added and wakes on the active object.
    /// Returns the T found on the object.
    /// </summary>
    static T Add<T>(string name, Transform parent = null, params Type[] before) where T : Component
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale instead of preserving
        // its world placement, so the layout sizes the tests set are local values.
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (var t in before.Append(typeof(T))) go.AddComponent(t);
        return go.GetComponent<T>();
    }
    /// <summary>
    /// Shown and Hidden each require all three CanvasGroup properties together. A group with alpha
    /// 1 that is not interactable therefore counts as neither, which catches half-finished
    /// switches.
    /// </summary>
    static bool Shown(CanvasGroup cg) => cg.alpha == 1 && cg.interactable && cg.blocksRaycasts;
    static bool Hidden(CanvasGroup cg) => cg.alpha == 0 && !cg.interactable && !cg.blocksRaycasts;
    static void Frame(int n = 1) => EngineHost.Frames(n);
    /// <summary>
    /// Holds the key down for exactly one frame and releases it for one more frame. A component
    /// polling the key in Update sees one press, and the release frame keeps the key from reading
    /// as held on the next call.
    /// </summary>
    static void Press(KeyCode key) { Input.SetKey(key, true); Frame(); Input.SetKey(key, false); Frame(); }

    // The catalog the selection buttons tell about shader changes; its database and init stay off.
    static CatalogManager Catalog()
    {
        // The object is inactive while the CatalogManager is added. Both behaviours can then be
        // disabled before activation, so activating runs at most their Awake, and OnEnable, Start
        // and Update never run.
        var go = new GameObject("Catalog"); go.SetActive(false);
        var cm = go.AddComponent<CatalogManager>(); cm.enabled = false; go.GetComponent<DBCalls>().enabled = false;
        go.SetActive(true);
        return cm;
    }

    /// <summary>
    /// Builds a tab with a Button and children named Image, Text and Icon. Each view's transform
    /// goes into tabObjs, so one tab can own several groups.
    /// </summary>
    static T Tab<T>(string name, params CanvasGroup[] views) where T : TabButton
    {
        var t = Add<T>(name, null, typeof(Button));
        // The test reads the tab's colours back through the children named Image and Text, so
        // these names must match.
        Add<Image>("Image", t.transform); Add<Text>("Text", t.transform); Add<Image>("Icon", t.transform);
        t.tabObjs = views.Select(v => v.transform).ToList();
        // Red and gray are distinct from the default white, so an assertion can tell a highlighted
        // tab from a greyed one and from one never coloured.
        t.highlightedColor = Color.red; t.greyedColor = Color.gray;
        return t;
    }

    [Fact]
    public void TabsSwitchTheirGroupsAndTheFilterTabOpensOverTheMaterialList()
    {
        // The menu group is controlled only by the ToggleCanvas. It shows that hiding through the
        // toggler is undone by a later tab switch.
        var menu = Add<CanvasGroup>("Menu");
        var toggler = Add<ToggleCanvas>("Toggler"); toggler.cgs = new[] { menu };
        CanvasGroup list = Add<CanvasGroup>("List"), extra = Add<CanvasGroup>("Extra"), jointView = Add<CanvasGroup>("Joints"), filterView = Add<CanvasGroup>("Filter");
        // The material tab owns two views, list and extra. The filter tab later shows list but not
        // extra, which tells the two paths apart.
        var material = Tab<TabButton>("MaterialTab", list, extra);
        var joint = Tab<TabButton>("JointTab", jointView);
        var filter = Tab<FilterTabButton>("FilterTab", filterView);
        // The filter tab is linked to the material tab and to an Animator whose integer parameter
        // state the test reads to see whether the material view is open.
        filter.materialTabButton = material; filter.materialViewAnimator = Add<Animator>("MaterialView");
        // One frame lets the new components run their Start before any click is simulated.
        Frame();
        Color TabColor(TabButton t) => t.transform.Find("Image").GetComponent<Image>().color;

        // Clicking a tab shows every group it owns and hides the other tabs' groups. Its image and
        // text turn red and the other tabs' images turn gray.
        material.GetComponent<Button>().onClick.Invoke();
        Assert.True(Shown(list) && Shown(extra) && Hidden(jointView) && Hidden(filterView));
        Assert.Equal(Color.red, TabColor(material));
        Assert.Equal(Color.gray, TabColor(joint));
        Assert.Equal(Color.red, material.transform.Find("Text").GetComponent<Text>().color);

        toggler.ToggleCGs();
        Assert.True(Hidden(menu));
        joint.GetComponent<Button>().onClick.Invoke(); // a tab switch brings the hidden groups back
        Assert.True(Shown(menu) && Shown(jointView) && Hidden(list));

        // The filter opens over the material list: list stays shown while extra and the joint view
        // hide. The material tab greys out, the animator state becomes 1 and the filter tab
        // reports itself active.
        filter.GetComponent<Button>().onClick.Invoke();
        Assert.True(Shown(filterView) && Shown(list) && Hidden(extra) && Hidden(jointView));
        Assert.Equal(Color.gray, TabColor(material));
        Assert.Equal(1, filter.materialViewAnimator.GetInteger("state"));
        Assert.True(filter.active);

        // Returning to the material tab closes the filter. The animator state goes back to 0, the
        // filter view hides and extra is shown again.
        material.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(0, filter.materialViewAnimator.GetInteger("state"));
        Assert.False(filter.active);
        Assert.True(Hidden(filterView) && Shown(extra));
    }

    /// <summary>
    /// Builds n selection buttons, each with an Image used as btnImg, green when selected and white
    /// when not. The setup callback sets the per-index field, such as brightness or product type.
    /// </summary>
    static List<T> Buttons<T>(int n, Action<T, int> setup) where T : SelectionButton
    {
        var list = new List<T>();
        for (int i = 0; i < n; i++)
        {
            var b = Add<T>("Button" + i, null, typeof(Image));
            b.btnImg = b.GetComponent<Image>(); b.selectedColor = Color.green; b.deselectedColor = Color.white;
            // setup runs before the button is listed and before any frame, so the component sees
            // its field already set when it starts.
            setup(b, i); list.Add(b);
        }
        return list;
    }

    [Fact]
    public void MultiSelectionCountsAllAsNoneAndSingleSelectionKeepsExactlyOne()
    {
        var catalog = Catalog();
        // Brightness is cast from the index 0, 1 and 2. The assertion below shows that buttons 0
        // and 2 report LIGHT and DARK.
        var colors = Buttons<ColorFilter>(3, (b, i) => b.brightness = (TileBrightness)i);
        var multi = new MultiSelectionFilterManager<ColorFilter>(colors);
        // Only the button at index 1 is preselected, so the single-selection manager starts with
        // it, before any click.
        var types = Buttons<TypeButton>(3, (b, i) => { b.productType = (PS.ProductType)i; b.preselelected = i == 1; });
        var single = new SingleSelectionFilterManager<TypeButton>(types);
        // The handlers only count events. Exact counts are not asserted because one click may
        // raise more than one StateChanged.
        int multiEvents = 0, singleEvents = 0;
        multi.StateChanged += (s, e) => multiEvents++;
        single.StateChanged += (s, e) => singleEvents++;
        // One frame applies the preselection, after which the single manager reports button 1's
        // filter name.
        Frame();
        Assert.Equal(types[1].GetFilterName(), single.GetActiveFilter());

        // Two of three colours selected gives their names in click order.
        colors[0].Click(); colors[2].Click();
        Assert.Equal(new[] { "LIGHT", "DARK" }, multi.GetActiveFilters());
        Assert.Equal(Color.green, colors[2].btnImg.color);
        // The flag is set true first so the next assertion can see the clearing of the selection
        // set it back to false.
        catalog.shaderUpToDate = true;
        colors[1].Click(); // all three selected: the filter is cleared
        // Null, not an empty list, is how a cleared multi filter reports no restriction. Every
        // button is deselected and white again, and the catalog's shader is marked out of date.
        Assert.Null(multi.GetActiveFilters());
        Assert.All(colors, c => Assert.True(!c.Selected && c.btnImg.color == Color.white));
        Assert.False(catalog.shaderUpToDate);
        Assert.True(multiEvents >= 3);
        // One new click followed by ResetSelection leaves no active filter again.
        colors[1].Click(); multi.ResetSelection();
        Assert.Null(multi.GetActiveFilters());

        // Selecting another type moves the single selection away from the preselected button 1.
        types[2].Click();
        Assert.Equal(types[2].GetFilterName(), single.GetActiveFilter());
        Assert.False(types[1].Selected);
        types[2].Click(); // clicking the selected one keeps it
        Assert.True(types[2].Selected);
        // Exactly one type stays selected however often the selected button is clicked.
        Assert.Equal(1, types.Count(t => t.Selected));
        Assert.Equal(Color.green, types[2].btnImg.color);
        Assert.True(singleEvents >= 3);
    }

    /// <summary>
    /// Exposes the protected SetOptions so the test can fill the list.
    /// </summary>
    class TestDropDown : DropDownFilter { public void Fill(params string[] options) => SetOptions(options); }

    [Fact]
    public void DropDownFilterSwapsItsPlaceholderForNone()
    {
        // The Dropdown is added before the filter so it exists when the filter is added.
        var filter = Add<TestDropDown>("CollectionFilter", null, typeof(Dropdown));
        filter.filterName = "Collection";
        var dropdown = filter.GetComponent<Dropdown>();
        var values = new List<string>();
        // Records every value the filter reports, including null for the None choice, in order.
        filter.ValueChanged += (s, e) => values.Add(e.Value);
        // Before any choice the first entry is the filterName placeholder, followed by the
        // options.
        filter.Fill("A", "B", "C");
        string Options() => string.Join(",", dropdown.options.Select(o => o.text));
        Assert.Equal("Collection,A,B,C", Options());

        // Index 2 of Collection,A,B,C is B. Choosing it drops the placeholder and appends None,
        // giving A,B,C,None.
        dropdown.value = 2;
        Assert.Equal("A,B,C,None", Options());
        Assert.Equal("B", filter.GetSelectedOption());
        // The indices now refer to the list without the placeholder, so index 0 is A.
        dropdown.value = 0;
        Assert.Equal("A", filter.GetSelectedOption());
        // Index 3 is None. It restores the placeholder list and resets the value to 0, and the
        // filter reports null.
        dropdown.value = 3;
        Assert.Equal("Collection,A,B,C", Options());
        Assert.Equal(0, dropdown.value);
        // In the restored list index 3 is C, which is recorded. ResetSelection then reports null
        // again and the selected option is the placeholder, giving B, A, null, C, null.
        dropdown.value = 3;
        filter.ResetSelection();
        Assert.Equal("Collection", filter.GetSelectedOption());
        Assert.Equal(new[] { "B", "A", null, "C", null }, values);
    }

    [Fact]
    public void LongPressTellsTapFromHoldAndDragAndDisableCGOnClickWaitsForANewTouch()
    {
        // A threshold of 0.3 s lets a press released after one frame count as a tap, while a hold
        // passes the threshold within the Until limit.
        var trigger = Add<LongPressEventTrigger>("PhotoButton");
        trigger.longPressProgressSlider = Add<Slider>("Progress");
        trigger.durationThreshold = 0.3f;
        int clicks = 0, longs = 0;
        trigger.onClick.AddListener(() => clicks++); trigger.onLongPress.AddListener(() => longs++);
        // One PointerEventData is reused for every press, so its dragging flag stays set once it
        // is turned on.
        var e = new PointerEventData(EventSystem.current);
        Frame();

        // Down and up one frame apart is a click, not a long press.
        trigger.OnPointerDown(e); Frame(); trigger.OnPointerUp(e); Frame();
        Assert.Equal((1, 0), (clicks, longs));

        // Five frames into a hold the slider shows partial progress, neither empty nor full.
        trigger.OnPointerDown(e); Frame(5);
        Assert.InRange(trigger.longPressProgressSlider.value, 0.01f, 0.99f);
        Assert.True(Until(() => longs == 1, 200));
        // Holding past the long press and then releasing adds neither a click nor a second long
        // press, and the slider resets to 0.
        Frame(5); trigger.OnPointerUp(e); Frame(2);
        Assert.Equal((1, 1), (clicks, longs));
        Assert.Equal(0f, trigger.longPressProgressSlider.value);

        // A release while dragging counts as neither a click nor a long press.
        trigger.OnPointerDown(e); Frame(); e.dragging = true; trigger.OnPointerUp(e); Frame(2);
        Assert.Equal((1, 1), (clicks, longs));

        // The CanvasGroup is added first, so the component's cg refers to it.
        var disabler = Add<DisableCGOnClick>("DeleteBtn", null, typeof(CanvasGroup));
        // A touch in the Began phase is active before the component is enabled, the case where the
        // button is shown by the touch itself.
        var touch = new Touch { phase = TouchPhase.Began };
        Input.SetTouches(touch); Frame();
        disabler.Enabled = true;
        Frame(10); // the touch that showed it is still down
        Assert.True(Shown(disabler.cg));
        // Lifting all fingers and then beginning a new touch is what the component waits for. Two
        // frames later it is still enabled, and five frames after that it has hidden its group and
        // disabled itself.
        Input.SetTouches(); Frame();
        Input.SetTouches(touch); Frame(2);
        Assert.True(disabler.Enabled);
        Frame(5);
        Assert.True(Hidden(disabler.cg) && !disabler.Enabled);
    }

    [Fact]
    public void FiveFingerHoldShowsTheSettingsButtonAndDragThresholdFollowsDpi()
    {
        var panel = Add<CanvasGroup>("Settings");
        var button = Add<DBSettingsButton>("SettingsButton");
        // With activationTime 0.2 s, two frames of holding are too short but the Until limit is
        // long enough.
        button.settingsCg = panel; button.activationTime = 0.2f;
        Frame();
        // Both the settings button and the panel start hidden.
        Assert.True(Hidden(button.settingsBtnCg) && Hidden(panel));
        // Builds five touches with finger ids 0 to 4. The last one has the given phase and the
        // others are stationary, so Five(TouchPhase.Began) starts a new five-finger touch.
        Touch[] Five(TouchPhase last) => Enumerable.Range(0, 5).Select(i => new Touch { fingerId = i, phase = i == 4 ? last : TouchPhase.Stationary }).ToArray();
        // Hold begins a five-finger touch for one frame, then leaves all five fingers stationary
        // for the frames that follow.
        void Hold() { Input.SetTouches(Five(TouchPhase.Began)); Frame(); Input.SetTouches(Five(TouchPhase.Stationary)); }

        Hold(); Frame(2);
        Assert.True(Hidden(button.settingsBtnCg));
        Assert.True(Until(() => Shown(button.settingsBtnCg), 200));
        Frame(30); // one hold toggles once
        Assert.True(Shown(button.settingsBtnCg));
        // ToggleSettings opens the panel behind the shown settings button.
        button.ToggleSettings();
        Assert.True(Shown(panel));
        // Lifting the fingers and holding again toggles the button back to hidden, and the open
        // panel is hidden with it.
        Input.SetTouches(); Frame();
        Hold();
        Assert.True(Until(() => Hidden(button.settingsBtnCg), 200));
        Assert.True(Hidden(panel));

        var eventSystem = Add<EventSystem>("EventSystem");
        // At 320 dpi the new DragThresholdUtil sets the event system's drag threshold to 20
        // pixels.
        Screen.StandInSetDpi(320);
        Add<DragThresholdUtil>("DragThreshold"); Frame();
        Assert.Equal(20, eventSystem.pixelDragThreshold);
        // With the threshold set to 10 by hand and 80 dpi, a second util leaves it at 10.
        eventSystem.pixelDragThreshold = 10; Screen.StandInSetDpi(80);
        Add<DragThresholdUtil>("DragThreshold2"); Frame();
        Assert.Equal(10, eventSystem.pixelDragThreshold);
    }

    [Fact]
    public void HideExpandUISlidesThePanelAndSetAnchorHoldsItsLayout()
    {
        // Builds a 1000 by 500 parent with a stretched panel whose left offset of 600 leaves it
        // the right 400 pixels.
        var parent = new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>();
        parent.sizeDelta = new Vector2(1000, 500);
        var panel = new GameObject("Panel", typeof(RectTransform)).GetComponent<RectTransform>();
        panel.SetParent(parent, false);
        panel.anchorMin = Vector2.zero; panel.anchorMax = Vector2.one;
        panel.offsetMin = new Vector2(600, 0); panel.offsetMax = Vector2.zero;
        // An 80 by 80 button inside the panel serves as btnRect, the part of the panel that stays
        // visible when hidden.
        var btn = Add<Button>("HideBtn", panel, typeof(RectTransform)).GetComponent<RectTransform>();
        btn.sizeDelta = new Vector2(80, 80);
        panel.gameObject.AddComponent<HideExpandUI>().btnRect = btn;
        Frame(); // starts hidden
        // Hidden shifts the panel right by 320, which is its 400 width minus the 80 button. The
        // left edge moves to 920 and 1000 minus 920 leaves exactly the button's 80 pixels on
        // screen, while the width stays 400.
        Assert.Equal(new Vector2(920, 320), new Vector2(panel.offsetMin.x, panel.offsetMax.x));
        Assert.Equal(400, panel.rect.width, 3);
        // The first click restores offsets 600 and 0, and the second slides the panel back to 920.
        btn.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new Vector2(600, 0), new Vector2(panel.offsetMin.x, panel.offsetMax.x));
        btn.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(920, panel.offsetMin.x, 3);

        var anchor = Add<SetAnchor>("Bar", parent, typeof(RectTransform));
        // The bar's anchors are set to span the bottom fifth, with rectPosY 50.
        anchor.anchorMin = new Vector2(0, 0); anchor.anchorMax = new Vector2(1, 0.2f); anchor.rectPosY = 50;
        var rect = (RectTransform)anchor.transform;
        Frame();
        // The test moves the anchor and position by hand. After a frame the anchors are back, y is
        // forced to 50 and x keeps the 30 set by hand.
        rect.anchorMax = new Vector2(0.5f, 0.5f); rect.anchoredPosition = new Vector2(30, 7);
        Frame();
        Assert.Equal((new Vector2(0, 0), new Vector2(1, 0.2f), new Vector2(30, 50)), (rect.anchorMin, rect.anchorMax, rect.anchoredPosition));
    }

    [Fact]
    public void OneMethodComponentsDoWhatTheySay()
    {
        // BtnClick toggles ShowingInfo and the info group together, one step per call.
        var info = Add<ProductInfoButton>("InfoBtn");
        info.infoCG = Add<CanvasGroup>("Info");
        info.BtnClick();
        Assert.True(info.ShowingInfo && Shown(info.infoCG));
        info.BtnClick();
        Assert.True(!info.ShowingInfo && Hidden(info.infoCG));

        var photo = Add<PhotoController>("PhotoView");
        // The photo button starts inactive. The component's start turns it on and deactivates its
        // own view.
        photo.photoBtn = Add<Button>("PhotoBtn"); photo.photoBtn.gameObject.SetActive(false);
        Frame(); // starts in photo mode
        Assert.True(photo.photoBtn.gameObject.activeSelf && !photo.gameObject.activeSelf);
        photo.ActivatePhotoMode(false);
        Assert.True(!photo.photoBtn.gameObject.activeSelf && photo.gameObject.activeSelf);

        // OpenURLFromString hands the given address to Application, whose recorded list the
        // assertion reads.
        Add<OpenURL>("Link").OpenURLFromString("https://example.org/imprint");
        Assert.Contains("https://example.org/imprint", Application.StandInOpenedUrls);

        var back = Add<ToggleButtonBackColor>("Toggle", null, typeof(Toggle));
        back.background = Add<Image>("Background"); back.selectedColor = Color.green; back.unselectedColor = Color.gray;
        var toggle = back.GetComponent<Toggle>();
        // The listener calls UpdateBackColor on every toggle change, so the background follows
        // isOn directly.
        toggle.onValueChanged.AddListener(on => back.UpdateBackColor());
        Frame();
        toggle.isOn = true;
        Assert.Equal(Color.green, back.background.color);
        toggle.isOn = false;
        Assert.Equal(Color.gray, back.background.color);
    }

    [Fact]
    public void AndroidDebuggerShowsTheLogTrimmedAndStopsWhilePaused()
    {
        var scroll = Add<ScrollRect>("Scroll");
        // The debugger is a child of the ScrollRect and writes into the Text on its own object.
        var debugger = Add<AndroidDebugger>("Console", scroll.transform, typeof(Text));
        var text = debugger.GetComponent<Text>();
        Frame();
        Debug.Log("first entry"); // its stack trace here is longer than the console holds
        // Each entry is prefixed by its log type, so Debug.Log appears as Log: followed by the
        // message.
        Assert.Contains("Log: first entry", text.text);
        Frame();
        // After a frame the text is trimmed to 10000 characters and the scroll view is moved to
        // the bottom, where verticalNormalizedPosition is 0.
        Assert.Equal(10000, text.text.Length);
        Assert.Equal(0f, scroll.verticalNormalizedPosition);
        text.text = "";
        // Each entry has about 207 characters, so 100 of them make about 20700. Trimming drops the
        // oldest, which keeps entry 99 and loses entry 0, and leaves between 9000 and 10000
        // characters.
        for (int i = 0; i < 100; i++) AndroidDebugger.Log("entry " + i + new string('.', 200));
        Assert.InRange(text.text.Length, 9000, 10000);
        Assert.Contains("entry 99.", text.text);
        Assert.DoesNotContain("entry 0.", text.text);
        // Text set directly to 12004 characters is cut from the front to 10000, so the tail
        // survives.
        text.text = new string('x', 12000) + "tail"; Frame();
        Assert.Equal(10000, text.text.Length);
        Assert.EndsWith("tail", text.text);
        // While paused, logs are not appended and no trimming happens: 10000 plus 500 stays 10500.
        // The finally unpauses even when an assertion fails.
        try
        {
            debugger.Pause(true);
            Debug.Log("while paused");
            text.text += new string('y', 500); Frame();
            Assert.DoesNotContain("while paused", text.text);
            Assert.Equal(10500, text.text.Length);
        }
        finally { debugger.Pause(false); }
    }

    [Fact]
    public void PhoneCamShowsTheBackCameraAndFreezesIt()
    {
        // The second argument marks the front camera, so only the device named back is eligible.
        WebCamTexture.SetDevices(new WebCamDevice("front", true), new WebCamDevice("back", false));
        // A 4 by 2 frame gives the aspect ratio of 2 asserted below.
        WebCamTexture.SetFrame(new Color32[8], 4, 2);
        // A 90 degree rotation with vertical mirroring is shown as a y scale of -1 and a z angle
        // of 270, which is -90.
        WebCamTexture.SetVideoOrientation(90, true);
        var cam = Add<PhoneCam>("Cam");
        cam.background = Add<RawImage>("Background"); cam.fit = cam.background.gameObject.AddComponent<AspectRatioFitter>();
        Frame(2);
        var feed = Assert.IsType<WebCamTexture>(cam.background.texture);
        Assert.Equal("back", feed.deviceName);
        Assert.True(feed.isPlaying);
        Assert.Equal(2f, cam.fit.aspectRatio);
        Assert.Equal(-1f, cam.background.rectTransform.localScale.y);
        Assert.Equal(270f, cam.background.rectTransform.localEulerAngles.z, 3);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        // FreezeWebCam stops the feed and ContinueWebCam plays the same texture again.
        cam.FreezeWebCam();
        Assert.False(feed.isPlaying);
        cam.ContinueWebCam();
        Assert.True(feed.isPlaying);

        // With only a front camera no texture is assigned, the aspect stays 1 and ContinueWebCam
        // still sets no texture.
        WebCamTexture.SetDevices(new WebCamDevice("front", true));
        var frontOnly = Add<PhoneCam>("Cam2");
        frontOnly.background = Add<RawImage>("Background2"); frontOnly.fit = frontOnly.background.gameObject.AddComponent<AspectRatioFitter>();
        Frame(2);
        frontOnly.ContinueWebCam();
        Assert.Null(frontOnly.background.texture);
        Assert.Equal(1f, frontOnly.fit.aspectRatio);
    }

    [Fact]
    public void AccGivesPitchAndRollFromTheSmoothedAccelerometer()
    {
        var acc = Add<Acc>("Acc");
        acc.Info = Add<Text>("Info");
        acc.deviceObject = new GameObject("Device"); acc.worldFixedObject = new GameObject("World");
        Input.StandInAcceleration = new Vector3(0, -1, 0); // upright
        // Ten frames fill all ten samples with the upright reading.
        Frame(10);
        // Five frames of (-1,-1,-1) average with five upright samples to (-0.5,-1,-0.5). Pitch and
        // roll are then atan(0.5/1), about 26.57 degrees.
        Input.StandInAcceleration = new Vector3(-1, -1, -1);
        Frame(5); // half of the ten samples are new
        float Shown(int i) => float.Parse(acc.Info.text.Split('\t', '°', '\n')[i]); // 1: pitch, 4: roll
        float half = Mathf.Atan(0.5f) * Mathf.Rad2Deg;
        Assert.Equal(half, Shown(1), 2); Assert.Equal(half, Shown(4), 2);
        // Five more frames make all ten samples new, so both angles become atan(1), which is 45
        // degrees.
        Frame(5);
        Assert.Equal(45f, Shown(1), 2); Assert.Equal(45f, Shown(4), 2);
        // The device object takes pitch 45 and roll 45, and the world-fixed object takes the
        // opposite angles, -45 and -45.
        acc.SetDeviceObject(); acc.SetWorldFixedObject();
        Assert.True(Quaternion.Angle(Quaternion.Euler(45, 0, 45), acc.deviceObject.transform.rotation) < 0.01f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(-45, 0, -45), acc.worldFixedObject.transform.rotation) < 0.01f);
    }

    /// <summary>
    /// Exposes the protected selection members of ArPlaneSelector so the test can call and read
    /// them.
    /// </summary>
    class Selector : ArPlaneSelector
    {
        public ARPlane Selected => selectedPlane;
        public bool Select(Vector2 p) => SelectPlaneAt(p);
        public void Deselect() => DeselectPlane();
        public void ResetAll() => ResetSession();
    }

    [Fact]
    public void ArPlanesKeepTheirIdsAndATouchedPlaneHidesTheOthers()
    {
        Add<ARSession>("AR Session");
        // One origin carries the point cloud manager, the plane extension and the selector. The
        // ARPlaneManager used below is found on the same object.
        var origin = Add<ARSessionOrigin>("AR Session Origin", null, typeof(ARPointCloudManager), typeof(ArPlaneManagerExt), typeof(Selector));
        var camera = Add<Camera>("AR Camera", origin.transform);
        // The camera is 2 units above the origin and rotated 90 degrees about x, so it looks
        // straight down and the screen centre ray hits the origin.
        camera.transform.localPosition = new Vector3(0, 2, 0); camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
        origin.camera = camera;
        var manager = origin.GetComponent<ARPlaneManager>();
        var ext = origin.GetComponent<ArPlaneManagerExt>();
        var selector = origin.GetComponent<Selector>();
        manager.planePrefab = EngineHost.CreatePrefab("AR Plane");
        // The plane prefab gets the renderer, collider and visualizer that the visibility check
        // reads.
        foreach (var t in new[] { typeof(MeshRenderer), typeof(MeshCollider), typeof(ArPlaneSmoothMeshVisualizer) }) manager.planePrefab.AddComponent(t);
        var particles = Add<ParticleSystem>("PointCloud", null, typeof(ARPointCloud));
        particles.Play();
        Frame();
        // A 2 by 2 square centred on the plane's origin is the boundary of every plane added.
        var square = new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
        ARPlane floor = manager.AddPlane(Vector3.zero, Quaternion.identity, square);
        // part, at z 1.5, overlaps the floor's square. far, at x 20, is out of the centre ray's
        // reach.
        ARPlane part = manager.AddPlane(new Vector3(0, 0, 1.5f), Quaternion.identity, square);
        ARPlane far = manager.AddPlane(new Vector3(20, 0, 0), Quaternion.identity, square);
        Assert.Equal(3, ext.TrackedARPlanesCount());
        // After merging part into floor and removing part, two planes remain tracked. ToString
        // maps part's id to floor's instance id separated by tab, colon and tab.
        manager.MergePlane(part, floor); manager.RemovePlane(part);
        Assert.Equal(2, ext.TrackedARPlanesCount());
        Assert.Contains(part.boundedPlane.Id + "\t:\t" + floor.GetInstanceID(), ext.ToString());
        // A plane counts as visible only when renderer, collider and visualizer are all enabled.
        bool Visible(ARPlane p) => p.GetComponent<Renderer>().enabled && p.GetComponent<Collider>().enabled && p.GetComponent<ArPlaneSmoothMeshVisualizer>().enabled;

        // A point at the screen corner hits no plane, and SelectPlaneAt reports false.
        Assert.False(selector.Select(new Vector2(0, 0)));
        // A touch at the screen centre selects the plane under it. The touches are cleared after
        // one frame, so the selection comes from a single Began phase.
        Input.SetTouches(new Touch { phase = TouchPhase.Began, position = new Vector2(Screen.width / 2f, Screen.height / 2f) }); Frame(); Input.SetTouches();
        Assert.Same(floor, selector.Selected); // the touch selected the plane under it
        Assert.True(Visible(floor) && !Visible(far));
        Assert.Null(manager.AddPlane(Vector3.zero, Quaternion.identity, square)); // plane updates stopped
        // While a plane is selected the particle system stops and the point cloud manager is
        // disabled.
        Assert.False(particles.isPlaying || origin.GetComponent<ARPointCloudManager>().enabled);

        // Deselecting shows the other planes again and restarts the particles and the point cloud
        // manager.
        selector.Deselect();
        Assert.True(Visible(far) && particles.isPlaying && origin.GetComponent<ARPointCloudManager>().enabled);
        Assert.Null(selector.Selected);
        selector.Select(new Vector2(Screen.width / 2f, Screen.height / 2f));
        // ResetSession clears every tracked plane, restarts the particles and lets plane updates
        // add again, so one new plane gives a count of 1.
        selector.ResetAll();
        Frame();
        Assert.Equal(0, ext.TrackedARPlanesCount());
        Assert.True(particles.isPlaying);
        Assert.NotNull(manager.AddPlane(Vector3.zero, Quaternion.identity, square));
        Assert.Equal(1, ext.TrackedARPlanesCount());

        // A plane lost without a merge takes the ids merged into it along.
        ARPlane kept = ext.GetAllDifTrackedARPlanes()[0], merged = manager.AddPlane(new Vector3(0, 0, 1.5f), Quaternion.identity, square);
        // The merged plane is removed, then the plane it was merged into. After a frame no ids
        // remain tracked.
        manager.MergePlane(merged, kept); manager.RemovePlane(merged); manager.RemovePlane(kept);
        Frame();
        Assert.Equal(0, ext.TrackedARPlanesCount());
        // Called with no planes tracked.
        ext.EnableVisibilityOnPlanes(true);
    }

    [Fact]
    public void DelaunyMeshTriangulatesTheContourOnBothSides()
    {
        var delauny = Add<DelaunyMesh>("Floor", null, typeof(MeshCollider));
        // An L: concave, area 3.
        delauny.outterContourTest = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
        Frame();
        // The Return key triggers triangulation of outterContourTest.
        Press(KeyCode.Return);
        var filter = delauny.GetComponent<MeshFilter>();
        Mesh mesh = filter.sharedMesh;
        // The collider uses the same mesh instance as the filter.
        Assert.Same(mesh, delauny.GetComponent<MeshCollider>().sharedMesh);
        Vector3[] v = mesh.vertices; int[] t = mesh.triangles;
        // The contour's six points become six vertices in the xz plane with y 0.
        Assert.Equal(6, v.Length);
        Assert.All(v, p => Assert.Equal(0f, p.y));
        // A simple six-sided contour gives 6 minus 2, which is 4 triangles. Each is written twice,
        // so there are 24 indices.
        Assert.Equal(4 * 6, t.Length);
        float area = 0;
        for (int i = 0; i < t.Length; i += 6)
        {
            // The second triple of each pair is the first in reverse winding, so the floor shows
            // from above and below.
            Assert.Equal(new[] { t[i + 2], t[i + 1], t[i] }, new[] { t[i + 3], t[i + 4], t[i + 5] });
            // Half the y component of the cross product is the area of a flat triangle. The four
            // areas add up to the L's 3.
            area += Math.Abs(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).y) / 2;
        }
        Assert.Equal(3f, area, 3);

        // Two points enclose nothing. The old mesh is destroyed, which Unity's overloaded ==
        // reports as null, and the filter is left without a mesh.
        delauny.outterContourTest = new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0) };
        Press(KeyCode.Return);
        Assert.True(mesh == null);
        Assert.True(filter.sharedMesh == null);
    }

    [Fact]
    public void ColorPickerAddsOneRotatedSlicePerColour()
    {
        var prefab = EngineHost.CreatePrefab("ColorTile");
        prefab.AddComponent<Image>();
        var picker = Add<ColorPicker>("ColorPicker", null, typeof(RectTransform));
        ((RectTransform)picker.transform).sizeDelta = new Vector2(200, 200);
        picker.colorTilePrefab = prefab;
        // Four colours give four tiles. Each fills 1/4 of the circle and is turned by 360/4, which
        // is 90 degrees, times its index.
        picker.colors = new List<Color> { Color.red, Color.green, Color.blue, Color.yellow };
        Frame();
        Press(KeyCode.Return);
        Assert.Equal(4, picker.transform.childCount);
        for (int i = 0; i < 4; i++)
        {
            var tile = picker.transform.GetChild(i).GetComponent<Image>();
            Assert.Equal(picker.colors[i], tile.color);
            Assert.Equal(0.25f, tile.fillAmount);
            // Each tile keeps the picker's full 200 by 200 size, so the rotated quarter fills
            // together into the whole circle.
            Assert.Equal(new Vector2(200, 200), tile.rectTransform.sizeDelta);
            Assert.Equal(i * 90f, tile.rectTransform.localEulerAngles.z, 2);
        }
    }
}
