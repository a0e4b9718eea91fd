/*
 * Tests for the system information list on the status screen and for the simulation settings
 * reached from the weld progress panel. Each test starts from a controller description file such
 * as info.txt, badxml.txt or nosimdata.txt. It then reaches the screens by passing their field
 * names as strings to TestSupport.Field, acts through menu items, buttons or radio buttons, and
 * checks what the screens show or what the controller holds afterwards. Every test closes its
 * view, or disposes the SpotSystem it built, in finally, so a failed assertion leaves nothing open
 * for the next test.
 */
using System;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>System info from the Info menu, and simulation settings from the weld progress panel.</summary>
    public class InfoSimulationTests
    {
        /// <summary>
        /// Every test reaches the info screen and the weld progress panel from this status screen.
        /// </summary>
        private static SpotViewStatus Status(TpsViewSpotWelcome view)
        {
            return TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus");
        }

        /// <summary>
        /// The _spotInfo field is read only after the Info menu item has been pressed, so the
        /// screen returned is the one that press opened.
        /// </summary>
        private static SpotInfo OpenInfo(TpsViewSpotWelcome view)
        {
            TestSupport.Press(TestSupport.Field<MenuItem>(Status(view), "_miSpotInfo"));
            return TestSupport.Field<SpotInfo>(Status(view), "_spotInfo");
        }

        [Fact]
        public void InfoListsSystemXmlAndControllerValues()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("info.txt");
            try
            {
                System.Windows.Forms.ListView list = TestSupport.Field<System.Windows.Forms.ListView>(OpenInfo(view), "_lsvInfo");
                // Each row becomes "caption=value", built from its first two subitems. The whole
                // list can then be compared as one ordered array.
                string[] rows = list.Items.Cast<System.Windows.Forms.ListViewItem>()
                    .Select(i => i.SubItems[0].Text + "=" + i.SubItems[1].Text).ToArray();
                // Captions go through the text lookup, so the expectations follow the text
                // resources and do not depend on their exact wording.
                Func<string, string> t = TestSupport.Texts.GetString;
                // The expected eight rows, in display order. The path row is built from
                // TestSupport.Here joined with Data and SYSTEM. The last row puts DM1 in front of
                // the option caption.
                Assert.Equal(new[]
                {
                    t("SPOT_TXT_SYSTEMNAME") + "=TestCell",
                    t("SPOT_TXT_PATH") + "=" + Path.Combine(TestSupport.Here, "Data", "SYSTEM"),
                    t("SPOT_TXT_RWVERSION") + "=6.8.2",
                    t("SPOT_TXT_SPOTVERSION") + "=3.4.5",
                    t("SPOT_TXT_SYSTEMTYPE") + "=Servo",
                    t("SPOT_TXT_SERIAL") + "=77-00042",
                    t("SPOT_TXT_CONTROLMODULEOPT") + "=Option A",
                    "DM1 " + t("SPOT_TXT_OPTION") + "=Drive option B",
                }, rows);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void InfoActivatedAgainListsEachRowOnce()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("info.txt");
            try
            {
                SpotInfo info = OpenInfo(view);
                ((DRAVEVIO.Robotics.Taf.Base.ITacActivation)info).Activate();
                // info.txt yields eight rows. If activating the screen a second time appended rows
                // instead of refilling the list, the count would be 16.
                Assert.Equal(8, TestSupport.Field<System.Windows.Forms.ListView>(info, "_lsvInfo").Items.Count);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void SystemXmlWithOtherRootShowsTheError()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("badxml.txt");
            try
            {
                OpenInfo(view);
                // A system file with an unexpected root element must produce the open-data-view
                // message box.
                TestSupport.AssertBoxShown("SPOT_MSGBOX_TXT_OPENDATAVIEW");
                // The failure must not take the status screen down with it.
                Assert.False(Status(view).IsDisposed);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void ChosenModeIsWrittenAndReportedSimulated()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("info.txt");
            try
            {
                // The weld progress panel is held as object because the test only reads fields
                // from it.
                object progress = TestSupport.Field<object>(Status(view), "_weldProgress");
                TestSupport.Field<Button>(progress, "_btnSimulation").PerformClick();
                TestSupport.Pump();
                SimulationSettings settings = TestSupport.Field<SimulationSettings>(progress, "_simSettingsShortcut");
                TestSupport.Field<RadioButton>(settings, "_rdbInhibitedWeld").PerformClick();
                TestSupport.Pump();
                // After inhibited weld is chosen, curr_simdata in T_ROB1's SWDEFUSR module holds a
                // record starting with 2. The system's global state then reports simulation.
                Assert.Equal("[2,1,FALSE,FALSE]", new Controller().Rapid.GetRapidData("T_ROB1", "SWDEFUSR", "curr_simdata").Value.ToString());
                Assert.True(TestSupport.Field<SpotSystem>(view, "_spotSystem").GlobalState.IsSimulated);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void HeaderShowsTimeBesideTheSimulationText()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("info.txt");
            try
            {
                // Writes the simulation record straight into the controller, without going through
                // the settings screen.
                VirtualController.Apply("set T_ROB1/SWDEFUSR/curr_simdata := [1,1,FALSE,FALSE]");
                TestSupport.Pump();
                Status(view).SetLabelTime("12:00");
                // Both labels are checked, so that writing the time must not replace the simulated
                // text that sits beside it.
                Assert.Equal("12:00", TestSupport.Field<TpsLabel>(Status(view), "_labelTime").Text);
                Assert.Equal(TestSupport.Texts.GetString("SPOTSTAT_TXT_ACT"), TestSupport.Field<TpsLabel>(Status(view), "_labelSimulated").Text);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void ModeTappedWithoutSimdataShowsTheError()
        {
            SpotSystem system = TestSupport.NewSystem("nosimdata.txt");
            // The settings screen is built directly for T_ROB2 on a system file without simdata,
            // with no welcome view involved.
            SimulationSettings settings = new SimulationSettings(system, TestSupport.Texts, "T_ROB2");
            try
            {
                TestSupport.Field<RadioButton>(settings, "_rdbInhibitedWeld").PerformClick();
                // A tap on a mode without simdata must give exactly one message box, no more and
                // no fewer.
                Assert.Single(TestSupport.MessageBoxTexts());
            }
            finally
            {
                // Open message boxes are closed before the system is disposed, so that none is
                // left over for later tests.
                System.Windows.Forms.Application.OpenForms.OfType<GTPUMessageBox>().ToList().ForEach(box => box.Close());
                system.Dispose();
            }
        }

        [Fact]
        public void SettingsWithoutSimdataClose()
        {
            SpotSystem system = TestSupport.NewSystem("nosimdata.txt");
            try
            {
                // Building and disposing the settings screen without simdata must finish without
                // an exception.
                SimulationSettings settings = new SimulationSettings(system, TestSupport.Texts, "T_ROB2");
                settings.Dispose();
                Assert.True(settings.IsDisposed);
            }
            finally
            {
                system.Dispose();
            }
        }
    }
}
