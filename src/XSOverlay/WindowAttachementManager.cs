/*
 * Records which device a window follows and hands that choice, as the enum's integer value, to the
 * shared window movement manager, which does the actual reparenting.
 */
using UnityEngine;

namespace XSOverlay
{
    public class WindowAttachementManager : MonoBehaviour
    {
        private Overlay_Manager OverlayManager;
        /// <summary>
        /// The order sets the integers passed on: None 0, Head 1, LeftHand 2, RightHand 3, so
        /// reordering changes what the movement manager receives.
        /// </summary>
        public enum DeviceToAttachTo
        {
            None, Head, LeftHand, RightHand
        }
        public DeviceToAttachTo Device2AttachTo;

        void OnEnable()
        {
            // Searched for only when not yet set, so re-enabling keeps the earlier reference.
            if(OverlayManager == null){
                OverlayManager = FindObjectOfType<Overlay_Manager>();
            }
        }

        /// <summary>
        /// Index 2 selects the right hand and 3 the left, so index 2 sends value 3; any other index
        /// changes nothing.
        /// </summary>
        public void SetParent(int index)
        {
            switch(index){
                case 0:
                    SetParentToWorld();
                    break;

                case 1:
                    SetParentToHead();
                    break;

                case 2:
                    SetParentToRightHand();
                    break;

                case 3:
                    SetParentToLeftHand();
                    break;
            }
        }

        public void SetParentToWorld()
        {
            Device2AttachTo = DeviceToAttachTo.None;
            WindowMovementManager.WMM_Inst.AttachWindowToCorrectParent((int)Device2AttachTo);
        }

        public void SetParentToHead()
        {
            Device2AttachTo = DeviceToAttachTo.Head;
            WindowMovementManager.WMM_Inst.AttachWindowToCorrectParent((int)Device2AttachTo);
        }

        public void SetParentToLeftHand()
        {
            Device2AttachTo = DeviceToAttachTo.LeftHand;
            WindowMovementManager.WMM_Inst.AttachWindowToCorrectParent((int)Device2AttachTo);
        }

        public void SetParentToRightHand()
        {
            Device2AttachTo = DeviceToAttachTo.RightHand;
            WindowMovementManager.WMM_Inst.AttachWindowToCorrectParent((int)Device2AttachTo);
        }
    }
}
