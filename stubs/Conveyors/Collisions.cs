// Stand-in for the host program's collision sets: settings per set, and a detector that records what it was asked.
using System.Drawing;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>The levels, in the order of the panel's combo box.</summary>
    public enum CollisionHighlightLevel
    {
        Objects,
        Parts,
        Surfaces
    }

    public class CollisionSet : ProjectObject
    {
        public CollisionSet()
        {
            Name = "CollisionSet";
        }

        public bool Active { get; set; } = true;

        public double NearMissDistance { get; set; } = 0.01;

        public Color CollisionColor { get; set; } = Color.FromArgb(128, Color.Red);

        public Color NearMissColor { get; set; } = Color.FromArgb(128, Color.Yellow);

        public bool Highlight { get; set; } = true;

        public CollisionHighlightLevel HighlightLevel { get; set; } = CollisionHighlightLevel.Objects;

        public bool ShowMarkup { get; set; }

        public bool IncludeInvisible { get; set; }

        /// <summary>How often the set was checked, and the last detector call on it ("Checked", "Reset" or null).</summary>
        public int CheckCount { get; internal set; }

        public string LastAction { get; internal set; }
    }

    /// <summary>No geometry is tested: each call is recorded on the set.</summary>
    public static class CollisionDetector
    {
        public static bool AutoCheck { get; set; } = true;

        public static void CheckCollisions(CollisionSet set)
        {
            set.CheckCount++;
            set.LastAction = "Checked";
            ProjectObject.RaiseProjectObjectChanged(set, ProjectObjectChangeType.PropertyChanged);
        }

        public static void ResetCollisions(CollisionSet set)
        {
            set.LastAction = "Reset";
            ProjectObject.RaiseProjectObjectChanged(set, ProjectObjectChangeType.PropertyChanged);
        }
    }
}
