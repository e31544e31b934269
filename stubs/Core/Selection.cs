// Stand-in for the host program's selection: the objects the user has selected.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ABB.Robotics.RobotStudio
{
    public static class Selection
    {
        public static SelectionCollection SelectedObjects { get; } = new SelectionCollection();
    }

    public class SelectionCollection : IEnumerable<object>
    {
        private readonly List<object> _items = new List<object>();

        public event EventHandler Changed;

        /// <summary>The selected object when exactly one is selected, else null.</summary>
        public object SingleSelectedObject
        {
            get { return _items.Count == 1 ? _items[0] : null; }
        }

        public void Add(object item)
        {
            if (_items.Contains(item))
                return;
            _items.Add(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            if (_items.Count == 0)
                return;
            _items.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public object[] ToArray()
        {
            return _items.ToArray();
        }

        public IEnumerator<object> GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
