// Stand-in for BandObjectsLib, which registers a Windows Forms UserControl with Internet Explorer
// and Explorer over COM as a toolbar band. That host is not here: this holds only what
// EmailToolbar uses, so that the toolbar builds and runs inside an ordinary window.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BandObjectsLib
{
// a toolbar band: the browser shows it in its toolbar row
public class BandObject : UserControl
{
    public string Title { get; set; }

    public Size MinSize { get; set; }
}

// how the band is shown; the browser reads it when the band is registered
[Flags]
public enum BandObjectStyle
{
    Horizontal = 1,
    ExplorerToolbar = 2,
    Standard = 4
}

[AttributeUsage(AttributeTargets.Class)]
public class BandObjectAttribute : Attribute
{
    // name and style are for the registration, which has no host here
    public BandObjectAttribute(string name, BandObjectStyle style)
    {
    }

    public string HelpText { get; set; }
}
}
