/*
 * Tests for command registration: they check when the jog and placing commands are enabled and
 * what runs when they execute. Each test opens the sample station through TestHost, changes the
 * selection, and reads the enabled state of commands looked up by their IDs. The jog tests go
 * through the registered buttons. The placing test invokes the private update handler directly by
 * reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Xunit;

namespace ValleTia.ObjectToolControls.Tests
{
    public class SetupTests
    {
        [Fact]
        public void FreeCommandsAreEnabledByTheSelectedRobotAndOpenTheirPanels()
        {
            using (TestHost t = new TestHost())
            {
                Setup.RegisterToolsFree(t.Host);
                CommandBarButton joint = CommandBarButton.FromID("ToolMechanismJointJog");
                CommandBarButton linear = CommandBarButton.FromID("ToolMechanismLinearJog");
                // Nothing is selected yet, so the joint jog command must start out disabled.
                Assert.False(joint.QueryEnabled());

                t.Select(t.Find<Mechanism>("Robot"));
                Assert.True(joint.QueryEnabled());
                Assert.True(linear.QueryEnabled());

                // Executing a command should leave its panel as the host's active tool, so each
                // Execute is checked by the type of that tool.
                joint.Execute();
                Assert.IsType<MechanismJointJogTool>(t.Host.ActiveTool);
                linear.Execute();
                Assert.IsType<MechanismLinearJogTool>(t.Host.ActiveTool);
            }
        }

        [Fact]
        public void LicensedRegistrationIsRefusedAndRegistersNothing()
        {
            using (TestHost t = new TestHost())
            {
                // The button count is taken before registering so the test can show that a refused
                // registration adds no buttons.
                int before = CommandBarButton.All.Count();
                Assert.ThrowsAny<Exception>(() => Setup.RegisterTools(t.Host));
                Assert.Equal(before, CommandBarButton.All.Count());
            }
        }
            [Fact]
        public void FreeCommandsAreEnabledByTheirMechanismRules()
        {
            using (TestHost t = new TestHost())
            {
                Setup.RegisterToolsFree(t.Host);
                // Selects the given object and reports joint and linear enablement as one string.
                // A robot that allows both gives "True True"; the track gives "True False".
                Func<object, string> state = o =>
                {
                    t.Select(o);
                    return CommandBarButton.FromID("ToolMechanismJointJog").QueryEnabled() + " "
                        + CommandBarButton.FromID("ToolMechanismLinearJog").QueryEnabled();
                };
                Mechanism robot = t.Find<Mechanism>("Robot");
                Assert.Equal("False False", state(t.Find<Part>("Box")));
                // The track has joints but is no robot.
                Assert.Equal("True False", state(t.Find<Mechanism>("Track")));
                // A task or a robot's link stands for the robot.
                Assert.Equal("True True", state(t.Find<RsTask>("T_ROB1")));
                // The robot's last child is one of its links, and it should enable both commands
                // just as the robot does.
                Assert.Equal("True True", state(robot.Children.Last()));
                // Putting the controller in manual mode should disable only linear jogging; joint
                // jogging stays enabled.
                t.Find<RsIrc5Controller>("Controller1").SystemState = SystemState.Manual;
                Assert.Equal("True False", state(robot));
                // With no active project, both commands should be disabled even though the robot
                // is still selected.
                Project.ActiveProject = null;
                Assert.Equal("False False", state(robot));
            }
        }

        [Fact]
        public void PlacingCommandsNeedMovableObjectsNotOwnedByATool()
        {
            using (TestHost t = new TestHost())
            {
                // The rule is a private static handler, so it is found by reflection and called
                // with a null sender.
                MethodInfo rule = typeof(Setup).GetMethod("cmdPlaceObjectTwoFrames_UpdateCommandUI", BindingFlags.NonPublic | BindingFlags.Static);
                Func<object[], bool> enabled = objects =>
                {
                    t.Select(objects);
                    // The rule reports its answer by setting Enabled on this event argument, which
                    // the lambda then returns.
                    UpdateCommandUIEventArgs e = new UpdateCommandUIEventArgs();
                    rule.Invoke(null, new object[] { null, e });
                    return e.Enabled;
                };
                Frame frame = t.Find<Frame>("Frame1");
                // A TCP mover is built here so that toolFrame sits under one of its children,
                // making the frame owned by a tool.
                Mechanism mover = new Mechanism("Gripper", MechanismType.TCPMover, "Gripper");
                Frame toolFrame = new Frame { Name = "GripperTCP", Parent = mover.Children.First() };

                // An empty selection must disable the placing command.
                Assert.False(enabled(new object[0]));
                Assert.True(enabled(new object[] { frame, t.Find<Part>("Box") }));
                Assert.False(enabled(new object[] { frame, toolFrame }));
                // A collision set is selected here as a station object that is not movable.
                Assert.False(enabled(new object[] { t.Station.CollisionSets.First() }));
            }
        }
    }
}
