/*
 * Drives the frame-creation and frame-alignment panels end to end inside a TestHost. Each test
 * opens a panel with Show, fills its named controls through TestHost.Get and presses a button. It
 * then reads back the resulting frame, target or part pose, the selection and the last Logger
 * message. Poses are compared column by column through Pose and Near: only the three axes and the
 * origin are checked, each to 1e-6. MessageShownBy lets a test run a panel action that raises a
 * modal message box without blocking, and returns the box's string fields for the asserts.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Xunit;

namespace ValleTia.ObjectToolControls.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Compares only x, y and z of v, each within 1e-6; the w component of an axis or origin
        /// column is never checked.
        /// </summary>
        private static void Near(double[] expected, Vector4 v) =>
            Assert.Equal(expected, new[] { v.x, v.y, v.z }, (a, b) => Math.Abs(a - b) < 1e-6);

        /// <summary>
        /// Checks a pose column by column: the X, Y and Z axis directions, then the origin t, all
        /// expressed in the same frame as m.
        /// </summary>
        private static void Pose(Matrix4 m, double[] x, double[] y, double[] z, double[] t)
        {
            Near(x, m.x);
            Near(y, m.y);
            Near(z, m.z);
            Near(t, m.t);
        }

        private static double[] V(double x, double y, double z) => new[] { x, y, z };

        /// <summary>
        /// Sets m through Transform.Matrix before adding the frame to Station.Frames, so panels and
        /// pickers can reach it; the frame is returned for later pose checks.
        /// </summary>
        private static Frame AddFrame(TestHost t, string name, Matrix4 m)
        {
            Frame f = new Frame { Name = name };
            f.Transform.Matrix = m;
            t.Station.Frames.Add(f);
            return f;
        }

        /// <summary>Runs act and closes the message box it shows; returns the box's texts, or null if none was shown.</summary>
        private static string MessageShownBy(Action act)
        {
            string text = null;
            // A Windows Forms timer ticks on the UI thread, so it still fires while act is blocked
            // inside the modal message loop of the box.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The first modal open form is taken as the message box; until one appears the
                // tick does nothing and polling continues.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (box == null)
                    return;
                // Stopping before reading and closing keeps a later tick from touching another
                // modal form.
                timer.Stop();
                // The box's text is gathered from all its private string fields joined with |,
                // which is why callers use Contains rather than equality.
                text = string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                box.Close();
            };
            timer.Start();
            // act returns only after the tick has closed the box, or at once if no box was shown.
            act();
            // Stopped again so a timer left running cannot close a box from a later test; text
            // stays null when no modal form ever appeared.
            timer.Stop();
            return text;
        }

        [Fact]
        public void CreateFrameInRotatedUcsGetsComposedMatrixUniqueNameSelectionAndLog()
        {
            using (TestHost t = new TestHost())
            {
                Frame frame1 = t.Find<Frame>("Frame1");   // at (0.5, 1.0, 0.3), turned 90 degrees about Z
                // With the UCS set to Frame1 and the reference combo on UCS, the entered pose is
                // composed as Frame1 times local: Rz 90 takes local (0.1, 0.2, 0.3) to (-0.2, 0.1,
                // 0.3), plus (0.5, 1.0, 0.3) gives (0.3, 1.1, 0.6), and Rz 90 twice is Rz 180, so
                // X becomes (-1, 0, 0) and Y (0, -1, 0).
                t.Station.UCS = frame1.Transform;
                CreateFrame p = t.Show<CreateFrame>();
                TestHost.Get<ReferenceComboBox>(p, "referenceComboBox1").SelectedIndex = 1;   // UCS
                TestHost.Get<PositionControl>(p, "positionControl1").Value = new Vector3(0.1, 0.2, 0.3);
                TestHost.Get<OrientationControl>(p, "orientationControl1").Value = new Vector3(0, 0, Math.PI / 2);
                TestHost.Click(p, "buttonCreate");

                // The new frame must be the only selected object; names count up from Frame_1, as
                // the second create shows.
                Frame f = Assert.IsType<Frame>(Assert.Single(Selection.SelectedObjects));
                Assert.Equal("Frame_1", f.Name);
                Assert.Contains(f, t.Station.Frames);
                Pose(f.Transform.GlobalMatrix, V(-1, 0, 0), V(0, -1, 0), V(0, 0, 1), V(0.3, 1.1, 0.6));
                Assert.Equal("Frame Frame_1 created.", Logger.Messages.Last().Text);

                TestHost.Get<CheckBox>(p, "checkBox1").Checked = true;   // set as UCS
                // A second create with the same inputs gets Frame_2, and Assert.Same requires its
                // Transform object itself to become the station UCS, not a copy of its values.
                TestHost.Click(p, "buttonCreate");
                Frame f2 = (Frame)Selection.SelectedObjects.SingleSelectedObject;
                Assert.Equal("Frame_2", f2.Name);
                Assert.Same(f2.Transform, t.Station.UCS);
            }
        }

        [Fact]
        public void ThreePointFrameFromOriginPointOnXAndPointInXY()
        {
            using (TestHost t = new TestHost())
            {
                CreateFrameFromThreePoints p = t.Show<CreateFrameFromThreePoints>();
                // The first point is the origin, the second fixes X and the third only fixes the
                // XY plane: X is (0, 0.5, 0) normalised to (0, 1, 0); the part of (-0.5, 0.2, 0)
                // square to X is (-0.5, 0, 0), so Y is (-1, 0, 0) and Z = X × Y = (0, 0, 1).
                TestHost.Get<PositionControl>(p, "positionControl1").Value = new Vector3(0.5, 0.5, 0);
                TestHost.Get<PositionControl>(p, "positionControl2").Value = new Vector3(0.5, 1.0, 0);
                TestHost.Get<PositionControl>(p, "positionControl3").Value = new Vector3(0, 0.7, 0);
                TestHost.Click(p, "buttonCreate");

                Frame f = Assert.IsType<Frame>(Assert.Single(Selection.SelectedObjects));
                Assert.Equal("Frame_1", f.Name);
                Pose(f.Transform.GlobalMatrix, V(0, 1, 0), V(-1, 0, 0), V(0, 0, 1), V(0.5, 0.5, 0));
                Assert.Equal("Frame Frame_1 created.", Logger.Messages.Last().Text);
            }
        }

        [Fact]
        public void ThreePointFrameRules()
        {
            using (TestHost t = new TestHost())
            {
                CreateFrameFromThreePoints p = t.Show<CreateFrameFromThreePoints>();
                // pc[0], pc[1] and pc[2] are positionControl1, 2 and 3 in that order.
                PositionControl[] pc = Enumerable.Range(1, 3).Select(i => TestHost.Get<PositionControl>(p, "positionControl" + i)).ToArray();
                pc[0].Value = new Vector3(0, 0, 0.1);
                pc[1].Value = new Vector3(0, 0.4, 0.1);
                pc[2].Value = new Vector3(0, 0.4, 0.1);   // coincides with the second point

                int frames = t.Station.Frames.Count;
                // With two equal points the create button is disabled, so the apply method is
                // invoked directly, with the panel as sender, to reach the check it makes.
                Assert.False(p.Controls.Find("buttonCreate", true).Single().Enabled);
                string shown = MessageShownBy(() => TestHost.Call(p, "CreateFrameFromThreePoints_Apply", p, EventArgs.Empty));
                Assert.Contains("Two of the points coincide", shown);
                // Rejected input must add no frame.
                Assert.Equal(frames, t.Station.Frames.Count);

                // Two points on X and one on Y: the origin is the foot of the perpendicular from the third point.
                pc[2].Value = new Vector3(0.3, 0.2, 0.1);
                // radioButton2 selects the mode in the comment above: X runs from (0, 0, 0.1)
                // towards (0, 0.4, 0.1), the foot from (0.3, 0.2, 0.1) onto that line is (0, 0.2,
                // 0.1), Y points from the foot to the third point as (1, 0, 0), and Z = X × Y =
                // (0, 0, -1).
                TestHost.Get<RadioButton>(p, "radioButton2").Checked = true;
                TestHost.Click(p, "buttonCreate");
                Frame f = (Frame)Selection.SelectedObjects.SingleSelectedObject;
                Pose(f.Transform.GlobalMatrix, V(0, 1, 0), V(1, 0, 0), V(0, 0, -1), V(0, 0.2, 0.1));
            }
        }

        [Fact]
        public void NormalToSurfaceMovesFramesAndTargetsOntoThePartWithOffsetAndTurnsTheAxis()
        {
            using (TestHost t = new TestHost())
            {
                // Above the box top (z = 0.2): the closest points lie on the top face, normal +Z.
                Frame f = AddFrame(t, "F", new Matrix4(new Vector3(1.05, 0.75, 0.5), new Vector3(0.3, 0.2, 0.1)));
                // The frame starts turned by (0.3, 0.2, 0.1) and the target by (-0.2, 0.1, 1.0);
                // afterwards only their Z axes and origins are checked, so X and Y are not
                // constrained.
                RsTarget target = t.Find<RsTarget>("Target_10");
                target.Transform.GlobalMatrix = new Matrix4(new Vector3(0.95, 0.85, 0.45), new Vector3(-0.2, 0.1, 1.0));
                t.Select(f, target);
                FrameNormalToSurfaceTool p = t.Show<FrameNormalToSurfaceTool>();
                // radioButton_negZ picks which axis is turned against the normal; checkBox1
                // together with 0.05 in numericTextBox1 gives the offset, and the Box part is the
                // surface searched.
                TestHost.Get<RadioButton>(p, "radioButton_negZ").Checked = true;
                TestHost.Get<CheckBox>(p, "checkBox1").Checked = true;
                TestHost.Get<NumericTextBox>(p, "numericTextBox1").Value = 0.05;
                TestHost.Get<ObjectSelectionControl>(p, "objectSelectionControl1").SelectedObject = t.Find<Part>("Box");
                TestHost.Click(p, "buttonApply");

                // -Z chosen: the Z axis turns against the normal; the origin sits 0.05 above the closest point.
                Near(V(0, 0, -1), f.Transform.GlobalMatrix.z);
                // The frame's closest point (1.05, 0.75, 0.2) on the top face plus 0.05 along the
                // +Z normal gives z 0.25; the target at (0.95, 0.85, 0.45) lands the same way at
                // (0.95, 0.85, 0.25), with x and y unchanged.
                Near(V(1.05, 0.75, 0.25), f.Transform.GlobalMatrix.t);
                Near(V(0, 0, -1), target.Transform.GlobalMatrix.z);
                Near(V(0.95, 0.85, 0.25), target.Transform.GlobalMatrix.t);
            }
        }

        [Fact]
        public void NormalToSurfaceWithoutANormalLogsAnErrorAndLeavesTheFrame()
        {
            using (TestHost t = new TestHost())
            {
                Part empty = new Part { Name = "Empty" };   // no faces
                t.Station.GraphicComponents.Add(empty);
                Frame f = t.Find<Frame>("Frame1");
                // The pose is saved before the apply so the failed apply can be shown to have
                // changed nothing, compared with AlmostEquals.
                Matrix4 before = f.Transform.GlobalMatrix;
                t.Select(f);
                FrameNormalToSurfaceTool p = t.Show<FrameNormalToSurfaceTool>();
                TestHost.Get<ObjectSelectionControl>(p, "objectSelectionControl1").SelectedObject = empty;
                TestHost.Click(p, "buttonApply");

                // The error must be the last log line, so nothing is logged after the failure.
                LogMessage m = Logger.Messages.Last();
                Assert.Equal(LogMessageSeverity.Error, m.Severity);
                Assert.Equal("No surface normal was found for the object.", m.Text);
                Assert.True(before.AlmostEquals(f.Transform.GlobalMatrix));
            }
        }

        [Fact]
        public void TwoFramesPanelMovesThePickedPartByToTimesInverseFromAndLogsTheCount()
        {
            using (TestHost t = new TestHost())
            {
                Part part = t.Find<Part>("Box");   // at (1.0, 0.8, 0)
                Frame from = t.Find<Frame>("Frame1");   // at (0.5, 1.0, 0.3), turned 90 degrees about Z
                // To sits at (0, 0, 0.5) turned π about X, which maps (x, y, z) to (x, -y, -z).
                Frame to = AddFrame(t, "To", new Matrix4(new Vector3(0, 0, 0.5), new Vector3(Math.PI, 0, 0)));
                t.Select(part);
                AlignObjectTwoFramesTool p = t.Show<AlignObjectTwoFramesTool>();
                foreach (var pick in new[] { Tuple.Create("objectSelectionControl1", from), Tuple.Create("objectSelectionControl2", to) })
                {
                    ObjectSelectionControl box = TestHost.Get<ObjectSelectionControl>(p, pick.Item1);
                    box.Focus();   // the user clicks into the box, then picks the frame in the 3D view
                    Application.DoEvents();
                    // Picking at the frame's own origin in the active graphic view must fill the
                    // focused box, which is checked before the second pick.
                    GraphicControl.ActiveGraphicControl.Picker.Pick(pick.Item2, pick.Item2.Transform.GlobalMatrix.Translation);
                    Assert.Same(pick.Item2, box.SelectedObject);
                }
                TestHost.Click(p, "buttonApply");

                // Worked as To × inverse(From) × Box for the unturned box: its origin (1, 0.8, 0)
                // less Frame1's (0.5, 1.0, 0.3) is (0.5, -0.2, -0.3); undoing Rz 90 gives (-0.2,
                // -0.5, -0.3); Rx π gives (-0.2, 0.5, 0.3); adding (0, 0, 0.5) gives (-0.2, 0.5,
                // 0.8). The axes follow the same path: X to (0, 1, 0), Y to (1, 0, 0), Z to (0, 0,
                // -1).
                Pose(part.Transform.GlobalMatrix, V(0, 1, 0), V(1, 0, 0), V(0, 0, -1), V(-0.2, 0.5, 0.8));
                Assert.Equal("1 object(s) placed.", Logger.Messages.Last().Text);
            }
        }

        /// <summary>A reference frame whose X axis is (0, 0.8, 0.6), and Target_10 unturned at (1, 0.2, 0.5), selected.</summary>
        private static AlignTargetsByTarget ShowAlignTargets(TestHost t, out RsTarget target)
        {
            // The columns are X (0, 0.8, 0.6), Y (-1, 0, 0), Z (0, -0.6, 0.8) and origin (2, 2,
            // 2); the axes are unit length, mutually square and X × Y = Z, so this is a proper
            // right-handed pose.
            Frame reference = AddFrame(t, "Ref", new Matrix4(new Vector4(0, 0.8, 0.6, 0), new Vector4(-1, 0, 0, 0),
                new Vector4(0, -0.6, 0.8, 0), new Vector4(2, 2, 2, 1)));
            target = t.Find<RsTarget>("Target_10");
            target.Transform.GlobalMatrix = new Matrix4(new Vector3(1, 0.2, 0.5), new Vector3());
            t.Select(target);
            AlignTargetsByTarget p = t.Show<AlignTargetsByTarget>();
            // The reference is set on the selection box directly rather than picked in the view.
            TestHost.Get<ObjectSelectionControl>(p, "objectSelectionControl1").SelectedObject = reference;
            return p;
        }

        [Fact]
        public void AlignTargetsTurnsTheTargetAxisAlongTheReferenceAxis()
        {
            using (TestHost t = new TestHost())
            {
                AlignTargetsByTarget p = ShowAlignTargets(t, out RsTarget target);
                TestHost.Get<CheckBox>(p, "customCheckBoxLock").Checked = false;   // axis to align: X (default)
                TestHost.Click(p, "buttonApply");

                // Unlocked, the target ends with exactly the reference's three axes while its own
                // origin (1, 0.2, 0.5) is kept; the reference origin (2, 2, 2) plays no part.
                Pose(target.Transform.GlobalMatrix, V(0, 0.8, 0.6), V(-1, 0, 0), V(0, -0.6, 0.8), V(1, 0.2, 0.5));
            }
        }

        [Fact]
        public void AlignTargetsLockedAxisRules()
        {
            using (TestHost t = new TestHost())
            {
                AlignTargetsByTarget p = ShowAlignTargets(t, out RsTarget target);
                ComboBox locked = TestHost.Get<ComboBox>(p, "comboBox2");
                locked.SelectedIndex = 0;   // X, the same as the axis to align
                Matrix4 before = target.Transform.GlobalMatrix;
                // Choosing the aligned axis as the locked one is refused with a message box, and
                // the pose is left untouched, as the next line checks.
                Assert.Contains("locked axis must differ", MessageShownBy(() => TestHost.Click(p, "buttonApply")));
                Assert.True(before.AlmostEquals(target.Transform.GlobalMatrix));

                // Z locked: X turns only as far as the plane normal to Z allows.
                locked.SelectedIndex = 2;
                TestHost.Click(p, "buttonApply");
                // Z stays (0, 0, 1), so X becomes the reference X (0, 0.8, 0.6) with its Z part
                // dropped, (0, 0.8, 0) normalised to (0, 1, 0), and Y = Z × X = (-1, 0, 0).
                Pose(target.Transform.GlobalMatrix, V(0, 1, 0), V(-1, 0, 0), V(0, 0, 1), V(1, 0.2, 0.5));
            }
        }
    }
}
