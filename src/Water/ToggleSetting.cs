/*
 * Drives an on/off switch whose state is shown by two knob images and reported through
 * onToggleChanged; OnClick flips it and notifies listeners.
 */
using Five;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Water
{
    public class ToggleSetting : MonoBehaviour
    {
        bool isOn;
        public bool IsOn => isOn;

        public Image knobOn;
        public Image knobOff;

        public OnToggleChangedEvent onToggleChanged = new OnToggleChangedEvent();
        
        public void SetState(bool isOn, bool invokeEvent)
        {
            this.isOn = isOn;

            knobOn.gameObject.SetActive(isOn);
            // knobOff copies knobOn's own active flag, so exactly one knob shows.
            knobOff.gameObject.SetActive(!knobOn.gameObject.activeSelf);

            // With invokeEvent false, the state and knobs update without firing listeners.
            if (invokeEvent)
            {
                onToggleChanged.Invoke(isOn);
            }
        }

        public void OnClick()
        {
            SetState(!isOn, true);
        }

        public class OnToggleChangedEvent : UnityEvent<bool> {}
    }
}
