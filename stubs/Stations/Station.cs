// Stand-in for the host program's station: the open project with its frames, components and controllers.
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class Station : Project
    {
        private Transform _ucs;

        public Station()
        {
            Transform = new Transform(this);
            Frames = new ProjectObjectCollection<Frame>(this);
            GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this);
            Irc5Controllers = new ProjectObjectCollection<RsIrc5Controller>(this);
            Attachments = new ProjectObjectCollection<Attachment>(this);
            CollisionSets = new ProjectObjectCollection<CollisionSet>(this);
            _ucs = Transform;
        }

        public static Station ActiveStation
        {
            get { return ActiveProject as Station; }
        }

        /// <summary>Graphics are redrawn by the host; there is no 3D view here.</summary>
        public static void UpdateGraphics(bool force)
        {
        }

        public Transform Transform { get; }

        public ProjectObjectCollection<Frame> Frames { get; }

        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }

        public ProjectObjectCollection<RsIrc5Controller> Irc5Controllers { get; }

        public ProjectObjectCollection<Attachment> Attachments { get; }

        public ProjectObjectCollection<CollisionSet> CollisionSets { get; }

        public List<SimulationConfiguration> SimulationConfigurations { get; } = new List<SimulationConfiguration>();

        public TemporaryGraphicCollection TemporaryGraphics { get; } = new TemporaryGraphicCollection();

        public RsTask ActiveTask { get; set; }

        public event EventHandler UCSChanged;

        public Transform UCS
        {
            get { return _ucs; }
            set
            {
                _ucs = value;
                UCSChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override IEnumerable<ProjectObject> Children
        {
            get
            {
                return Frames.Cast<ProjectObject>().Concat(GraphicComponents).Concat(Irc5Controllers).Concat(CollisionSets);
            }
        }

        internal override Matrix4 GetChildGlobalMatrix(ProjectObject child)
        {
            return Transform.GlobalMatrix;
        }
    }

    /// <summary>A component hung on a mechanism's first flange, as a robot on a track.</summary>
    public class Attachment : ProjectObject
    {
        public ProjectObject AttachmentParent { get; set; }
        public ProjectObject AttachmentChild { get; set; }
    }
}
