// Stand-in for the host program's options store, with the host's defaults for the keys the panels read.
using System.Collections.Generic;

namespace ABB.Robotics.RobotStudio
{
    public static class Options
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        // The host's defaults by key, whatever the section: the two jog panels' step sizes,
        // in the display unit (mm or degrees).
        private static readonly Dictionary<string, object> _defaults = new Dictionary<string, object>
        {
            { "JointJogTool.StepSize", 1.0 },
            { "LinearJogTool.StepSize", 1.0 },
        };

        public static object GetValue(string category, string name)
        {
            object value;
            string key = category + "/" + name;
            if (_values.TryGetValue(key, out value) || _defaults.TryGetValue(name, out value))
                return value;
            return null;
        }

        public static void SetValue(string category, string name, object value)
        {
            _values[category + "/" + name] = value;
        }
    }
}
