/*
 * Drives the gallery tab of the photo screen and switches that screen between taking photos and
 * editing them. It listens to the photo tab manager's gallery-changed event and passes the photo
 * counts to its own animator. When pressed, it opens only if the manager reports tiles, and
 * ActivatePhotoManipulation then shows or hides three canvas groups in opposite directions and
 * tells the manager which mode to enter. The manager is looked up by type on each use, so an
 * instance must exist in the scene.
 */
using de.garneno.EB.Universal.UI;
using UnityEngine;

namespace de.garneno.EB.Mobile.UI
{
    public class GalleryTabButton : TabButton
    {
        public CanvasGroup photoManipulationCanvas;
        public CanvasGroup blendOutCanvas;
        public CanvasGroup photoTakingCanvas;
        public Animator tabAnimator;
        private Animator galleryTabAnim;
        protected override void Start()
        {
            base.Start();
            PhotoTabManager tabMgr = FindObjectOfType<PhotoTabManager>();
            tabMgr.PhotoGalleryChangedContent += GalleryChanged;
            galleryTabAnim = GetComponent<Animator>();
        }

        private void GalleryChanged(object sender, PhotoGalleryContentChangedEventArgs e)
        {
            // The counts combine into one animator integer: 2 when any photo is available, plus 1
            // when any is being worked on. For example, 3 available and 0 working gives 2, and 0
            // available with 1 working gives 1.
            int state = 0;
            if (e.AvailablePhotos > 0)
            {
                if(e.WorkingPhotos > 0)
                {
                    state = 3;
                }
                else
                {
                    state = 2;
                }
            }
            else
            {
                if(e.WorkingPhotos > 0)
                {
                    state = 1;
                }
                else
                {
                    state = 0;
                }
            }

            Debug.Log("GalleryChanged a: " + e.AvailablePhotos + " w: " + e.WorkingPhotos + " state: " + state);
            galleryTabAnim.SetInteger("state", state);
        }

        public override void SetAsLastSibiling()
        {
            PhotoTabManager tileMgr = FindObjectOfType<PhotoTabManager>();
            Debug.Log("TileCount: " + tileMgr.TileCount + " available: " + tileMgr.PhotoAvailable);
            // With no tiles nothing happens, so the current tab stays open. Otherwise every tab of
            // the same group is closed before this one opens, as in the base version.
            if (tileMgr.TileCount > 0)
            {
                Debug.Log(name + " set as last sibiling");
                foreach (TabButton tabBtn in FindObjectsOfType<TabButton>())
                {
                    if (tabBtn.tabGroupCode == tabGroupCode)
                    {
                        tabBtn.EnableTabAndView(false);
                    }
                }
                ActivatePhotoManipulation(true);
                EnableTabAndView(true);
            }
        }

        public void ActivatePhotoManipulation(bool active)
        {
            PhotoTabManager tabMgr = FindObjectOfType<PhotoTabManager>();
            // Deactivation always applies. Activation is ignored while the manager has no tiles,
            // which leaves every canvas as it was.
            if (!active || (active && tabMgr.TileCount > 0))
            {
                photoManipulationCanvas.alpha = active ? 1 : 0;
                photoManipulationCanvas.interactable = active;
                photoManipulationCanvas.blocksRaycasts = active;
                blendOutCanvas.alpha = active ? 1 : 0;
                blendOutCanvas.interactable = active;
                blendOutCanvas.blocksRaycasts = active;
                // The photo taking canvas always gets the inverse state, so photo taking and
                // manipulation are never shown or clickable together.
                photoTakingCanvas.alpha = active ? 0 : 1;
                photoTakingCanvas.interactable = !active;
                photoTakingCanvas.blocksRaycasts = !active;
                tabAnimator.SetInteger("state", active ? 1 : 0);

                if (active)
                {
                    tabMgr.SelectPhotoIfNoSelected();
                    tabMgr.SwitchToGalleryMode();
                }
                else
                {
                    tabMgr.SwitchToPhotoMode();
                    GreyOutTab();
                }
            }
        }
    }
}
