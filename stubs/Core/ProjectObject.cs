// Stand-in for the host program's project object model: named objects in a tree, with a change event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio
{
    public enum ProjectObjectChangeType
    {
        ItemAdded,
        ItemRemoved,
        GeometryChanged,
        TransformChanged,
        TransformChange = TransformChanged,
        RefCoordSysChange,
        PropertyChanged
    }

    public class ProjectObjectChangedEventArgs : EventArgs
    {
        public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType)
        {
            ChangedObject = changedObject;
            ChangeType = changeType;
        }

        public ProjectObject ChangedObject { get; }
        public ProjectObjectChangeType ChangeType { get; }
    }

    public delegate void ProjectObjectChangedEventHandler(object sender, ProjectObjectChangedEventArgs e);

    public class ProjectObject
    {
        public string Name { get; set; }

        public ProjectObject Parent { get; set; }

        /// <summary>The nearest project above this object; null once it is removed from its project.</summary>
        public Project ContainingProject
        {
            get
            {
                for (ProjectObject po = Parent; po != null; po = po.Parent)
                {
                    if (po is Project)
                        return (Project)po;
                }
                return null;
            }
        }

        public virtual IEnumerable<ProjectObject> Children
        {
            get { return Enumerable.Empty<ProjectObject>(); }
        }

        public static event ProjectObjectChangedEventHandler ProjectObjectChanged;

        public static void RaiseProjectObjectChanged(ProjectObject o, ProjectObjectChangeType changeType)
        {
            ProjectObjectChanged?.Invoke(o, new ProjectObjectChangedEventArgs(o, changeType));
        }

        /// <summary>The global matrix that the transforms of this object's children hang on.</summary>
        internal virtual Matrix4 GetChildGlobalMatrix(ProjectObject child)
        {
            IHasTransform t = this as IHasTransform;
            if (t != null)
                return t.Transform.GlobalMatrix;
            return Parent != null ? Parent.GetChildGlobalMatrix(this) : Matrix4.Identity;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ProjectObjectCollection<T> : IEnumerable<T> where T : ProjectObject
    {
        private readonly List<T> _items = new List<T>();
        private readonly ProjectObject _owner;

        public ProjectObjectCollection(ProjectObject owner)
        {
            _owner = owner;
        }

        public int Count { get { return _items.Count; } }

        public void Add(T item)
        {
            _items.Add(item);
            item.Parent = _owner;
            ProjectObject.RaiseProjectObjectChanged(item, ProjectObjectChangeType.ItemAdded);
        }

        public bool Remove(T item)
        {
            if (!_items.Remove(item))
                return false;
            item.Parent = null;
            ProjectObject.RaiseProjectObjectChanged(item, ProjectObjectChangeType.ItemRemoved);
            return true;
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
