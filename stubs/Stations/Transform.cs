// Stand-in for the host program's transforms: a matrix relative to the parent, and the global one.
using System;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// Holds a matrix relative to a parent frame, taken from a given function, else the owner's
    /// parent, else identity; the global matrix is parent times local.
    /// </summary>
    public interface IHasTransform
    {
        Transform Transform { get; }
    }

    public class Transform
    {
        private readonly ProjectObject _owner;
        private readonly Func<Matrix4> _parentGlobal;
        private Matrix4 _matrix = Matrix4.Identity;

        public Transform(ProjectObject owner)
            : this(owner, null)
        {
        }

        /// <summary>A transform that hangs on the given global matrix instead of its owner's parent.</summary>
        public Transform(ProjectObject owner, Func<Matrix4> parentGlobal)
        {
            _owner = owner;
            _parentGlobal = parentGlobal;
        }

        public Matrix4 ParentGlobalMatrix
        {
            get
            {
                if (_parentGlobal != null)
                    return _parentGlobal();
                if (_owner != null && _owner.Parent != null)
                    return _owner.Parent.GetChildGlobalMatrix(_owner);
                return Matrix4.Identity;
            }
        }

        public Matrix4 Matrix
        {
            get { return _matrix; }
            set
            {
                _matrix = value;
                if (_owner != null)
                    ProjectObject.RaiseProjectObjectChanged(_owner, ProjectObjectChangeType.TransformChanged);
            }
        }

        public Matrix4 GlobalMatrix
        {
            get { return ParentGlobalMatrix * _matrix; }
            set { Matrix = ParentGlobalMatrix.Inverse() * value; }
        }
    }
}
