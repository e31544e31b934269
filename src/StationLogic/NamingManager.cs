using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Gives new objects names that are not yet used in their station: base name, "_" and the
    /// first free number (Frame_1, Frame_2, ...).
    /// </summary>
    public static class NamingManager
    {
        public static string GetDefaultNameForType(Type type)
        {
            return type.Name;
        }

        public static string GetUniqueNameForType(Type type, Station scope)
        {
            return GetUniqueNameFromBaseName(GetDefaultNameForType(type), type, scope);
        }

        public static string GetUniqueNameFromBaseName(string baseName, Type type, Station scope)
        {
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (scope != null)
                CollectNames(scope, used);

            int n = 1;
            while (used.Contains(baseName + "_" + n))
                n++;
            return baseName + "_" + n;
        }

        private static void CollectNames(ProjectObject po, HashSet<string> used)
        {
            if (po.Name != null)
                used.Add(po.Name);
            foreach (ProjectObject child in po.Children)
                CollectNames(child, used);
        }
    }
}
