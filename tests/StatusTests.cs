/*
 * Tests the pendant's spot welcome view and its status screen against the virtual controller. Most
 * tests open the view through TestSupport.OpenView, which loads a controller file, installs and
 * activates the view in a 640×480 form, waits for the spot system and pumps messages. Close runs
 * in finally, and it also closes every open form, so message boxes do not carry over into the next
 * test. Screen content is read by field name through reflection, so renaming a private field in
 * the view classes breaks these tests. Controller changes reach the screen as queued updates,
 * which is why each Apply is followed by Pump before asserting.
 */
using System;
using System.Drawing;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>Start, the status screen, its live updates, task switch, activation.</summary>
    public class StatusTests
    {
        /// <summary>
        /// Returns null when startup built no status screen, as UnknownSystemTypeShowsStartupError
        /// expects.
        /// </summary>
        private static SpotViewStatus Status(TpsViewSpotWelcome view)
        {
            return TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus");
        }

        /// <summary>
        /// Field searches base types as well, so a label declared in a base panel class is still
        /// found.
        /// </summary>
        private static string Label(object panel, string name)
        {
            return TestSupport.Field<TpsLabel>(panel, name).Text;
        }

        /// <summary>
        /// The weld step is the selected index of the process control inside the progress panel.
        /// With core.txt it reads 2 for T_ROB1 at start, 3 after GUIGunState{1} := 4, and 4 for
        /// T_ROB2.
        /// </summary>
        private static int WeldStep(SpotViewStatus status)
        {
            object progress = TestSupport.Field<object>(status, "_weldProgress");
            return TestSupport.Field<int>(TestSupport.Field<object>(progress, "_stProcessCtrl"), "_selectedIndex");
        }

        [Fact]
        public void InstallOpensStatusScreenOnFirstTask()
        {
            // "sample" loads Sample/controller.txt instead of a file from tests/Data. Install
            // clears the static _selectedTask, so the screen starts on the first task.
            TpsViewSpotWelcome view = TestSupport.OpenView("sample");
            try
            {
                object program = TestSupport.Field<object>(Status(view), "_spotProgram");
                Assert.Equal("T_ROB1", Label(program, "_lblTaskValue"));
                Assert.Equal("SpotProg1", Label(program, "_lblProgramValue"));
                // No message box may be open after a good start.
                Assert.Empty(TestSupport.MessageBoxTexts());
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void ClosingWithAGunOfUnknownTypeThrowsNothing()
        {
            TestSupport.LoadController("sample");
            // Adds gun3 with type code 3, the code that SpotSystemTests expects to map to
            // GunTypes.All. The view is then opened with null, so the controller keeps this
            // addition instead of being reloaded.
            VirtualController.Apply("PERS T_ROB1/SWDEFUSR gunnum gun3 := 3;");
            TpsViewSpotWelcome view = TestSupport.OpenView(null);
            Assert.NotNull(Status(view));
            // Close is called outside any try block: the test passes only if closing raises
            // nothing.
            TestSupport.Close(view);
        }

        [Fact]
        public void UnknownSystemTypeShowsStartupError()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("badtype.txt");
            try
            {
                // With an unknown system type, the view builds no status screen and shows the
                // startup error instead. AssertBoxShown matches the key's text only up to its
                // first placeholder brace.
                Assert.Null(Status(view));
                TestSupport.AssertBoxShown("SPOT_MSGBOX_TXT_STARTUPNOK");
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void StatusPanelsShowTheControllerData()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                SpotViewStatus status = Status(view);
                object instruction = TestSupport.Field<object>(status, "_spotInstruction");
                Assert.Equal("p1", Label(instruction, "_lblTargetValue"));
                // The two spot names of T_ROB1 are shown joined by a comma and a space.
                Assert.Equal("s1, s2", Label(instruction, "_lblSpotNameValue"));
                Assert.Equal("gun1", Label(instruction, "_lblGunNameValue"));
                Assert.Equal(2, WeldStep(status));
                object fault = TestSupport.Field<object>(status, "_weldFaultState");
                // Contains rather than Equal, since the label may hold more than the bare code. A
                // non-empty fault is expected in red.
                Assert.Contains("612", Label(fault, "_lblFaultStatusValue"));
                Assert.Equal(Color.Red, TestSupport.Field<TpsLabel>(fault, "_lblFaultStatus").ForeColor);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void EmptyFaultCodeShowsOk()
        {
            TestSupport.LoadController("core.txt");
            // The code is emptied before the view opens, so the first read already sees it.
            // OpenView(null) keeps this change instead of reloading core.txt.
            VirtualController.Apply("set GUICurrErrCode := \"\"");
            TpsViewSpotWelcome view = TestSupport.OpenView(null);
            try
            {
                object fault = TestSupport.Field<object>(Status(view), "_weldFaultState");
                Assert.Equal(TestSupport.Texts.GetString("SPOTSTAT_TXT_PROCESSOK"), Label(fault, "_lblFaultStatus"));
                Assert.Equal(Color.Green, TestSupport.Field<TpsLabel>(fault, "_lblFaultStatus").ForeColor);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void TaskDataChangesShowLive()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                SpotViewStatus status = Status(view);
                VirtualController.Apply("set T_ROB1/SWBAS_I/curr_target := \"p7\"");
                VirtualController.Apply("set GUIGunState{1} := 4");
                VirtualController.Apply("set GUICurrProcHook{1} := \"PostWeld\"");
                // All three changes are applied before one Pump, which runs the message loop five
                // times with short sleeps. Only then are the labels read.
                TestSupport.Pump();
                Assert.Equal("p7", Label(TestSupport.Field<object>(status, "_spotInstruction"), "_lblTargetValue"));
                // A gun state of 4 on task 1 moves the weld step from its start value of 2 to 3.
                Assert.Equal(3, WeldStep(status));
                Assert.Equal("PostWeld", Label(TestSupport.Field<object>(status, "_weldProgress"), "_lblCurrUserHookValue"));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void StatusFollowsAfterDataViewSwitchedTaskAndClosed()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                SpotViewStatus status = Status(view);
                // Opens the process data view from the status screen, switches it to T_ROB2 and
                // cancels it. The status screen must keep following T_ROB1 afterwards.
                TestSupport.Press(TestSupport.Field<MenuItem>(status, "_miProcData"));
                SpotViewData data = TestSupport.Field<SpotViewData>(status, "_spotViewProcessData");
                TestSupport.Press(TestSupport.Field<MenuItem>(data, "_miSpotTask2"));
                TestSupport.Press(data.CancelItem);
                Assert.True(data.IsDisposed);

                VirtualController.Apply("set T_ROB1/SWBAS_I/curr_target := \"p6\"");
                TestSupport.Pump();
                // p6 showing here proves that the status screen still gets T_ROB1 updates after
                // the data view was disposed.
                Assert.Equal("p6", Label(TestSupport.Field<object>(status, "_spotInstruction"), "_lblTargetValue"));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void FaultTypeChangeAloneRedrawsFaultPanel()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                object fault = TestSupport.Field<object>(Status(view), "_weldFaultState");
                PictureBox icon = TestSupport.Field<PictureBox>(fault, "_iconErrType");
                // Keeps the image shown for the Warning type that core.txt starts with.
                Image warning = icon.Image;
                // Only the fault type changes, not the code. The test expects both the stored type
                // and the icon to be updated anyway.
                VirtualController.Apply("set GUICurrErrType := \"Error\"");
                TestSupport.Pump();
                Assert.Equal("Error", TestSupport.Field<string>(fault, "_currFaultType"));
                // NotSame compares references, so any new Image object passes, even one that looks
                // the same.
                Assert.NotSame(warning, icon.Image);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void EquipmentOkIconFollowsItsSignal()
        {
            // The screen is built before the equipment has its signals, as with a slow controller.
            TpsViewSpotWelcome view;
            // OpenView waits for Ready, which cannot happen while this lock is held. So only
            // Install runs inside the lock, and the wait comes after it is released.
            lock (TestSupport.ControllerLock)
            {
                view = TestSupport.Install("core.txt");
            }
            // Once the lock is released, init can finish, and Pump then lets the late signal
            // updates reach the already built screen.
            TestSupport.Until(() => TestSupport.Field<SpotSystem>(view, "_spotSystem").Ready);
            TestSupport.Pump();
            try
            {
                object signals = TestSupport.Field<object>(Status(view), "_spotSignals");
                DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox icon = TestSupport.Field<DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox>(signals, "_imageEquipOK");
                // The icon's Tag holds the signal value as text: "1" while the signal is set, "0"
                // after it is cleared.
                Assert.Equal("1", icon.Tag.ToString());
                VirtualController.Apply("signal di_eq1_equipment_ok 0");
                TestSupport.Pump();
                Assert.Equal("0", icon.Tag.ToString());
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void AutoModeOrRunningLocksManualActions()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                TpsCtrlPicButtonEx button = TestSupport.Field<TpsCtrlPicButtonEx>(Status(view), "_btnManAction");
                // In manual mode and not executing, the button is enabled. Auto mode disables it
                // on its own, and so does running execution.
                Assert.True(button.Enabled);
                VirtualController.Apply("mode auto");
                TestSupport.Pump();
                Assert.False(button.Enabled);
                VirtualController.Apply("mode manual");
                // The mode goes back to manual before execution starts, so the disable that
                // follows comes from execution alone.
                VirtualController.Apply("execution running");
                TestSupport.Pump();
                Assert.False(button.Enabled);
                VirtualController.Apply("execution stopped");
                TestSupport.Pump();
                Assert.True(button.Enabled);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void StatusOpenedInAutoLocksManualActions()
        {
            SpotSystem system = TestSupport.NewSystem("core.txt");
            VirtualController.Apply("mode auto");
            // The screen is built directly, after the mode is already auto, so the disabled button
            // must come from the initial read and not from a change event.
            SpotViewStatus status = new SpotViewStatus(system, TestSupport.Texts, null, false);
            Assert.False(TestSupport.Field<TpsCtrlPicButtonEx>(status, "_btnManAction").Enabled);
            // The screen is disposed before the system it was built on.
            status.Dispose();
            system.Dispose();
        }

        [Fact]
        public void TaskMenuMovesScreenToOtherTask()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                SpotViewStatus status = Status(view);
                MenuItem rob1 = TestSupport.Field<MenuItem>(status, "_miSpotTask1");
                MenuItem rob2 = TestSupport.Field<MenuItem>(status, "_miSpotTask2");
                Assert.True(rob1.Checked);
                // Pressing task 2 moves the check mark and rereads the program, target and weld
                // step for T_ROB2.
                TestSupport.Press(rob2);
                Assert.True(rob2.Checked);
                Assert.False(rob1.Checked);
                Assert.Equal("Prog2", Label(TestSupport.Field<object>(status, "_spotProgram"), "_lblProgramValue"));
                Assert.Equal("p2", Label(TestSupport.Field<object>(status, "_spotInstruction"), "_lblTargetValue"));
                Assert.Equal(4, WeldStep(status));

                // Both tasks change, but only T_ROB2's p9 may show, which proves the screen has
                // stopped showing T_ROB1 data.
                VirtualController.Apply("set T_ROB1/SWBAS_I/curr_target := \"p8\"");
                VirtualController.Apply("set T_ROB2/SWBAS_I/curr_target := \"p9\"");
                VirtualController.Apply("set GUICurrErrCode := \"\"");
                TestSupport.Pump();
                Assert.Equal("p9", Label(TestSupport.Field<object>(status, "_spotInstruction"), "_lblTargetValue"));
                Assert.Equal(TestSupport.Texts.GetString("SPOTSTAT_TXT_PROCESSOK"), Label(TestSupport.Field<object>(status, "_weldFaultState"), "_lblFaultStatus"));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void DisposingOneOfTwoStatusScreensLeavesTheOtherFollowing()
        {
            SpotSystem system = TestSupport.NewSystem("core.txt");
            // Two screens share one system, each on its own task.
            SpotViewStatus first = new SpotViewStatus(system, TestSupport.Texts, "T_ROB1", false);
            SpotViewStatus second = new SpotViewStatus(system, TestSupport.Texts, "T_ROB2", false);
            first.Dispose();
            // ActiveGunNumbers is static and so shared by all screens. The test expects it to
            // survive the first screen's disposal while the second remains.
            Assert.NotNull(SpotViewStatus.ActiveGunNumbers);
            VirtualController.Apply("set T_ROB2/SWBAS_I/curr_target := \"p9\"");
            TestSupport.Pump();
            Assert.Equal("p9", Label(TestSupport.Field<object>(second, "_spotInstruction"), "_lblTargetValue"));
            second.Dispose();
            system.Dispose();
        }

        [Fact]
        public void ActivateRereadsWhatChangedWhileHidden()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                SpotViewStatus status = Status(view);
                ((ITpsViewActivation)view).Deactivate();
                // While deactivated, the screen keeps showing p1 even after Pump.
                VirtualController.Apply("set T_ROB1/SWBAS_I/curr_target := \"p5\"");
                TestSupport.Pump();
                Assert.Equal("p1", Label(TestSupport.Field<object>(status, "_spotInstruction"), "_lblTargetValue"));
                ((ITpsViewActivation)view).Activate();
                TestSupport.Pump();
                // Activate rereads the data, so p5 shows without any further change.
                Assert.Equal("p5", Label(TestSupport.Field<object>(status, "_spotInstruction"), "_lblTargetValue"));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }
    }
}
