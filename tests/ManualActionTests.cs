/*
 * Tests for the manual-actions screen, whose gun-panel buttons and labels start service routines
 * on the controller. Each test opens a view from a controller file, such as servo.txt, pneu.txt or
 * combi.txt, or builds a SpotSystem directly. It then changes the controller state through
 * VirtualController.Apply and presses a control. The tests check the routine call, which the
 * virtual controller prints to the console, or the message box that a failed check shows instead.
 * Console output is captured only for the span of one action and then restored.
 */
using System;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using Control = System.Windows.Forms.Control;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>Manual actions start service routines after their checks.</summary>
    public class ManualActionTests
    {
        /// <summary>Presses the status screen's manual-actions button and gives back the screen it opens.</summary>
        private static SpotViewManualAction OpenManualActions(TpsViewSpotWelcome view)
        {
            // The manual-actions screen is taken from the status screen's field after the click,
            // so it is the screen that the click opened.
            SpotViewStatus status = TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus");
            TestSupport.Field<TpsCtrlPicButtonEx>(status, "_btnManAction").PerformClick();
            TestSupport.Pump();
            return TestSupport.Field<SpotViewManualAction>(status, "_spotViewManualActions");
        }

        private static Control GunPanel(SpotViewManualAction manual)
        {
            // Matching by the end of the type name lets one helper serve the pneumatic and the
            // servo panel. Single fails the test if no such panel, or more than one, is present.
            return manual.MainPanel.Controls.Cast<Control>().Single(c => c.GetType().Name.EndsWith("GunPanel", StringComparison.Ordinal));
        }

        /// <summary>What the controller printed while the action ran.</summary>
        private static string Printed(Action action)
        {
            // Console output is redirected to a StringWriter and restored in finally even when the
            // action throws. Later tests therefore print to the real console again.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                action();
                // Pump runs while output is still captured, so that anything it prints is counted
                // too.
                TestSupport.Pump();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        private static void Press(Control panel, string button)
        {
            TestSupport.Field<System.Windows.Forms.Button>(panel, button).PerformClick();
        }

        private static void Answer(string text, string button)
        {
            // Looks for exactly one open message box whose MessageText control shows the text.
            // Then it clicks exactly one button with the given caption on that box.
            GTPUMessageBox box = System.Windows.Forms.Application.OpenForms.OfType<GTPUMessageBox>()
                .Single(b => b.Controls["MessageText"].Text == text);
            box.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == button).PerformClick();
        }

        [Fact]
        public void ButtonCallsItsRoutineInTheSelectedTask()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("servo.txt");
            try
            {
                SpotViewManualAction manual = OpenManualActions(view);
                // Choosing task 2 routes the call to T_ROB2. Without this choice, the same button
                // prints a call in T_ROB1, as the other tests show.
                TestSupport.Press(TestSupport.Field<MenuItem>(manual, "_miSpotTask2"));
                string printed = Printed(() => Press(GunPanel(manual), "_btnSetForce"));
                Assert.Equal("[controller] T_ROB2 CallRoutine ManualSetForce regain=None", printed.Trim());
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Theory]
        [InlineData("state motorsoff", "COMMON_TXT_STATEMOFF")]
        [InlineData("mechunit ROB_2 uncalibrated", "VIEWCAL_TXT_MECHUNIT_NOTCALIBRATED")]
        [InlineData("task T_ROB1 pp=", "VIEWPROD_TXT_NONEPP")]
        public void FailedCheckShowsItsMessageAndStartsNothing(string controllerLine, string message)
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("servo.txt");
            try
            {
                SpotViewManualAction manual = OpenManualActions(view);
                VirtualController.Apply(controllerLine);
                string printed = Printed(() => Press(GunPanel(manual), "_btnWeld"));
                Assert.DoesNotContain("CallRoutine", printed);
                Assert.Contains(TestSupport.Texts.GetString(message), TestSupport.MessageBoxTexts());
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void RoutineCallErrorIsShown()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("servo.txt");
            try
            {
                SpotViewManualAction manual = OpenManualActions(view);
                // A start result of -1 makes the routine call fail. The failure must surface as
                // the start-service-routine message.
                VirtualController.Apply("task T_ROB1 start=-1");
                Press(GunPanel(manual), "_btnWeld");
                TestSupport.AssertBoxShown("SPOT_MSGBOX_TXT_STARTSERVICEROUTINE");
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void RegainRequestCallsAgainRegainingFromTheRoutine()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("servo.txt");
            try
            {
                SpotViewManualAction manual = OpenManualActions(view);
                // This start result makes the first call end in the regain question. Answering yes
                // must issue a second call.
                VirtualController.Apply("task T_ROB1 start=notstartedatroutine");
                string printed = Printed(() =>
                {
                    Press(GunPanel(manual), "_btnWeld");
                    // Pump comes before Answer, so the regain box is open when Answer looks for
                    // it.
                    TestSupport.Pump();
                    Answer(TestSupport.Texts.GetString("VIEWRCO_TXT_REGAINMSG2"), TestSupport.Texts.GetString("COMMON_TXT_YES"));
                });
                // Both calls must appear in order within one capture: ManualSpot first with regain
                // None, then again with RegainFromRoutine.
                Assert.Equal(new[]
                {
                    "[controller] T_ROB1 CallRoutine ManualSpot regain=None",
                    "[controller] T_ROB1 CallRoutine ManualSpot regain=RegainFromRoutine"
                }, printed.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        /// <summary>A tap on a label: the display delivers it only to an enabled control.</summary>
        private static void TapLabel(Control panel, string label)
        {
            Control target = TestSupport.Field<Control>(panel, label);
            if (target.Enabled)
            {
                // OnClick is invoked by name through TestSupport.Call rather than by clicking.
                TestSupport.Call(target, "OnClick", EventArgs.Empty);
            }
        }

        [Fact]
        public void ServoLabelStartsNoRoutineInAuto()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("servo.txt");
            try
            {
                Control panel = GunPanel(OpenManualActions(view));
                VirtualController.Apply("mode auto");
                // In auto the same label tap must start no routine. Back in manual, it must call
                // ManualSetForce in T_ROB1.
                Assert.DoesNotContain("CallRoutine", Printed(() => TapLabel(panel, "_lblSetForce")));
                VirtualController.Apply("mode manual");
                Assert.Equal("[controller] T_ROB1 CallRoutine ManualSetForce regain=None", Printed(() => TapLabel(panel, "_lblSetForce")).Trim());
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void OpenedInAutoAfterManualStartsGreyed()
        {
            SpotSystem system = TestSupport.NewSystem("servo.txt");
            try
            {
                // A first screen is built and disposed while the system is in manual. Only then
                // does the mode switch to auto, before the second screen is built. A null third
                // argument is passed here, where views otherwise give a task name.
                new SpotViewManualAction(system, TestSupport.Texts, null).Dispose();
                VirtualController.Apply("mode auto");
                using (SpotViewManualAction manual = new SpotViewManualAction(system, TestSupport.Texts, null))
                {
                    // A screen created in auto, after an earlier one existed in manual, must show
                    // the weld button disabled from the start.
                    Assert.False(TestSupport.Field<System.Windows.Forms.Button>(GunPanel(manual), "_btnWeld").Enabled);
                }
            }
            finally
            {
                system.Dispose();
            }
        }

        [Theory]
        [InlineData("pneu.txt", "PneumaticGunPanel", true)]
        [InlineData("servo.txt", "ServoGunPanel", false)]
        [InlineData("combi.txt", "ServoGunPanel", true)]
        public void PanelFollowsTheSystemType(string controllerFile, string panel, bool hiLift)
        {
            TpsViewSpotWelcome view = TestSupport.OpenView(controllerFile);
            try
            {
                Control gunPanel = GunPanel(OpenManualActions(view));
                Assert.Equal(panel, gunPanel.GetType().Name);
                Assert.Equal(hiLift, TestSupport.Field<System.Windows.Forms.Button>(gunPanel, "_btnOpenCloseHilift").Visible);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }
    }
}
