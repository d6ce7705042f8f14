/*
 * Input field that looks up InputField's non-public AssignPositioningIfNeeded once at Start and
 * calls it after every LateUpdate; if the lookup finds nothing, the call is skipped.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace MivoNor.UI.Utils
{
    public class StretchyInputField : InputField {

        MethodInfo assignPositioningIfNeededFunc;

        protected override void Start()
        {
            base.Start();

            var t = typeof(InputField);
            assignPositioningIfNeededFunc = t.GetMethod("AssignPositioningIfNeeded", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (assignPositioningIfNeededFunc != null)
                assignPositioningIfNeededFunc.Invoke(this, new object[] { });

        }
    }
}
