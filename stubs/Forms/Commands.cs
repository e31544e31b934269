// Stand-in for the host program's commands and tool windows: buttons by id, their enable check and execution.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

    public class UpdateCommandUIEventArgs : EventArgs
    {
        public bool Enabled { get; set; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
    }

    public class CommandBarControl
    {
        internal CommandBarControl(string id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }

        public string Caption { get; }
    }

    public class CommandBarButton : CommandBarControl
    {
        private static readonly List<CommandBarButton> _buttons = new List<CommandBarButton>();

        internal CommandBarButton(string id, string caption) : base(id, caption)
        {
        }

        /// <summary>The registered buttons, in registration order.</summary>
        public static IEnumerable<CommandBarButton> All
        {
            get { return _buttons.AsReadOnly(); }
        }

        public event UpdateCommandUIEventHandler UpdateCommandUI;

        public event ExecuteCommandEventHandler ExecuteCommand;

        /// <summary>The button registered under id, or null.</summary>
        public static CommandBarButton FromID(string id)
        {
            return _buttons.Find(b => b.Id == id);
        }

        internal static CommandBarButton Register(string id, string caption)
        {
            CommandBarButton button = FromID(id);
            if (button == null)
            {
                button = new CommandBarButton(id, caption);
                _buttons.Add(button);
            }
            return button;
        }

        /// <summary>Asks the handlers whether the command is enabled (disabled unless one enables it).</summary>
        public bool QueryEnabled()
        {
            UpdateCommandUIEventArgs e = new UpdateCommandUIEventArgs();
            UpdateCommandUI?.Invoke(this, e);
            return e.Enabled;
        }

        /// <summary>Runs the command, as a click on the button does.</summary>
        public void Execute()
        {
            ExecuteCommand?.Invoke(this, new ExecuteCommandEventArgs());
        }
    }

    public static class ToolControlManager
    {
        private static readonly Dictionary<string, ToolHostControl> _hosts = new Dictionary<string, ToolHostControl>();

        /// <summary>Makes the command (caption = id) whose panels open in the given host.</summary>
        public static void RegisterToolCommand(string id, ToolHostControl host)
        {
            CommandBarButton.Register(id, id);
            _hosts[id] = host;
        }

        /// <summary>Creates a panel of the given type and shows it in the host registered for id.</summary>
        public static void ShowTool(Type controlType, string id)
        {
            if (controlType == null)
                throw new ArgumentNullException("controlType");
            ToolHostControl host;
            if (!_hosts.TryGetValue(id, out host) || host == null)
                throw new InvalidOperationException("No tool host is registered for command " + id);
            ToolControlBase tool;
            try
            {
                tool = (ToolControlBase)Activator.CreateInstance(controlType);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            host.ShowTool(tool);
        }
    }
}
