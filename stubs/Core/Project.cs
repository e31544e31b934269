// Stand-in for the host program's project: the open project and its undo context.
using System;
using System.Collections.Generic;

namespace ABB.Robotics.RobotStudio
{
    public class Project : ProjectObject
    {
        private static Project _active;

        public static Project ActiveProject
        {
            get { return _active; }
            set
            {
                _active = value;
                ActiveProjectChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static event EventHandler ActiveProjectChanged;

        public static UndoContext UndoContext { get; } = new UndoContext();
    }

    /// <summary>Records undo steps by name; nested steps fold into the outermost one.</summary>
    public class UndoContext
    {
        private string _name;

        public List<string> Steps { get; } = new List<string>();

        public int OpenSteps { get; private set; }

        public void BeginUndoStep()
        {
            BeginUndoStep("");
        }

        public void BeginUndoStep(string name)
        {
            if (OpenSteps++ == 0)
                _name = name;
        }

        public void EndUndoStep()
        {
            if (OpenSteps == 0)
                throw new InvalidOperationException("No undo step is open.");
            if (--OpenSteps == 0)
                Steps.Add(_name);
        }
    }
}
