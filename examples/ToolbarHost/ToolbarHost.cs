// Example host: does the browser's part, which is not here. It creates the real toolbar,
// shows it along the top of a window as the browser's toolbar row would, and runs the message loop.
using System;
using System.Windows.Forms;

namespace ToolbarHost
{
public class ToolbarHost : Form
{
    public readonly EmailToolbar.EmailToolbar Toolbar = new EmailToolbar.EmailToolbar();

    public ToolbarHost()
    {
        Text = "Toolbar Host";
        Width = 700;
        // Docked to the top, the toolbar spans the window's width and keeps its own height, as a
        // toolbar row does.
        Toolbar.Dock = DockStyle.Top;
        Controls.Add(Toolbar);
    }

    [STAThread]
    static void Main()
    {
        Application.Run(new ToolbarHost());
    }
}
}
