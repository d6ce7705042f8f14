/*
 * Contract for platform-specific alerts: show, dismiss, a dismiss callback and named events with
 * string values.
 */
using System;

namespace PaperPlaneTools {
    public interface IAlertPlatformAdapter
    {
        void SetOnDismiss(Action action);
        void Show(Alert alert);
        void Dismiss();
        void HandleEvent(string name, string value);
    }
}
