// Stand-in for the host program's temporary graphics: drawings in the 3D view, here only recorded until deleted.
using System.Collections.Generic;
using System.Drawing;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public enum TemporaryGraphicKind
    {
        Marker,
        Line,
        Text,
        Circle,
        Arrow,
        Frame,
        SurfaceRectangle,
        Part
    }

    /// <summary>One recorded drawing. Size: marker/arrow/frame size, circle radius, first rectangle side or part
    /// opacity. Width: line width or second rectangle side.</summary>
    public class TemporaryGraphic
    {
        private TemporaryGraphicCollection _owner;

        internal TemporaryGraphic(TemporaryGraphicCollection owner, TemporaryGraphicKind kind, Color color)
        {
            _owner = owner;
            Kind = kind;
            Color = color;
            Visible = true;
            Points = new Vector3[0];
            Matrix = Matrix4.Identity;
        }

        public TemporaryGraphicKind Kind { get; }
        public Color Color { get; }
        public Vector3[] Points { get; internal set; }
        public Matrix4 Matrix { get; internal set; }
        public double Size { get; internal set; }
        public double Width { get; internal set; }
        public string Text { get; internal set; }
        public Part Part { get; internal set; }
        public bool Visible { get; set; }

        public void Delete()
        {
            if (_owner != null)
                _owner.Remove(this);
            _owner = null;
        }
    }

    public class TemporaryGraphicCollection
    {
        private readonly List<TemporaryGraphic> _items = new List<TemporaryGraphic>();

        internal void Remove(TemporaryGraphic g)
        {
            _items.Remove(g);
        }

        private TemporaryGraphic Add(TemporaryGraphicKind kind, Color color, double size, double width, params Vector3[] points)
        {
            TemporaryGraphic g = new TemporaryGraphic(this, kind, color) { Size = size, Width = width, Points = points };
            _items.Add(g);
            return g;
        }

        private TemporaryGraphic Add(TemporaryGraphicKind kind, Color color, Matrix4 frame, double size, double width)
        {
            TemporaryGraphic g = Add(kind, color, size, width);
            g.Matrix = frame;
            return g;
        }

        public TemporaryGraphic DrawMarker(Vector3 position, double size, double width, bool onTop, Color color)
        {
            // onTop is neither stored nor used here, so every recorded marker looks the same; in
            // the host program this argument decides whether the marker is drawn in front of other
            // geometry in the 3D view.
            return Add(TemporaryGraphicKind.Marker, color, size, width, position);
        }

        public TemporaryGraphic DrawLine(Vector3 from, Vector3 to, double width, Color color)
        {
            return Add(TemporaryGraphicKind.Line, color, 0, width, from, to);
        }

        public TemporaryGraphic DrawText(Vector3 position, string text)
        {
            TemporaryGraphic g = Add(TemporaryGraphicKind.Text, Color.White, 0, 0, position);
            g.Text = text;
            return g;
        }

        public TemporaryGraphic DrawCircle(Matrix4 frame, double radius, double width, Color color)
        {
            return Add(TemporaryGraphicKind.Circle, color, frame, radius, width);
        }

        public TemporaryGraphic DrawArrow(Vector3 from, Vector3 to, double size, double width, Color color)
        {
            return Add(TemporaryGraphicKind.Arrow, color, size, width, from, to);
        }

        public TemporaryGraphic DrawFrame(Matrix4 frame, double frameSize, double lineWidth)
        {
            return Add(TemporaryGraphicKind.Frame, Color.Empty, frame, frameSize, lineWidth);
        }

        public TemporaryGraphic DrawSurfaceRectangle(Matrix4 frame, double sizeX, double sizeY, Color color)
        {
            return Add(TemporaryGraphicKind.SurfaceRectangle, color, frame, sizeX, sizeY);
        }

        public TemporaryGraphic DrawPart(Matrix4 frame, Part part, double opacity)
        {
            TemporaryGraphic g = Add(TemporaryGraphicKind.Part, Color.Empty, frame, opacity, 0);
            g.Part = part;
            return g;
        }
    }
}
