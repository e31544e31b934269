/*
 * Tests the panels that set, offset, rotate and align selected objects. Each test opens the panel
 * on a selection, fills its vector controls, presses Apply and compares the resulting global
 * poses. Expected poses are built as Matrix4 from a translation and Euler angles, or by
 * translating a saved start pose with Moved. They are worked out from the station layout, with the
 * box at (1, 0.8, 0) and Frame1 at (0.5, 1, 0.3) turned Rz 90. UseRef switches the reference
 * coordinate system as the combo box does, which decides whether inputs are read in World, Local
 * or a target's work object frame.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Xunit;

namespace ValleTia.ObjectToolControls.Tests
{
    public class PlacementTests
    {
        /// <summary>
        /// A quarter turn in radians, used in the Euler angle vectors.
        /// </summary>
        private const double Q = System.Math.PI / 2;

        private static Vector3 V(double x, double y, double z) => new Vector3(x, y, z);

        /// <summary>
        /// Sets a named Vector3Control; the same helper fills positions, directions and Euler
        /// angles.
        /// </summary>
        private static void Input(Control panel, string field, Vector3 v) => TestHost.Get<Vector3Control>(panel, field).Value = v;

        private static void UseRef(Control panel, string item)
        {
            RefCoordSys rcs = TestHost.Get<RefCoordSys>(panel, "refCoordSys");
            // Selects in the combo the index that the named item has in refCoordSys.Items, so both
            // lists are taken to be in the same order; DoEvents lets the panel react before the
            // next input.
            TestHost.Get<ReferenceComboBox>(panel, "referenceCombo").SelectedIndex = rcs.Items.IndexOf(TestHost.Get<RefCoordSysItem>(panel, item));
            Application.DoEvents();
        }

        private static void AssertPose(Matrix4 expected, ProjectObject o)
        {
            // The object must implement IHasTransform, or the cast throws.
            TestHost.AssertPose(expected, ((IHasTransform)o).Transform.GlobalMatrix);
        }

        /// <summary>
        /// Returns m translated by d, used to derive an expected pose from a saved start pose.
        /// </summary>
        private static Matrix4 Moved(Matrix4 m, Vector3 d)
        {
            m.Translate(d);
            return m;
        }

        [Fact]
        public void SetPositionPlacesTheBoxAtThePoseGivenInWorld()
        {
            using (TestHost t = new TestHost())
            {
                Part box = t.Find<Part>("Box");
                t.Select(box);
                SetPositionTool p = t.Show<SetPositionTool>();
                Assert.True(TestHost.Get<PositionControl>(p, "positionControl").Value.AlmostEquals(V(1.0, 0.8, 0)));   // shows where it is
                Input(p, "positionControl", V(0.5, 0.2, 0.1));
                Input(p, "orientationControl", V(0, 0, Q));
                TestHost.Click(p, "buttonApply");
                // In the World reference the box ends at (0.5, 0.2, 0.1) turned Rz 90, whatever
                // its pose before.
                AssertPose(new Matrix4(V(0.5, 0.2, 0.1), V(0, 0, Q)), box);
            }
        }

        [Fact]
        public void OffsetPositionMovesAndTurnsTheBoxInPlaceInWorld()
        {
            using (TestHost t = new TestHost())
            {
                Part box = t.Find<Part>("Box");
                t.Select(box);
                OffsetPositionTool p = t.Show<OffsetPositionTool>();
                Input(p, "directionControl", V(0.1, -0.2, 0.3));
                Input(p, "orientationControl", V(0, 0, Q));
                TestHost.Click(p, "buttonApply");
                // (1, 0.8, 0) + (0.1, -0.2, 0.3) = (1.1, 0.6, 0.3), and the unturned box is turned
                // Rz 90 in place.
                AssertPose(new Matrix4(V(1.1, 0.6, 0.3), V(0, 0, Q)), box);
            }
        }

        [Fact]
        public void RotateTurnsTheFrameAboutItsLocalXAxisThroughTheLocalPivot()
        {
            using (TestHost t = new TestHost())
            {
                Frame frame = t.Find<Frame>("Frame1");   // (0.5, 1, 0.3), Rz 90: local X is world Y
                t.Select(frame);
                RotateTool p = t.Show<RotateTool>();
                // A frame opens with the Local reference preselected.
                Assert.Same(TestHost.Get<RefCoordSysItem>(p, "localRefCoordSys"), TestHost.Get<ReferenceComboBox>(p, "referenceCombo").SelectedItem);
                Input(p, "positionControlBasePos", V(0, 0.1, 0));   // world (0.4, 1, 0.3)
                TestHost.Get<RadioButton>(p, "radioButtonX").Checked = true;
                TestHost.Get<NumericTextBox>(p, "numericTextBoxRot").Value = Q;
                TestHost.Click(p, "buttonApply");
                // The turn is about local X, which is world Y, through the pivot (0.4, 1, 0.3):
                // the origin sits (0.1, 0, 0) from the pivot and a quarter turn about Y takes that
                // to (0, 0, -0.1), giving (0.4, 1, 0.2). The orientation, Rz 90 followed by Rx 90
                // about its own X, is Euler (Q, 0, Q).
                AssertPose(new Matrix4(V(0.4, 1, 0.2), V(Q, 0, Q)), frame);

                t.Select();   // the open panel with nothing selected lets the frame move
                frame.Transform.GlobalMatrix = Matrix4.Identity;
            }
        }

        [Fact]
        public void TwoPointTranslatesTheRobotAndTheConveyorByTheScaledPointOffset()
        {
            using (TestHost t = new TestHost())
            {
                Mechanism robot = t.Find<Mechanism>("Robot");
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                Matrix4 robot0 = robot.Transform.GlobalMatrix, cnv0 = cnv.Transform.GlobalMatrix;
                t.Select(robot, cnv);
                AlignObjectTwoPointTool p = t.Show<AlignObjectTwoPointTool>();
                Input(p, "positionControl1", V(0.5, 0.2, 0));   // destination points 0.4 apart
                Input(p, "positionControl2", V(0.5, 0.6, 0));
                Input(p, "positionControl3", V(0.2, 0.1, 0));   // object points 0.2 apart: factor 2
                Input(p, "positionControl4", V(0.2, 0.1, 0));   // the same point twice: nothing to scale by
                // Two equal object points give no length to scale by, so Apply stays disabled
                // until one of them moves.
                Assert.False(p.Controls.Find("buttonApply", true).Single().Enabled);
                Input(p, "positionControl4", V(0.2, 0.3, 0));
                TestHost.Click(p, "buttonApply");
                // Offset = (first destination point − first object point) × factor = (0.3, 0.1, 0)
                // × 2 = (0.6, 0.2, 0), applied as a pure translation to both selected objects.
                AssertPose(Moved(robot0, V(0.6, 0.2, 0)), robot);
                AssertPose(Moved(cnv0, V(0.6, 0.2, 0)), cnv);
            }
        }

        [Fact]
        public void ThreePointMovesTheBoxFromTheFromFrameOntoTheToFrame()
        {
            using (TestHost t = new TestHost())
            {
                Part box = t.Find<Part>("Box");
                t.Select(box);
                AlignObjectThreePointTool p = t.Show<AlignObjectThreePointTool>();
                Input(p, "positionControl1", V(1, 0.8, 0));      // from: the box's own frame
                Input(p, "positionControl3", V(1.1, 0.8, 0));
                Input(p, "positionControl5", V(1, 0.9, 0));
                Input(p, "positionControl2", V(0, 0, 0.5));      // to: at (0, 0, 0.5), turned Rz 90
                Input(p, "positionControl4", V(0, 0.1, 0.5));
                Input(p, "positionControl6", V(-0.1, 0, 0.5));
                TestHost.Click(p, "buttonApply");
                // Points 1, 3 and 5 give the from frame's origin, X point and Y point, and points
                // 2, 4 and 6 the to frame's. X (0, 0.1, 0) and Y (-0.1, 0, 0) from (0, 0, 0.5)
                // make Rz 90, so the box, which matches the from frame, ends exactly on the to
                // frame.
                AssertPose(new Matrix4(V(0, 0, 0.5), V(0, 0, Q)), box);
            }
        }

        [Fact]
        public void SetAndOffsetInLocalWorkInEachObjectsOwnFrame()
        {
            using (TestHost t = new TestHost())
            {
                Frame frame = t.Find<Frame>("Frame1");
                Part box = t.Find<Part>("Box");
                t.Select(frame);
                SetPositionTool set = t.Show<SetPositionTool>();   // a frame opens in Local
                Input(set, "positionControl", V(0.1, 0, 0));
                Input(set, "orientationControl", V(0, 0, Q));
                TestHost.Click(set, "buttonApply");
                // Local (0.1, 0, 0) of Frame1 is world (0, 0.1, 0), giving (0.5, 1.1, 0.3); Rz 90
                // on top of Rz 90 gives Rz 180 (2Q).
                AssertPose(new Matrix4(V(0.5, 1.1, 0.3), V(0, 0, 2 * Q)), frame);

                t.Select(frame, box);
                // Once Local is chosen, each of the two selected objects is offset in its own
                // frame rather than in a shared one.
                OffsetPositionTool off = t.Show<OffsetPositionTool>();
                UseRef(off, "localRefCoordSys");
                Input(off, "directionControl", V(0.1, 0, 0.2));
                Input(off, "orientationControl", V(Q, 0, 0));
                TestHost.Click(off, "buttonApply");
                // The frame is now at Rz 180, so the local offset (0.1, 0, 0.2) is world (-0.1, 0,
                // 0.2), moving (0.5, 1.1, 0.3) to (0.4, 1.1, 0.5); Rx Q about its own X gives
                // Euler (Q, 0, 2Q).
                AssertPose(new Matrix4(V(0.4, 1.1, 0.5), V(Q, 0, 2 * Q)), frame);   // its X is world -X
                // The unturned box simply adds (0.1, 0, 0.2) and turns Rx Q.
                AssertPose(new Matrix4(V(1.1, 0.8, 0.2), V(Q, 0, 0)), box);
            }
        }

        [Fact]
        public void EachApplyIsExactlyOneClosedUndoStep()
        {
            using (TestHost t = new TestHost())
            {
                t.Select(t.Find<Part>("Box"), t.Find<Frame>("Frame1"));
                OffsetPositionTool p = t.Show<OffsetPositionTool>();
                Input(p, "directionControl", V(0, 0, 0.1));
                // Counting from here isolates the steps that the two applies add.
                int before = Project.UndoContext.Steps.Count;
                TestHost.Click(p, "buttonApply");
                TestHost.Click(p, "buttonApply");
                Assert.Equal(new[] { "Offset Position", "Offset Position" }, Project.UndoContext.Steps.Skip(before));
                // No undo step is left open after either apply.
                Assert.Equal(0, Project.UndoContext.OpenSteps);
            }
        }

        [Fact]
        public void ThreePointKeepsTheCoordinateAlongAnUncheckedLocalAxis()
        {
            using (TestHost t = new TestHost())
            {
                Frame frame = t.Find<Frame>("Frame1");   // (0.5, 1, 0.3), Rz 90
                t.Select(frame);
                AlignObjectThreePointTool p = t.Show<AlignObjectThreePointTool>();
                Input(p, "positionControl1", V(0, 0, 0));        // from: the frame itself
                Input(p, "positionControl3", V(0.1, 0, 0));
                Input(p, "positionControl5", V(0, 0.1, 0));
                Input(p, "positionControl2", V(0.2, 0.3, 0.4));  // to: local (0.2, 0.3, 0.4), Rz 90
                Input(p, "positionControl4", V(0.2, 0.4, 0.4));
                Input(p, "positionControl6", V(0.1, 0.3, 0.4));
                // With X unchecked the move drops the local x part: the to origin, local (0.2,
                // 0.3, 0.4), is used as (0, 0.3, 0.4). Rz 90 maps that to world (-0.3, 0, 0.4),
                // and adding (0.5, 1, 0.3) gives (0.2, 1, 0.7). The to points still turn the frame
                // a further Rz 90, to Rz 180.
                TestHost.Get<CheckBox>(p, "checkBoxX").Checked = false;
                TestHost.Click(p, "buttonApply");
                AssertPose(new Matrix4(V(0.2, 1, 0.7), V(0, 0, 2 * Q)), frame);   // local x stays 0
            }
        }

        [Fact]
        public void TwoPointAlongOneAxisMovesRobotAndConveyorWithTheirControllerBaseFramesAndSkipsOthers()
        {
            using (TestHost t = new TestHost())
            {
                Mechanism robot = t.Find<Mechanism>("Robot");
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                Part box = t.Find<Part>("Box");
                Matrix4 robot0 = robot.Transform.GlobalMatrix, cnv0 = cnv.Transform.GlobalMatrix, box0 = box.Transform.GlobalMatrix;
                RsIrc5Controller ctrl = t.Find<RsIrc5Controller>("Controller1");
                // The conveyor's single connection pose is kept to check the CNV1 base frame
                // later; Single fails if there is not exactly one connection.
                ConveyorConnection conn = cnv.Layout.ConveyorConnections.Cast<ConveyorConnection>().Single();
                Matrix4 conn0 = conn.Transform.GlobalMatrix;
                t.Select(robot, box, cnv);
                AlignObjectTwoPointTool p = t.Show<AlignObjectTwoPointTool>();
                Input(p, "positionControl1", V(0.4, 0, 0));     // 0.4 apart along X (0.5 in all)
                Input(p, "positionControl2", V(0.8, 0.3, 0));
                Input(p, "positionControl3", V(0.1, 0, 0));     // 0.2 apart along X: factor 2
                Input(p, "positionControl4", V(0.3, 0.5, 0));
                // With Y and Z off only the X parts count: a destination X gap of 0.4 over an
                // object X gap of 0.2 gives factor 2, and the offset is (0.4 − 0.1) × 2 = 0.6
                // along X only.
                TestHost.Get<CheckBox>(p, "checkBoxY").Checked = false;
                TestHost.Get<CheckBox>(p, "checkBoxZ").Checked = false;
                TestHost.Click(p, "buttonApply");
                AssertPose(Moved(robot0, V(0.6, 0, 0)), robot);
                AssertPose(Moved(cnv0, V(0.6, 0, 0)), cnv);
                // The box is selected too but stays where it was.
                AssertPose(box0, box);
                RsMechanicalUnit[] units = ctrl.MechanicalUnits.Cast<RsMechanicalUnit>().ToArray();
                // Moving the robot and the conveyor also moves the controller's ROB_1 and CNV1
                // base frames by the same 0.6, the latter measured from the connection pose.
                Assert.True(units.Single(u => u.Name == "ROB_1").BaseFrame.AlmostEquals(Moved(robot0, V(0.6, 0, 0))));
                Assert.True(units.Single(u => u.Name == "CNV1").BaseFrame.AlmostEquals(Moved(conn0, V(0.6, 0, 0))));
            }
        }

        [Fact]
        public void TheReferenceFrameIsOfferedOnlyForTargetsAndIsTheirWorkObjectFrame()
        {
            using (TestHost t = new TestHost())
            {
                RsTarget target = t.Find<RsTarget>("Target_10");
                t.Select(target);
                SetPositionTool p = t.Show<SetPositionTool>();
                RefCoordSys rcs = TestHost.Get<RefCoordSys>(p, "refCoordSys");
                // With only a target selected, the work object reference is among the offered
                // items.
                Assert.Contains(TestHost.Get<RefCoordSysItem>(p, "refFrameCoordSys"), rcs.Items);
                UseRef(p, "refFrameCoordSys");
                Matrix4 expected = target.Transform.GlobalMatrix;   // the orientation shown is kept
                expected.Translation = V(1.3, 0, 0.2);               // wobj1 at (1.2, 0, 0.2)
                // (0.1, 0, 0) in the work object frame lands at world (1.3, 0, 0.2).
                Input(p, "positionControl", V(0.1, 0, 0));
                TestHost.Click(p, "buttonApply");
                AssertPose(expected, target);

                t.Select(target, t.Find<Frame>("Frame1"));
                // Adding a frame to the selection withdraws that item from the same list.
                Assert.DoesNotContain(TestHost.Get<RefCoordSysItem>(p, "refFrameCoordSys"), rcs.Items);
            }
        }
    }
}
