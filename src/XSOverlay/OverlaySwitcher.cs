using System.Collections.Generic;
using UnityEngine;

namespace XSOverlay
{
    /// <summary>
    /// The window switcher (API command WindowSwitcher). The first call brings the active windows
    /// up in a small grid in front of the head, each marked for the switcher grab: Raycaster takes
    /// the window a pointer grabs to that hand, and the other windows go back where they were. A
    /// second call puts every window back.
    /// </summary>
    public class OverlaySwitcher : MonoBehaviour
    {
        public static OverlaySwitcher Instance;

        public float Distance = 0.6f;
        public float PreviewWidth = 0.2f;
        public float Spacing = 0.05f;
        public int Columns = 4;

        private struct Placement
        {
            public Unity_Overlay Overlay;
            public Vector3 Position;
            public Quaternion Rotation;
            public float Width;
        }

        // The windows the switcher brought up, with where they were before.
        private readonly List<Placement> Placements = new List<Placement>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            XSOEventSystem.OnGrabbedOrDroppedOverlay += OnGrabbedOrDroppedOverlay;
        }

        private void OnDisable()
        {
            XSOEventSystem.OnGrabbedOrDroppedOverlay -= OnGrabbedOrDroppedOverlay;
            PutBack(null);
        }

        public void OverlaySwitchInput()
        {
            if (Placements.Count > 0)
            {
                PutBack(null);
                return;
            }

            // Windows attached to a device keep their place: their transform is relative to it.
            List<Unity_Overlay> overlays = Overlay_Manager.Instance.ActiveOverlayComponents.FindAll(o => o != null && o.gameObject.activeSelf && !o.IsAttachedToDevice);
            if (overlays.Count == 0) return;

            Transform head = Overlay_Manager.Instance.head;
            Quaternion facing = Quaternion.Euler(0, head.eulerAngles.y, 0);
            Vector3 centre = head.position + facing * Vector3.forward * Distance;
            int columns = Mathf.Min(Columns, overlays.Count);
            int rows = (overlays.Count + columns - 1) / columns;
            float pitch = PreviewWidth + Spacing;

            for (int i = 0; i < overlays.Count; i++)
            {
                Unity_Overlay overlay = overlays[i];
                Placements.Add(new Placement
                {
                    Overlay = overlay,
                    Position = overlay.transform.position,
                    Rotation = overlay.transform.rotation,
                    Width = overlay.widthInMeters
                });

                float x = (i % columns - (columns - 1) * 0.5f) * pitch;
                float y = ((rows - 1) * 0.5f - i / columns) * pitch;
                overlay.transform.position = centre + facing * new Vector3(x, y, 0);
                WindowMovementManager.PointTowardsTargetInstant(head.position, overlay.transform);
                overlay.widthInMeters = PreviewWidth;

                overlay.IsSwitcherGrab = true;
                overlay.IsSwitcherGrabFlag = true;
                overlay.IsSwitcherScaleable = true;
            }
        }

        // A grabbed switcher window stays marked until Raycaster has taken it to the hand (it
        // reads the marks right after this event); the others go back. Dropping it clears its
        // marks.
        private void OnGrabbedOrDroppedOverlay(Unity_Overlay overlay, Raycaster.DeviceIdxFetch device, bool grabbed)
        {
            if (!grabbed)
            {
                if (overlay != null && overlay.IsSwitcherGrabFlag)
                {
                    ClearMarks(overlay);
                }
                return;
            }

            if (Placements.Exists(p => p.Overlay == overlay))
            {
                PutBack(overlay);
            }
        }

        private void PutBack(Unity_Overlay picked)
        {
            foreach (Placement placement in Placements)
            {
                Unity_Overlay overlay = placement.Overlay;
                if (overlay == null || overlay == picked) continue;

                overlay.transform.position = placement.Position;
                overlay.transform.rotation = placement.Rotation;
                overlay.widthInMeters = placement.Width;
                ClearMarks(overlay);
            }

            Placements.Clear();
        }

        private void ClearMarks(Unity_Overlay overlay)
        {
            overlay.IsSwitcherGrab = false;
            overlay.IsSwitcherGrabFlag = false;
            overlay.IsSwitcherScaleable = false;
        }
    }
}
