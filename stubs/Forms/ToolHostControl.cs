// Stand-in for the host program's tool window: the area where one tool panel at a time is shown.
using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.API.Internal.Forms
{
    public class ToolHostControl : Panel
    {
        /// <summary>The panel shown now, or null.</summary>
        public ToolControlBase ActiveTool { get; private set; }

        /// <summary>Closes the current panel, then shows this one filling the host: Activate, then the host selection.</summary>
        public void ShowTool(ToolControlBase tool)
        {
            if (tool == ActiveTool)
                return;
            if (ActiveTool != null)
                ActiveTool.CloseTool();
            ActiveTool = tool;
            tool.Dock = DockStyle.Fill;
            tool.Disposed += Tool_Disposed;
            Controls.Add(tool);
            tool.EnterHost();
        }

        private void Tool_Disposed(object sender, EventArgs e)
        {
            if (sender != ActiveTool)
                return;
            ActiveTool = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && ActiveTool != null)
                ActiveTool.CloseTool();
            base.Dispose(disposing);
        }
    }
}
