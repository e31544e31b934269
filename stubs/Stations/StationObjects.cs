// Stand-in for the host program's station objects: frames, targets, work objects, tools and components.
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class Frame : ProjectObject, IHasTransform
    {
        public Frame()
        {
            Transform = new Transform(this);
        }

        public Transform Transform { get; }
    }

    /// <summary>A target's transform is relative to its work object's object frame.</summary>
    public class RsTarget : ProjectObject, IHasTransform
    {
        public RsTarget()
        {
            Transform = new Transform(this, () => WorkObject != null ? WorkObject.ObjectFrame.GlobalMatrix : ParentGlobal());
        }

        public Transform Transform { get; }

        public RsWorkObject WorkObject { get; set; }

        private Matrix4 ParentGlobal()
        {
            return Parent != null ? Parent.GetChildGlobalMatrix(this) : Matrix4.Identity;
        }
    }

    /// <summary>A work object: a user frame, and an object frame relative to it.</summary>
    public class RsWorkObject : ProjectObject
    {
        public RsWorkObject()
        {
            UserFrame = new Transform(this);
            ObjectFrame = new Transform(this, () => UserFrame.GlobalMatrix);
        }

        public Transform UserFrame { get; }

        public Transform ObjectFrame { get; }

        public string UserFrameMechanicalUnit { get; set; } = "";

        public ProjectObject FollowObject { get; set; }

        public ProjectObject GetUserFrameFollowObject()
        {
            return FollowObject;
        }
    }

    /// <summary>Tool data; a robot-held tool's frame is relative to the flange of its task's robot.</summary>
    public class RsToolData : ProjectObject
    {
        public RsToolData()
        {
            Frame = new Transform(this, FrameParent);
        }

        public Transform Frame { get; }

        public bool RobotHold { get; set; }

        private Matrix4 FrameParent()
        {
            RsTask task = Parent as RsTask;
            if (RobotHold && task != null && task.Mechanism != null)
                return task.Mechanism.GetFlanges()[0].GlobalMatrix;
            return Parent != null ? Parent.GetChildGlobalMatrix(this) : Matrix4.Identity;
        }
    }

    public class GraphicComponent : ProjectObject, IHasTransform
    {
        public GraphicComponent()
        {
            Transform = new Transform(this, ParentGlobal);
        }

        public Transform Transform { get; }

        /// <summary>The library the component comes from; null for a local component.</summary>
        public object Library { get; set; }

        public bool Visible { get; set; } = true;

        private Matrix4 ParentGlobal()
        {
            Station station = ContainingProject as Station;
            if (station != null)
            {
                foreach (Attachment a in station.Attachments)
                {
                    Mechanism parent = a.AttachmentParent as Mechanism;
                    if (a.AttachmentChild == this && parent != null)
                        return parent.GetFlanges()[0].GlobalMatrix;
                }
            }
            return Parent != null ? Parent.GetChildGlobalMatrix(this) : Matrix4.Identity;
        }
    }

    public class GraphicComponentGroup : GraphicComponent
    {
        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }

        public override IEnumerable<ProjectObject> Children
        {
            get { return GraphicComponents; }
        }
    }

    /// <summary>A part whose geometry is a set of flat rectangular faces.</summary>
    public class Part : GraphicComponent
    {
        public Part()
        {
            Faces = new ProjectObjectCollection<Face>(this);
        }

        public ProjectObjectCollection<Face> Faces { get; }

        public override IEnumerable<ProjectObject> Children
        {
            get { return Faces; }
        }

        /// <summary>The closest point over all faces, its normal and its face; false for a part without faces.</summary>
        public bool TryGetNormalToSurface(Vector3 point, out Vector3 closestPoint, out Vector3 normal, out Face face)
        {
            closestPoint = new Vector3();
            normal = new Vector3();
            face = null;
            double best = double.MaxValue;
            foreach (Face f in Faces)
            {
                Vector3 p, n;
                if (f.GetNormalToSurface(point, out p, out n) && p.Distance(point) < best)
                {
                    best = p.Distance(point);
                    closestPoint = p;
                    normal = n;
                    face = f;
                }
            }
            return face != null;
        }
    }

    /// <summary>A flat rectangle in its part's frame: centred on the frame's origin, in its XY plane, normal along Z.</summary>
    public class Face : ProjectObject
    {
        public Face(Matrix4 frameInPart, double sizeX, double sizeY)
        {
            FrameInPart = frameInPart;
            SizeX = sizeX;
            SizeY = sizeY;
        }

        public Matrix4 FrameInPart { get; }
        public double SizeX { get; }
        public double SizeY { get; }

        /// <summary>The closest point of the face to the given global point, and the face's global normal.</summary>
        public bool GetNormalToSurface(Vector3 point, out Vector3 closestPoint, out Vector3 normal)
        {
            Part part = Parent as Part;
            Matrix4 global = (part != null ? part.Transform.GlobalMatrix : Matrix4.Identity) * FrameInPart;
            Vector3 local = global.Inverse().MultiplyPoint(point);
            local.x = System.Math.Max(-SizeX / 2, System.Math.Min(SizeX / 2, local.x));
            local.y = System.Math.Max(-SizeY / 2, System.Math.Min(SizeY / 2, local.y));
            local.z = 0;
            closestPoint = global.MultiplyPoint(local);
            normal = new Vector3(global.z);
            normal.Normalize();
            return true;
        }
    }
}
