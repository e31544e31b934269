/*
 * Exercises the joint and linear jog panels against the station's robot mounted on a track. Each
 * test opens a panel through its registered command with the robot selected, then works its
 * sliders, buttons or text boxes. It checks the resulting joint values, the tool or flange pose,
 * the shown texts and the undo steps recorded in Project.UndoContext. Open and Ctl reach panels
 * and controls the way a user would, so a missing or duplicated control name makes Single throw.
 * Some tests touch shared state outside the panel, such as the active length unit and the stored
 * step size, and set it back before leaving.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.GUISupport;
using Xunit;

namespace ValleTia.ObjectToolControls.Tests
{
    public class JogTests
    {
        /// <summary>
        /// Radians per degree; joint and slider values are in radians.
        /// </summary>
        const double Deg = Math.PI / 180;

        // Opens a free command's panel as the host does, with the robot selected.
        static T Open<T>(TestHost t, string command) where T : ToolControlBase
        {
            // Registering the free tools makes the command ID resolvable by FromID; selecting the
            // robot first gives the opened panel a mechanism to work on.
            Setup.RegisterToolsFree(t.Host);
            t.Select(t.Find<Mechanism>("Robot"));
            CommandBarButton.FromID(command).Execute();
            // Lets the command's pending work run so the panel is active before ActiveTool is read
            // and cast; a different active tool makes the cast throw.
            Application.DoEvents();
            return (T)t.Host.ActiveTool;
        }

        static C Ctl<C>(Control panel, string name) where C : Control
        {
            // Searches all nested controls by name; Single throws when the name is missing or used
            // twice, failing the test early.
            return (C)panel.Controls.Find(name, true).Single();
        }

        [Fact]
        public void MovingAJointSliderSetsThatJointInOneUndoStepAndShowsTheNewTcp()
        {
            using (TestHost t = new TestHost())
            {
                Mechanism robot = t.Find<Mechanism>("Robot");
                MechanismJointJogTool p = Open<MechanismJointJogTool>(t, "ToolMechanismJointJog");
                // The steps recorded so far, so that only the steps added by the slider move are
                // compared.
                int steps = Project.UndoContext.Steps.Count;

                // Setting the slider value acts like the user dragging J2 to 40 degrees; DoEvents
                // lets the panel's handlers run.
                Ctl<SliderEx>(p, "J2").Value = 40 * Deg;
                Application.DoEvents();

                // Only J2 changes; the other joints keep the station's start values, 20 degrees on
                // J3 and 30 on J5.
                Assert.Equal(new[] { 0, 40 * Deg, 20 * Deg, 0, 30 * Deg, 0 }, robot.GetJointValues());
                Assert.Equal(new[] { "Joint jog J2" }, Project.UndoContext.Steps.Skip(steps));
                // Planar arm on the track flange (z 0.1): shoulder (0.15, 0, 0.4), upper arm 0.7, elbow offset
                // (0.7, 0, 0.1), then 0.1 to the flange and the 0.2 tool along the forearm.
                Func<double, double, double, double> x = (a, px, pz) => px * Math.Cos(a) + pz * Math.Sin(a);
                // x and z turn a point (px, pz) by angle a about Y, and the angles add up along
                // the arm: 40 for the upper arm, 40 + 20 = 60 for the forearm, and 60 + 30 = 90
                // for the flange and tool.
                Func<double, double, double, double> z = (a, px, pz) => -px * Math.Sin(a) + pz * Math.Cos(a);
                double tx = 0.15 + x(40 * Deg, 0, 0.7) + x(60 * Deg, 0.7, 0.1) + x(90 * Deg, 0.3, 0);
                double tz = 0.5 + z(40 * Deg, 0, 0.7) + z(60 * Deg, 0.7, 0.1) + z(90 * Deg, 0.3, 0);
                // In mm with two decimals and y at 0: tx = 0.15 + 0.449951 + 0.35 + 0.086603 ≈
                // 1.036554 and tz = 0.5 + 0.536231 − 0.556218 − 0.3 ≈ 0.180013, shown as 1036.55
                // 0.00 180.01.
                Assert.Equal($"{tx * 1000:0.00} 0.00 {tz * 1000:0.00}", TestHost.Get<Label>(p, "_labelTcpVal").Text);

                // The slider is kept before closing so its value can still be read once the panel
                // has stopped following the robot.
                SliderEx j2 = Ctl<SliderEx>(p, "J2");
                p.CloseTool();   // a closed panel no longer follows the robot
                robot.SetJointValues(new double[6], false);
                // Zeroing all six joints must not reach the closed panel's slider, which still
                // holds 40 degrees to nine digits.
                Assert.Equal(40 * Deg, j2.Value, 9);
            }
        }

        [Fact]
        public void PlusXAndMinusRzJogTheTcpOneStepInWorldThroughInverseKinematics()
        {
            using (TestHost t = new TestHost())
            {
                Mechanism robot = t.Find<Mechanism>("Robot");
                MechanismLinearJogTool p = Open<MechanismLinearJogTool>(t, "ToolMechanismLinearJog");
                // The step box is in mm, like the values shown in the text boxes, so it is divided
                // by 1000 to move the expected TCP in metres.
                double step = TestHost.Get<NumericTextBox>(p, "numericTextBoxStepSize").Value;
                Matrix4 expected = robot.Task.ActiveTool.Frame.GlobalMatrix;
                expected.Translate(new Vector3(step / 1000, 0, 0));
                int steps = Project.UndoContext.Steps.Count;

                // A jog runs on a mouse press and release, so both protected handlers are called
                // with a single left click at (2, 2).
                Action<string> click = name =>
                {
                    MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);
                    TestHost.Call(TestHost.Get<Button>(p, name), "OnMouseDown", e);
                    TestHost.Call(TestHost.Get<Button>(p, name), "OnMouseUp", e);
                };

                click("button2_X");
                TestHost.AssertPose(expected, robot.Task.ActiveTool.Frame.GlobalMatrix);
                // One press adds exactly one undo step, named after the jogged axis.
                Assert.Equal(new[] { "Linear jog X" }, Project.UndoContext.Steps.Skip(steps));
                // The X box shows the new TCP x in mm with two decimals.
                Assert.Equal((expected.t.x * 1000).ToString("0.00"), TestHost.Get<TextBox>(p, "textBox_X").Text);

                // -RZ turns the tool one step about World Z through the TCP.
                Matrix4 turned = new Matrix4(Vector3.ZeroVector, new Vector3(0, 0, -step * Deg)) * expected;
                // Premultiplying turns about World Z through the world origin, which would also
                // swing the position; putting back expected.t makes the turn pass through the TCP.
                // The same step box value is read here as degrees.
                turned.t = expected.t;
                click("button1_RZ");
                TestHost.AssertPose(turned, robot.Task.ActiveTool.Frame.GlobalMatrix);

                // Down moves the focus to the next row of the column.
                TestHost.Get<Button>(p, "button1_X").Focus();
                // ProcessDialogKey returns true when the panel handles Down itself, and focus
                // moves from the X row to the Y row of the same column.
                Assert.Equal(true, TestHost.Call(p, "ProcessDialogKey", Keys.Down));
                Assert.True(TestHost.Get<Button>(p, "button1_Y").Focused);

                // A held Space repeats KeyDown: still one jog in one undo step.
                steps = Project.UndoContext.Steps.Count;
                Button plus = TestHost.Get<Button>(p, "button2_X");
                // Two KeyDowns before one KeyUp stand in for auto-repeat; the asserts below
                // require that no undo step is left open and that exactly one is added.
                TestHost.Call(plus, "OnKeyDown", new KeyEventArgs(Keys.Space));
                TestHost.Call(plus, "OnKeyDown", new KeyEventArgs(Keys.Space));
                TestHost.Call(plus, "OnKeyUp", new KeyEventArgs(Keys.Space));
                Assert.Equal(0, Project.UndoContext.OpenSteps);
                Assert.Single(Project.UndoContext.Steps.Skip(steps));
            }
        }

        [Fact]
        public void UnitChangesAndUndoReachNeitherAClosedPanelNorOneWithoutMechanism()
        {
            using (TestHost t = new TestHost())
            {
                // Only the label of the linear panel is kept; the panel itself is closed on the
                // next line.
                Label unit = TestHost.Get<Label>(Open<MechanismLinearJogTool>(t, "ToolMechanismLinearJog"), "labelStepSizeUnit");
                t.Host.ActiveTool.CloseTool();
                // Selecting nothing and showing the joint panel directly gives a panel with no
                // mechanism, and an undo or redo notice sent to it must not throw.
                t.Select();
                MechanismJointJogTool joint = t.Show<MechanismJointJogTool>();
                TestHost.Call(joint, "OnUndoRedo");
                // The active length unit is shared by the whole process, so it is saved here and
                // restored in finally whatever the asserts do.
                MeasuringUnit mm = Quantity.Length.ActiveMeasuringUnit;
                try
                {
                    Quantity.Length.ActiveMeasuringUnit = new MeasuringUnit("m", 1);
                    // The closed panel ignores the unit change and keeps showing mm/deg.
                    Assert.Equal("mm/deg", unit.Text);
                }
                finally
                {
                    Quantity.Length.ActiveMeasuringUnit = mm;
                }
            }
        }

        [Fact]
        public void StepSizeIsKeptBetween0_1And15AndStoredInTheOptions()
        {
            using (TestHost t = new TestHost())
            {
                Mechanism robot = t.Find<Mechanism>("Robot");
                NumericTextBox joint = TestHost.Get<NumericTextBox>(Open<MechanismJointJogTool>(t, "ToolMechanismJointJog"), "_mechNumStepSize");
                // Values below 0.1 are raised to 0.1 and values above 15 are lowered to 15.
                joint.Value = 0.01;
                Assert.Equal(0.1, joint.Value);
                joint.Value = 20;
                Assert.Equal(15.0, joint.Value);
                // The joint sliders step by it: J1 + turns joint 1 by 15 degrees.
                TestHost.Get<Button>(Ctl<SliderEx>(t.Host.ActiveTool, "J1"), "_buttonPlus").PerformClick();
                // 15 degrees in radians, compared to nine digits.
                Assert.Equal(15 * Deg, robot.GetJointValues()[0], 9);

                // Opening the linear panel replaces the joint panel as the active tool; its own
                // step box keeps the same range.
                NumericTextBox linear = TestHost.Get<NumericTextBox>(Open<MechanismLinearJogTool>(t, "ToolMechanismLinearJog"), "numericTextBoxStepSize");
                linear.Value = 0.01;
                Assert.Equal(0.1, linear.Value);
                linear.Value = 20;
                Assert.Equal(15.0, linear.Value);

                // A panel opened again starts with the step stored in the options; 1 is stored back.
                joint = TestHost.Get<NumericTextBox>(Open<MechanismJointJogTool>(t, "ToolMechanismJointJog"), "_mechNumStepSize");
                // Each reopened panel starts at 15, the last value it stored.
                Assert.Equal(15.0, joint.Value);
                joint.Value = 1;
                linear = TestHost.Get<NumericTextBox>(Open<MechanismLinearJogTool>(t, "ToolMechanismLinearJog"), "numericTextBoxStepSize");
                Assert.Equal(15.0, linear.Value);
                linear.Value = 1;
            }
        }

        [Fact]
        public void LockTcpKeepsTheFlangeStillWhileTheTrackMoves()
        {
            using (TestHost t = new TestHost())
            {
                Mechanism robot = t.Find<Mechanism>("Robot");
                MechanismJointJogTool p = Open<MechanismJointJogTool>(t, "ToolMechanismJointJog");
                // The track is the only external axis offered, named mechanism:joint.
                Assert.Equal(new object[] { "Track:J1" }, Ctl<ComboBox>(p, "comboExtJoints").Items.Cast<object>());
                SliderEx track = Ctl<SliderEx>(p, "Track:J1");
                // The prismatic track steps by the step size in mm.
                Assert.Equal(TestHost.Get<NumericTextBox>(p, "_mechNumStepSize").Value / 1000, track.SmallDelta, 9);
                // The flange pose and the robot joints are taken before the track moves, as the
                // baseline for both halves below.
                Matrix4 flange = robot.GetFlanges()[0].GlobalMatrix;
                double[] joints = robot.GetJointValues();

                // With the TCP locked, moving the track to 0.3 must be made up by the robot's own
                // joints, so the flange pose stays put while the joints differ.
                Ctl<CheckBox>(p, "checkboxLockTCP").Checked = true;
                track.Value = 0.3;
                Application.DoEvents();
                Assert.Equal(0.3, t.Find<Mechanism>("Track").GetJointValues()[0]);
                TestHost.AssertPose(flange, robot.GetFlanges()[0].GlobalMatrix);
                Assert.NotEqual(joints, robot.GetJointValues());

                // Unlocked, the robot rides along: its joints stay and the flange moves with the track.
                Ctl<CheckBox>(p, "checkboxLockTCP").Checked = false;
                // The joints are taken again after the locked move; the unlocked track move must
                // leave them as they are.
                joints = robot.GetJointValues();
                track.Value = 0.5;
                Application.DoEvents();
                Assert.Equal(joints, robot.GetJointValues());
                // The track goes from 0.3 to 0.5, so the flange is expected to be moved by (0.2,
                // 0, 0) from the pose kept while locked.
                flange.Translate(new Vector3(0.2, 0, 0));
                TestHost.AssertPose(flange, robot.GetFlanges()[0].GlobalMatrix);
            }
        }

        [Fact]
        public void TypedValueAndEnterMovesThereAndAnUnreachableOneMovesNothing()
        {
            using (TestHost t = new TestHost())
            {
                Mechanism robot = t.Find<Mechanism>("Robot");
                MechanismLinearJogTool p = Open<MechanismLinearJogTool>(t, "ToolMechanismLinearJog");
                TextBox boxX = TestHost.Get<TextBox>(p, "textBox_X");
                Vector3 start = robot.Task.ActiveTool.Frame.GlobalMatrix.Translation;
                // Sets the X text, sends a digit key and then Enter to the box, and lets the
                // resulting move run before returning.
                Action<string> type = text =>
                {
                    boxX.Text = text;
                    TestHost.Call(boxX, "OnKeyDown", new KeyEventArgs(Keys.D0));
                    TestHost.Call(boxX, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                    Application.DoEvents();
                };

                // 1150 mm moves the TCP to x = 1.15 m, while y and z stay within 1e-5 of the
                // start.
                type("1150");
                Vector3 tcp = robot.Task.ActiveTool.Frame.GlobalMatrix.Translation;
                Assert.Equal(1.15, tcp.x, 1e-6);
                Assert.Equal(start.y, tcp.y, 1e-5);
                Assert.Equal(start.z, tcp.z, 1e-5);

                double[] joints = robot.GetJointValues();
                // 5000 mm is out of reach: the joints stay as they were and the box falls back to
                // the last reached value.
                type("5000");
                Assert.Equal(joints, robot.GetJointValues());
                Assert.Equal("1150.00", boxX.Text);
            }
        }
    }
}
