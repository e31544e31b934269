/*
 * Exercises the collision-set panel and the conveyor jog, create and modify panels against the
 * sample station a TestHost provides. Each test opens a TestHost in a using block, finds station
 * objects by name, selects one and shows the panel for it. It then drives the panel's controls
 * through TestHost.Get, Click and Call, and asserts on the station objects rather than only on the
 * controls. Static state that outlives a host, CollisionDetector.AutoCheck and Simulator.State, is
 * set back in a finally block. The expected numbers derive from the sample conveyor described at
 * the top of the class.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.GUISupport;
using Xunit;

namespace ValleTia.ObjectToolControls.Tests
{
    public class ConveyorTests
    {
        // Sample conveyor: belt start (0, -1.5, 0.3) along X, 2 m; connection CNV1 at 0.2 m; CnvObj1 at 0.5 m.

        [Fact]
        public void CollisionSetPanelShowsTheSetAndWritesItBack()
        {
            using (TestHost t = new TestHost())
            {
                CollisionSet cs = t.Find<CollisionSet>("CollisionSet1");
                t.Select(cs);
                CollisionSetTool p = t.Show<CollisionSetTool>();
                NumericTextBox near = TestHost.Get<NumericTextBox>(p, "numNearMiss");
                ComboBox level = TestHost.Get<ComboBox>(p, "comboLevel");
                // When it opens, the panel must show the set's stored values: a near miss of 0.01,
                // compared to 9 decimals, and the Parts level.
                Assert.Equal(0.01, near.Value, 9);
                Assert.Equal((int)CollisionHighlightLevel.Parts, level.SelectedIndex);

                near.Value = 0.025;
                // Index 2 must come back as CollisionHighlightLevel.Surfaces after Apply, as
                // asserted below.
                level.SelectedIndex = 2;
                TestHost.Get<CheckBox>(p, "checkMarkup").Checked = true;
                TestHost.Get<Button>(p, "buttonCollColor").BackColor = Color.Blue;
                TestHost.Click(p, "buttonApply");

                Assert.Equal(0.025, cs.NearMissDistance, 9);
                Assert.Equal(CollisionHighlightLevel.Surfaces, cs.HighlightLevel);
                Assert.True(cs.ShowMarkup);
                // The blue chosen on the button must be written back with alpha 128. Comparing
                // ToArgb values checks only the colour channels, whether or not a Color is a named
                // one.
                Assert.Equal(Color.FromArgb(128, 0, 0, 255).ToArgb(), cs.CollisionColor.ToArgb());
                Assert.Equal("Checked", cs.LastAction);

                t.Select(t.Find<Part>("Box"));   // not a collision set: the fields and the set stay
                Assert.Equal(0.025, near.Value, 9);
                // Applying while a non-collision-set object is selected must not run another
                // check, so the count stays at the 1 from the first Apply.
                TestHost.Click(p, "buttonApply");
                Assert.Equal(1, cs.CheckCount);
            }
        }

        [Theory]
        [InlineData(true, false, 0, null)]      // active, auto-check off: left alone
        [InlineData(false, true, 0, "Reset")]   // inactive: reset, not checked, even with auto-check on
        public void CollisionSetApplyChecksOnlyWithAutoCheckAndResetsAnInactiveSet(bool active, bool autoCheck, int checks, string action)
        {
            using (TestHost t = new TestHost())
            {
                try
                {
                    CollisionDetector.AutoCheck = autoCheck;
                    CollisionSet cs = t.Find<CollisionSet>("CollisionSet1");
                    t.Select(cs);
                    CollisionSetTool p = t.Show<CollisionSetTool>();
                    TestHost.Get<CheckBox>(p, "checkActive").Checked = active;
                    TestHost.Click(p, "buttonApply");
                    Assert.Equal(active, cs.Active);
                    Assert.Equal(checks, cs.CheckCount);
                    Assert.Equal(action, cs.LastAction);
                }
                finally
                {
                    // AutoCheck is static, so it outlives this TestHost. The finally sets it back
                    // to true even when an assertion throws, so later tests never start with
                    // auto-check off.
                    CollisionDetector.AutoCheck = true;
                }
            }
        }

        [Fact]
        public void ConveyorJogListsTheConnectionAndJogsTheBeltByEachSliderChange()
        {
            using (TestHost t = new TestHost())
            {
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                ConveyorJogTool p = ShowJog(t, cnv);
                Assert.Equal(new[] { "CNV1" }, Items(p, "connectionSelector"));
                Assert.Equal(new[] { "wobjCNV1" }, Items(p, "wobjSelector"));
                SliderEx s = TestHost.Get<SliderEx>(p, "sliderJog");
                AssertSlider(s, -0.2, 1.8, 0.3);   // the belt seen from the connection; the object at 0.5 - 0.2

                // Each Value change jogs the belt by its difference from the previous value: 0.3
                // to 0.5 is +0.2 and 0.5 to 0.4 is -0.1, so TravelDistance ends at 0.1.
                s.Value = 0.5;
                s.Value = 0.4;
                Assert.Equal(0.1, cnv.TravelDistance, 9);
                // The work object rides the belt: the object's 0.5 m from the belt start at x = 0,
                // plus 0.1 m of travel, gives x = 0.6.
                Assert.Equal(0.6, t.Find<RsWorkObject>("wobjCNV1").UserFrame.GlobalMatrix.Translation.x, 6);
            }
        }

        [Fact]
        public void ConveyorJogLimitsFollowTheChosenConnectionWithoutJogging()
        {
            using (TestHost t = new TestHost())
            {
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                ConveyorConnection cnv1 = cnv.Layout.ConveyorConnections.Single();
                // CNV2 shares CNV1's controller and mechanical unit name, so it differs from CNV1
                // only in its offset of 1.2 m along the belt.
                ConveyorConnection cnv2 = new ConveyorConnection { Name = "CNV2", Irc5Controller = cnv1.Irc5Controller, MechanicalUnitName = "CNV1" };
                cnv.Layout.ConveyorConnections.Add(cnv2);
                cnv2.TravelOffset = 1.2;
                ConveyorJogTool p = ShowJog(t, cnv);

                TestHost.Get<ComboBox>(p, "connectionSelector").SelectedItem = cnv2;
                // Seen from CNV2, the 0..2 m belt spans -1.2..0.8 and the object at 0.5 sits at
                // 0.5 - 1.2 = -0.7. TravelDistance staying 0 shows that changing the connection
                // only moves the limits.
                AssertSlider(TestHost.Get<SliderEx>(p, "sliderJog"), -1.2, 0.8, -0.7);
                Assert.Equal(0, cnv.TravelDistance, 9);

                // A work object that follows no belt object sits at the connection's object position.
                t.Find<RsWorkObject>("wobjCNV1").FollowObject = cnv1;
                cnv1.ConnectedObjectPosition = 0.5;
                TestHost.Get<ComboBox>(p, "connectionSelector").SelectedItem = cnv1;
                // With ConnectedObjectPosition 0.5, seen from CNV1 at 0.2, the slider is back at
                // 0.3 within the same -0.2..1.8 range.
                AssertSlider(TestHost.Get<SliderEx>(p, "sliderJog"), -0.2, 1.8, 0.3);
            }
        }

        [Fact]
        public void ConveyorJogWithoutWorkObjectSpansAQuarterBeltAndSpringsBackAfterADrag()
        {
            using (TestHost t = new TestHost())
            {
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                t.Find<RsWorkObject>("wobjCNV1").FollowObject = null;
                ConveyorJogTool p = ShowJog(t, cnv);
                SliderEx s = TestHost.Get<SliderEx>(p, "sliderJog");
                // Without a followed object, the slider is a lever of plus or minus 0.5, a quarter
                // of the 2 m belt, centred on 0.
                AssertSlider(s, -0.5, 0.5, 0);

                s.Value = 0.3;
                // Calls the panel's drag-end handler by name, as the slider does when the user
                // lets go.
                TestHost.Call(p, "sliderJog_EndDrag", s, EventArgs.Empty);
                Assert.Equal(0, s.Value, 9);
                Assert.Equal(0.3, cnv.TravelDistance, 9);   // a lever: the belt stays where the drag left it
                s.Value = 0.2;
                // After the spring-back to 0, moving to 0.2 adds 0.2 to the 0.3 already travelled,
                // giving 0.5.
                Assert.Equal(0.5, cnv.TravelDistance, 9);
            }
        }

        [Fact]
        public void ConveyorJogIsDisabledWhileTheSimulationRunsAndFollowsTheBelt()
        {
            using (TestHost t = new TestHost())
            {
                try
                {
                    Conveyor cnv = t.Find<Conveyor>("Conveyor");
                    ConveyorJogTool p = ShowJog(t, cnv);
                    SliderEx s = TestHost.Get<SliderEx>(p, "sliderJog");
                    Simulator.State = SimulationState.Running;
                    Assert.False(s.Enabled);
                    Assert.False(TestHost.Get<ComboBox>(p, "connectionSelector").Enabled);
                    Assert.False(TestHost.Get<ComboBox>(p, "wobjSelector").Enabled);

                    cnv.Layout.JogConveyor(0.4);   // the simulation moves the belt
                    // JogConveyor moves the belt as the simulation does. The slider follows from
                    // 0.3 to 0.3 + 0.4 = 0.7, and TravelDistance staying 0.4 shows that this
                    // update does not jog the belt a second time.
                    Assert.Equal(0.7, s.Value, 6);
                    Assert.Equal(0.4, cnv.TravelDistance, 9);

                    Simulator.State = SimulationState.Stopped;
                    Assert.True(s.Enabled);

                    // A second run follows the belt once; closing the panel lets go of it.
                    var helper = cnv.Layout.ConveyorConnectionWorkobjectHelpers.Values.Single();
                    Simulator.State = SimulationState.Running;
                    // After a second start, the helper's WorkObjectMoved must hold exactly one
                    // handler, so the panel must not subscribe again on each run.
                    Assert.Single(TestHost.Get<Delegate>(helper, "WorkObjectMoved").GetInvocationList());
                    p.CloseTool();
                    // CloseTool must remove the panel's handler, which leaves the event field
                    // null.
                    Assert.Null(TestHost.Get<Delegate>(helper, "WorkObjectMoved"));
                }
                finally
                {
                    // Simulator.State is static like AutoCheck. Stopping it here keeps a failed
                    // assertion from leaving a running simulation for later tests.
                    Simulator.State = SimulationState.Stopped;
                }
            }
        }

        [Fact]
        public void CreateConveyorBuildsItFromThePickedGeometryForEverySimulation()
        {
            using (TestHost t = new TestHost())
            {
                // The count of 2 asserted below includes this added configuration, so the new
                // conveyor has to be put in it too.
                t.Station.SimulationConfigurations.Add(new SimulationConfiguration());
                Part box = t.Find<Part>("Box");
                CreateConveyorTool p = t.Show<CreateConveyorTool>();
                TestHost.Get<ObjectSelectionControl>(p, "selectGeometry").SelectedObject = box;
                // The local reference follows the picked geometry (box at (1.0, 0.8, 0)).
                TestHost.Get<PositionControl>(p, "refFramePosition").Value = new Vector3(0.1, 0, 0.2);
                TestHost.Get<OrientationControl>(p, "refFrameOrientation").Value = new Vector3(0, 0, Math.PI / 2);
                TestHost.Get<NumericTextBox>(p, "numericSize").Value = 1.5;
                TestHost.Click(p, "buttonCreate");

                Conveyor cnv = t.Find<Conveyor>("Conveyor_1");
                // Creating the conveyor moves the picked box under it.
                Assert.Same(cnv, box.Parent);
                Assert.Equal(1.5, cnv.ConveyorParameterization.BeltRange, 9);
                // The belt reference in global terms is the conveyor's global matrix applied after
                // its BeltReference. It must sit at the box position plus the local offset, (1.0 +
                // 0.1, 0.8, 0 + 0.2) = (1.1, 0.8, 0.2), turned pi/2 about Z.
                TestHost.AssertPose(new Matrix4(new Vector3(1.1, 0.8, 0.2), new Vector3(0, 0, Math.PI / 2)), cnv.Transform.GlobalMatrix * cnv.BeltReference);
                Assert.Equal(2, t.Station.SimulationConfigurations.Count(c => c.SimulatedObjects.Contains(cnv)));
                Assert.Same(cnv, Selection.SelectedObjects.SingleSelectedObject);
                Assert.Equal("Conveyor Conveyor_1 created.", Logger.Messages.Last().Text);
            }
        }

        [Fact]
        public void ModifyConveyorRebuildsItAndUpdatesTheConnectionBaseFrame()
        {
            using (TestHost t = new TestHost())
            {
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                ModifyConveyorTool p = ShowModify(t, cnv);
                TestHost.Get<NumericTextBox>(p, "numericSize").Value = 1.5;
                // The belt turned 60 degrees about its start: CNV1's point (0.2 m along X) projects to 0.1 m.
                TestHost.Get<OrientationControl>(p, "refFrameOrientation").Value = new Vector3(0, 0, Math.PI / 3);
                TestHost.Click(p, "buttonApply");

                Assert.Equal(1.5, cnv.ConveyorParameterization.BeltRange, 9);
                // 0.2 * cos(pi/3) = 0.1, compared to 6 decimals because the cosine is not exact.
                Assert.Equal(0.1, cnv.Layout.ConveyorConnections.Single().TravelOffset, 6);
                // The panel follows the rebuilt conveyor: nothing left to apply, and CNV1's new offset is the minimum length.
                Assert.False(p.Controls.Find("buttonApply", true).Single().Enabled);
                NumericTextBox size = TestHost.Get<NumericTextBox>(p, "numericSize");
                size.Value = 0.05;
                // Typing 0.05 is raised back to 0.1, CNV1's new offset, because the belt may not
                // be shorter than its furthest connection.
                Assert.Equal(0.1, size.Value, 6);
                // The base frame sits 0.1 m along the turned belt from its unchanged start (0,
                // -1.5, 0.3). That gives x = 0.1 * cos 60 degrees = 0.05 and y = -1.5 + 0.1 * sin
                // 60 degrees, with the belt's rotation of pi/3 about Z.
                Matrix4 expected = new Matrix4(new Vector3(0.05, -1.5 + 0.1 * Math.Sin(Math.PI / 3), 0.3), new Vector3(0, 0, Math.PI / 3));
                TestHost.AssertPose(expected, t.Find<RsMechanicalUnit>("CNV1").BaseFrame);
            }
        }

        [Theory]
        [InlineData(0.5, 2.0, 0.0)]    // belt start moved past the connection: clamped to the start
        [InlineData(-1.0, 0.8, 0.8)]   // the connection's point 1.2 m along a 0.8 m belt: clamped to the end
        public void ModifiedConveyorClampsConnectionOffsetsToTheBelt(double shift, double length, double offset)
        {
            using (TestHost t = new TestHost())
            {
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                ModifyConveyorTool p = ShowModify(t, cnv);
                // The shift moves the belt start along X from 0 to shift, while CNV1's point stays
                // at x = 0.2. Its new offset is therefore 0.2 - shift, clamped to [0, length]: for
                // the second case, 0.2 - (-1.0) = 1.2 becomes 0.8.
                TestHost.Get<PositionControl>(p, "refFramePosition").Value = new Vector3(shift, 0, 0);
                TestHost.Get<NumericTextBox>(p, "numericSize").Value = length;
                TestHost.Click(p, "buttonApply");

                Assert.Equal(offset, cnv.Layout.ConveyorConnections.Single().TravelOffset, 6);
                // The base frame follows the clamped offset to x = shift + offset: 0.5 in the
                // first case and -1.0 + 0.8 = -0.2 in the second.
                TestHost.AssertPose(new Matrix4(new Vector3(shift + offset, -1.5, 0.3), Vector3.ZeroVector), t.Find<RsMechanicalUnit>("CNV1").BaseFrame);
            }
        }

        [Fact]
        public void ModifyConveyorEnablesApplyOnlyForAChangeAndWritesALoneRepeatFlagChange()
        {
            using (TestHost t = new TestHost())
            {
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                ModifyConveyorTool p = ShowModify(t, cnv);
                Button apply = (Button)p.Controls.Find("buttonApply", true).Single();
                // Apply starts disabled because nothing has changed yet.
                Assert.False(apply.Enabled);
                TestHost.Get<CheckBox>(p, "checkBoxRepeat").Checked = false;
                TestHost.Click(p, "buttonApply");
                // Unchecking repeat is the only change, and Apply must still write it to the
                // layout's object source.
                Assert.False(cnv.Layout.ObjectSource.Repeating);
            }
        }

        [Fact]
        public void ModifyConveyorGivesAConveyorWithoutMotionItsLength()
        {
            using (TestHost t = new TestHost())
            {
                Conveyor cnv = t.Find<Conveyor>("Conveyor");
                // Clears ConveyorParameterization through reflection, which leaves a conveyor
                // without motion data.
                typeof(Conveyor).GetProperty("ConveyorParameterization").SetValue(cnv, null);
                ModifyConveyorTool p = ShowModify(t, cnv);
                TestHost.Get<NumericTextBox>(p, "numericSize").Value = 1.2;
                TestHost.Click(p, "buttonApply");
                // Apply must create a parameterization with the typed length of 1.2.
                Assert.Equal(1.2, cnv.ConveyorParameterization.BeltRange, 9);
            }
        }

        [Fact]
        public void ModifyConveyorKeepsTheBeltAsLongAsTheFurthestConnection()
        {
            using (TestHost t = new TestHost())
            {
                NumericTextBox size = TestHost.Get<NumericTextBox>(ShowModify(t, t.Find<Conveyor>("Conveyor")), "numericSize");
                size.Value = 0.1;
                // 0.1 is raised to 0.2, CNV1's offset and the furthest connection on the sample
                // belt.
                Assert.Equal(0.2, size.Value, 9);
            }
        }

        private static ConveyorJogTool ShowJog(TestHost t, Conveyor cnv)
        {
            t.Select(cnv);
            return t.Show<ConveyorJogTool>();
        }

        private static ModifyConveyorTool ShowModify(TestHost t, Conveyor cnv)
        {
            t.Select(cnv);
            return t.Show<ModifyConveyorTool>("ModifyConveyor");
        }

        private static string[] Items(Control panel, string combo)
        {
            // Item text comes from each item's ToString, so the expected names depend on how
            // connections and work objects print.
            return TestHost.Get<ComboBox>(panel, combo).Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        private static void AssertSlider(SliderEx s, double min, double max, double value)
        {
            // The limits and value are compared to 6 decimals, which absorbs rounding from
            // subtractions such as 0.5 - 0.2.
            Assert.Equal(min, s.OuterMinLimit, 6);
            Assert.Equal(max, s.OuterMaxLimit, 6);
            Assert.Equal(value, s.Value, 6);
        }
    }
}
