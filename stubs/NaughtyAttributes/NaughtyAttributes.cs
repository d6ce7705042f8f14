// Stand-in for NaughtyAttributes: Inspector-only attributes, with no effect at run time.
using System;

namespace NaughtyAttributes
{
    public sealed class ShowIfAttribute : Attribute { public ShowIfAttribute(string condition) { } }
    public sealed class HideIfAttribute : Attribute { public HideIfAttribute(string condition) { } }
    public sealed class SliderAttribute : Attribute { public SliderAttribute(float min, float max) { } }
    public sealed class ButtonAttribute : Attribute { }
}
