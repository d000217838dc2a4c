/*
 * Drives the catalog scene the way a user would: it invokes button clicks, sets dropdown values
 * and taps tiles, then waits engine frames and prints what the tabs show. Run waits for the
 * catalog scene to replace the disclaimer and reports the first material tab and the filters. It
 * then calls Filters, which ends with a reset, and only after that Choose, so choosing starts from
 * the unfiltered list. WaitFloor and Laid poll until the ground's shader state matches the
 * selection the tabs, the compass and the joint controls show, and Floor and Describe print that
 * state after each change. Tiles are found by the id on their PrevManager, and Tap relies on each
 * tile holding ProductMask/Image/Button.
 */
using System;
using System.Linq;
using de.garneno.EB.Enums;
using de.garneno.EB.Mobile.EARGLE;
using de.garneno.EB.Mobile.TranformManipulation;
using de.garneno.EB.Universal.PSM;
using de.garneno.EB.Universal.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>The catalog's jobs, played as a user would.</summary>
    public static class Catalog
    {
        /// <summary>
        /// Searched anew on every read with no caching, so it gives null until scene 1 has created
        /// the CatalogManager.
        /// </summary>
        public static CatalogManager Manager => Object.FindObjectOfType<CatalogManager>();

        /// <summary>
        /// True only once the scene at that build index has finished loading; Run checks index 1
        /// for the catalog and index 0 for the disclaimer.
        /// </summary>
        public static bool SceneLoaded(int index) => SceneManager.GetSceneByBuildIndex(index).isLoaded;

        /// <summary>The ids of the tiles a tab shows.</summary>
        public static int[] Visible(TabManager tab) =>
            tab.tilePreviewParent.GetComponentsInChildren<PrevManager>().Select(p => p.id).OrderBy(i => i).ToArray();

        /// <summary>
        /// Visible sorts the ids, so tiles with ids 3, 1, 2 print as "1,2,3" whatever their child
        /// order; an empty tab prints an empty string.
        /// </summary>
        public static string Ids(TabManager tab) => string.Join(",", Visible(tab));

        /// <summary>
        /// Unlike Visible, this passes true and so also finds inactive tiles, such as one hidden by
        /// a filter; First throws when no tile carries the id.
        /// </summary>
        public static GameObject Tile(TabManager tab, int id) =>
            tab.tilePreviewParent.GetComponentsInChildren<PrevManager>(true).First(p => p.id == id).gameObject;

        /// <summary>Taps a tile's button, as the user does.</summary>
        public static void Tap(TabManager tab, int id) =>
            Tile(tab, id).transform.Find("ProductMask/Image/Button").GetComponent<Button>().onClick.Invoke();

        /// <summary>
        /// GameObject.Find returns only active objects and takes the first match by name, so each
        /// name looked up here must be unique and active; an unknown name gives null and
        /// GetComponent then throws.
        /// </summary>
        public static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        /// <summary>
        /// Polls up to 3000 frames for scene 1 to be loaded and scene 0 to be unloaded; Run prints
        /// the result as started.
        /// </summary>
        public static bool WaitStarted() => EngineHost.FramesUntil(() => SceneLoaded(1) && !SceneLoaded(0), 3000);

        /// <summary>Waits until the material tabs and the filters have settled.</summary>
        public static void Settle() => EngineHost.Frames(30);

        public static void Run()
        {
            MobileApp.Step("Catalog start");
            bool started = WaitStarted();
            var m = Manager;
            var tab = m.materialTabs[0];
            // Counts the tiles whose preview Image already has a sprite; the path must match the
            // tile built by MobileApp.Tile.
            int withSprite = tab.tilePreviewParent.GetComponentsInChildren<PrevManager>()
                .Count(p => p.transform.Find("ProductMask/Image").GetComponent<Image>().sprite != null);
            // The warning's CanvasGroup alpha stands for its visibility; MobileApp builds it at 0.
            Console.WriteLine("started: " + started + ", scene 0 loaded: " + SceneLoaded(0) + ", network warning shown: " + Object.FindObjectOfType<NetworkConnectionWarning>().GetComponent<CanvasGroup>().alpha);
            Console.WriteLine("material tiles: " + Ids(tab) + " (" + withSprite + " with a sprite), pattern tiles: " + m.patternTab.TileCount);
            // Prints one line per dropdown filter with every option caption.
            foreach (var filter in m.dropDownFilter)
                Console.WriteLine(filter.name + " options: " + string.Join(", ", filter.GetComponent<Dropdown>().options.Select(o => o.text)));
            Console.WriteLine("type buttons: " + Object.FindObjectsOfType<TypeButton>().Length + ", colour filters: " + Object.FindObjectsOfType<ColorFilter>().Length);

            MobileApp.Step("Filters");
            // Filters finishes with ResetFilter, so Choose below starts on the full product list.
            Filters(m);

            MobileApp.Step("Choosing");
            Choose(m, 100003);
        }

        /// <summary>
        /// Each filter change is followed by Settle inside Click or Choose, so the printed ids
        /// reflect the settled tab.
        /// </summary>
        public static void Filters(CatalogManager m)
        {
            var tab = m.materialTabs[0];
            var tile = Find<TypeButton>("TileButton");
            Click(tile);
            Console.WriteLine("type Tile: " + Ids(tab));
            // The Tile button is clicked a second time before the colour steps, so the colour
            // results below are read after this second click.
            Click(tile);
            var dark = Find<ColorFilter>("DARKFilter");
            Click(dark);
            Console.WriteLine("colour DARK: " + Ids(tab));
            // After this loop each colour filter has been clicked once; the next loop clicks every
            // one of them again, DARK included.
            foreach (var c in Object.FindObjectsOfType<ColorFilter>().Where(c => c != dark)) Click(c);
            Console.WriteLine("every colour: " + Ids(tab));
            foreach (var c in Object.FindObjectsOfType<ColorFilter>()) Click(c);
            // Index 1 is the first option after index 0; the caption is printed so the log shows
            // which option that was.
            Choose("CollectionFilter", 1);
            Console.WriteLine("collection " + Caption("CollectionFilter") + ": " + Ids(tab));
            Choose("PatternFilter", 1);
            Console.WriteLine("and pattern " + Caption("PatternFilter") + ": " + Ids(tab));
            // The index comes from the option whose text equals noneSelectionValueName; FindIndex
            // gives -1 when no option matches.
            Choose("CollectionFilter", Find<Dropdown>("CollectionFilter").options.FindIndex(o => o.text == DropDownFilter.noneSelectionValueName));
            Console.WriteLine("collection None: " + Ids(tab));
            Choose("TypeFilter", 1);
            Console.WriteLine("type dropdown " + Caption("TypeFilter") + ": " + Ids(tab));
            // The reset is called on the manager directly rather than through a button, and Settle
            // then gives the tabs frames to refill.
            m.ResetFilter();
            Settle();
            Console.WriteLine("reset: " + Ids(tab));
        }

        /// <summary>
        /// MobileApp.Selection wires this Button's onClick to the SelectionButton's Click, so
        /// invoking it runs the same path as a finger tap.
        /// </summary>
        public static void Click(SelectionButton b)
        {
            b.GetComponent<Button>().onClick.Invoke();
            Settle();
        }

        /// <summary>
        /// Dropdown.value fires onValueChanged only when the value actually changes, so choosing
        /// the option already shown does nothing.
        /// </summary>
        public static void Choose(string dropdown, int option)
        {
            Find<Dropdown>(dropdown).value = option;
            Settle();
        }

        static string Caption(string dropdown) => Find<Dropdown>(dropdown).captionText.text;

        /// <summary>
        /// Polls up to 2000 frames for the product to be selected in the first material tab and for
        /// the pattern tab to hold a selection (an id of 0 or more).
        /// </summary>
        public static void Choose(CatalogManager m, int productId)
        {
            Tap(m.materialTabs[0], productId);
            bool selected = EngineHost.FramesUntil(() => m.materialTabs[0].SelectedId == productId && m.patternTab.SelectedId >= 0, 2000);
            Settle();
            Console.WriteLine("product " + productId + " selected: " + selected + ", patterns shown: " + Ids(m.patternTab) + ", pattern chosen: " + m.patternTab.SelectedId);
            Console.WriteLine("joint tab active: " + m.jointTab.Active + ", joint colours: " + Ids(m.jointTab) + ", slider shown: " + Object.FindObjectOfType<JointSlider>().Active);
            // Patterns are tried from the highest id down. Each one gets up to 60 frames to
            // activate the second material tab, and the loop stops at the first that does. If none
            // does, nothing is printed.
            foreach (int pattern in Visible(m.patternTab).Reverse())
            {
                Tap(m.patternTab, pattern);
                if (!EngineHost.FramesUntil(() => m.materialTabs[1].Active, 60)) continue;
                Settle();
                Console.WriteLine("two-material pattern " + pattern + ": second material tab active, its choice: " + m.materialTabs[1].SelectedId);
                break;
            }
        }

        /// <summary>
        /// The floor counts as laid only when the shader is up to date, the floor is ready and Laid
        /// agrees, all within 2000 frames.
        /// </summary>
        public static bool WaitFloor(CatalogManager m) => EngineHost.FramesUntil(() => m.shaderUpToDate && m.curShaderManager.floorReadyLoaded && Laid(m), 2000);

        /// <summary>The floor's own selection is what the tabs, the compass and the joint menu show.</summary>
        static bool Laid(CatalogManager m)
        {
            // For example, with materialCount 1, only the single id in tileData is compared,
            // against materialTabs[0].SelectedId. The expected joint width is 0 while the slider
            // is hidden, and the expected joint colour is white while the joint tab is inactive.
            var g = m.curShaderManager;
            var s = g.curSelection;
            var slider = Object.FindObjectOfType<JointSlider>();
            return s != null && s.patternId == m.patternTab.SelectedId && s.rotation == Find<AngleInput>("LayingDirectionJoystick").CurRotation &&
                   s.tileData.Select(t => t.id).SequenceEqual(m.materialTabs.Take(s.materialCount).Select(t => t.SelectedId)) &&
                   g.jointWidth == (slider.Active ? slider.JointWidth : 0) && g.jointColor == (m.jointTab.Active ? m.jointTab.GetSelectedColor() : Color.white);
        }

        /// <summary>Lays every pattern, a laying direction and joint changes on the ground the gallery made current.</summary>
        public static void Floor(CatalogManager m)
        {
            var ground = m.curShaderManager;
            // HashSet.Add returns false for a pattern already in the set. The lazy Where below
            // therefore lays each pattern once, with the first product that shows it.
            var laid = new System.Collections.Generic.HashSet<int>();
            foreach (int product in Visible(m.materialTabs[0]))
            {
                Tap(m.materialTabs[0], product);
                // The wait's result is ignored; Settle then lets the pattern tab refill for the
                // new product.
                EngineHost.FramesUntil(() => m.materialTabs[0].SelectedId == product, 2000);
                Settle();
                foreach (int pattern in Visible(m.patternTab).Where(laid.Add))
                {
                    Tap(m.patternTab, pattern);
                    bool ok = WaitFloor(m);
                    Console.WriteLine("product " + product + ", pattern " + ground.curSelection.pattern + ": laid " + ok + ", " + Describe(ground));
                }
            }
            // Returns to the product Choose selected in Run before the compass and joint changes.
            Tap(m.materialTabs[0], 100003);
            EngineHost.FramesUntil(() => m.materialTabs[0].SelectedId == 100003, 2000);
            Console.WriteLine("product 100003 again: laid " + WaitFloor(m) + ", " + Describe(ground));
            var compass = Find<AngleInput>("LayingDirectionJoystick");
            Turn(compass);
            Console.WriteLine("laying direction " + compass.CurRotation + ": laid " + WaitFloor(m) + ", " + Describe(ground));
            var slider = Object.FindObjectOfType<JointSlider>();
            // The Slider clamps the raised value to its own range.
            slider.slider.value += 1;
            Console.WriteLine("joint width " + slider.JointWidth + ": laid " + WaitFloor(m) + ", " + Describe(ground));
            // Visible is sorted, so Last is the highest joint colour id shown.
            int colour = Visible(m.jointTab).Last();
            Tap(m.jointTab, colour);
            Console.WriteLine("joint colour " + colour + ": laid " + WaitFloor(m) + ", " + Describe(ground));
            // There is no separate wait for the selection here; WaitFloor covers the product
            // change and the new joint palette.
            Tap(m.materialTabs[0], 100005);
            Console.WriteLine("product 100005, another joint palette: laid " + WaitFloor(m) + ", joint colours " + Ids(m.jointTab) + ", chosen " + m.jointTab.SelectedId + ", " + Describe(ground));
            // Newlines are replaced so the info text prints on one line.
            Console.WriteLine("info box: " + m.infoBox.infoText.text.Replace("\n", " | "));
        }

        /// <summary>Turns the laying-direction joystick to 90 degrees as a finger does: pressed and let go right of its centre.</summary>
        public static void Turn(AngleInput compass)
        {
            // Both events share one PointerEventData, so the press and the release fall at the
            // same point with no drag between them.
            var finger = new PointerEventData(EventSystem.current) { position = (Vector2)compass.transform.position + new Vector2(100, 0) };
            compass.OnPointerDown(finger);
            compass.OnPointerUp(finger);
        }

        public static string Describe(PatternShaderManager g)
        {
            var mat = g.m_Material;
            // Prints "none" when the float array comes back null; otherwise it prints the first
            // six ids. The two texture slots are printed as True or False for whether they are
            // set.
            var ids = mat.GetFloatArray("_ArrayTextureID");
            return "textures " + (ids == null ? "none" : string.Join(" ", ids.Take(6))) + ", rotation " + g.globalShaderRotation +
                   ", joint " + g.jointWidth + " " + g.jointColor + ", tile texture " + ((mat.GetTexture("_TexArray01") != null) + " " + (mat.GetTexture("_TexArray02") != null));
        }
    }
}
