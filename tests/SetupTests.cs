using System;
using System.Linq;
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
                Assert.False(joint.QueryEnabled());

                t.Select(t.Find<Mechanism>("Robot"));
                Assert.True(joint.QueryEnabled());
                Assert.True(linear.QueryEnabled());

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
                int before = CommandBarButton.All.Count();
                Assert.ThrowsAny<Exception>(() => Setup.RegisterTools(t.Host));
                Assert.Equal(before, CommandBarButton.All.Count());
            }
        }
    }
}
