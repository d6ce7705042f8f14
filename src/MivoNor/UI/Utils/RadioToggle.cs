/*
 * A Toggle that treats every RadioToggle under the same parent as one group: turning one on turns
 * the others off, and the last one on can't be turned off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

namespace MivoNor.UI.Utils
{
    public class RadioToggle : Toggle
    {
        protected override void Start()
        {
            base.Start();

            // If no toggle in the group is on at start, this one turns itself on.
            if(!GetAllTogglesInGroup().Any(t => t.isOn))
            {
                isOn = true;
            }

            onValueChanged.AddListener(OnValueChanged);
        }

        private RadioToggle[] GetAllTogglesInGroup()
        {
            // GetComponentsInChildren also finds deeper descendants of the parent, not only
            // siblings.
            return transform.parent.GetComponentsInChildren<RadioToggle>();
        }

        private System.Collections.Generic.IEnumerable<RadioToggle> GetOtherToggles()
        {
            return GetAllTogglesInGroup().Where(t => t != this);
        }

        private void OnValueChanged(bool val)
        {
            var otherToggles = GetOtherToggles();
            
            // If this toggle is forced off while no other toggle is on, turn it back on
            if(val == false)
            {
                if(!otherToggles.Any(t => t.isOn))
                {
                    isOn = true;
                    return;
                }
            }
            
            // Each switched-off toggle runs its own handler, which sees this one on and so doesn't
            // turn itself back on.
            foreach(var o in otherToggles)
            {
                o.isOn = false;
            }
        }
    }
}
