/*
 * Tests for the process I/O screen that the status screen's equipment button opens, and for the
 * equipment-OK icon on the same signals panel. OpenProcess sets the gun and view menus explicitly
 * every time, so that each test starts from gun1's gun view. Rows are found by signal name. Writes
 * are issued through command menu items chosen by position, and the result is read back both from
 * the list row and from the controller signal, through a fresh Controller. Operating mode changes
 * are applied through VirtualController.Apply and decide whether writes and the number pad are
 * allowed.
 */
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>The process I/O screen opened from the status screen's equipment button.</summary>
    public class ProcessIoTests
    {
        /// <summary>Presses the equipment button and picks gun1 and its first view (the choice is kept across screens).</summary>
        private static SpotViewProcess OpenProcess(TpsViewSpotWelcome view)
        {
            // The signals panel is held as object because only its fields are used.
            object panel = TestSupport.Field<object>(TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus"), "_spotSignals");
            TestSupport.Field<TpsCtrlPicButtonEx>(panel, "_btnProcessIO").PerformClick();
            TestSupport.Pump();
            SpotViewProcess process = TestSupport.Field<SpotViewProcess>(panel, "_spotViewProcessSignals");
            // Because the gun and view choice carries over between screens, both menus are set
            // here rather than left at whatever an earlier test picked.
            Choose(process, "_miGun", "gun1");
            Choose(process, "_miView", TestSupport.Texts.GetString("SPOTEQ_TXT_GUN"));
            return process;
        }

        private static void Choose(SpotViewProcess process, string menu, string text)
        {
            // Presses every item whose text matches exactly. If none matches, nothing is pressed
            // and the lists keep what they showed before.
            foreach (MenuItem item in TestSupport.Field<MenuItem>(process, menu).MenuItems)
            {
                if (item.Text == text)
                {
                    TestSupport.Press(item);
                }
            }
        }

        private static ListView List(SpotViewProcess process, string panel, string list)
        {
            // Each list sits inside its own panel field. The panel is looked up first, then the
            // ListView inside it.
            return TestSupport.Field<ListView>(TestSupport.Field<object>(process, panel), list);
        }

        private static ListView Inputs(SpotViewProcess p) { return List(p, "_spotInputSignals", "_listViewInputSignals"); }
        private static ListView Outputs(SpotViewProcess p) { return List(p, "_spotOutputSignals", "_listViewOutputSignals"); }
        private static ListView Groups(SpotViewProcess p) { return List(p, "_spotGroupSignals", "_listViewGroupSignals"); }

        private static string[] Names(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        private static ListViewItem Row(ListView list, string name)
        {
            // Single makes a missing or duplicated signal name fail the test.
            return list.Items.Cast<ListViewItem>().Single(i => i.Text == name);
        }

        /// <summary>Taps a row as the user does: it gets selected and the list raises ItemActivate.</summary>
        private static void Tap(ListView list, string name)
        {
            Row(list, name).Selected = true;
            TestSupport.Pump();
        }

        private static MenuItem CmdItem(SpotViewProcess process, int index)
        {
            // Command items are picked by position. Index 0 opens the number pad for a group
            // signal. Index 1 is the set item, whose text shows the value that pressing it will
            // write.
            return process.Menu.MenuItems[index];
        }

        private static Signal ControllerSignal(string name)
        {
            // Reading through a new Controller checks the signal itself, independently of what the
            // list shows.
            return new Controller().IOSystem.GetSignal(name);
        }

        [Fact]
        public void SettingAnOutputWritesTheSignal()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("processio.txt");
            try
            {
                SpotViewProcess process = OpenProcess(view);
                Tap(Outputs(process), "do_g1_close");
                // do_g1_close is 0 in processio.txt, so the set item offers "1".
                Assert.Equal("1", CmdItem(process, 1).Text);
                TestSupport.Press(CmdItem(process, 1));
                // After the press, both the signal and the row's image index show 1.
                Assert.Equal(1f, ((DigitalSignal)ControllerSignal("do_g1_close")).Value);
                Assert.Equal(1, Row(Outputs(process), "do_g1_close").ImageIndex);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void GroupOutputIsListedAndSetThroughTheNumberPad()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("processio.txt");
            try
            {
                SpotViewProcess process = OpenProcess(view);
                // The group value is shown in the second column. go_g1_force starts at 3.
                Assert.Equal("3", Row(Groups(process), "go_g1_force").SubItems[1].Text);
                Tap(Groups(process), "go_g1_force");
                TestSupport.Press(CmdItem(process, 0));
                TpsCtrlNumPadWrapper pad = TestSupport.Field<TpsCtrlNumPadWrapper>(process, "_numPad");
                // The test expects the pad for this signal to stop at 15. The 9 entered next lies
                // within that range.
                Assert.Equal(15, pad.Max);
                // Keys are pressed by their caption. Pressing 9 and then OK must write 9 to the
                // signal and show 9 in the row.
                foreach (string key in new[] { "9", "OK" })
                {
                    pad.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == key).PerformClick();
                }
                TestSupport.Pump();
                Assert.Equal(9u, ((GroupSignal)ControllerSignal("go_g1_force")).GroupValue);
                Assert.Equal("9", Row(Groups(process), "go_g1_force").SubItems[1].Text);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void NumberPadComesBackAfterAutoOnlyWhileOpen()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("processio.txt");
            try
            {
                SpotViewProcess process = OpenProcess(view);
                Tap(Groups(process), "go_g1_force");
                TestSupport.Press(CmdItem(process, 0));
                TpsCtrlNumPadWrapper pad = TestSupport.Field<TpsCtrlNumPadWrapper>(process, "_numPad");
                // With the pad open, switching to auto must hide it, and switching back to manual
                // must show it again.
                foreach (string mode in new[] { "auto", "manual" })
                {
                    VirtualController.Apply("mode " + mode);
                    TestSupport.Pump();
                    Assert.Equal(mode == "manual", pad.Visible);
                }
                // After Cancel, the pad is no longer open, so a later switch to manual must leave
                // it hidden.
                pad.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "Cancel").PerformClick();
                VirtualController.Apply("mode manual");
                TestSupport.Pump();
                Assert.False(pad.Visible);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void ViewAndGunMenusRefillTheLists()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("processio.txt");
            try
            {
                SpotViewProcess process = OpenProcess(view);
                // The water-and-air view for gun1 lists one input, one output and no group
                // signals.
                Choose(process, "_miView", TestSupport.Texts.GetString("SPOTEQ_TXT_WATERANDAIR"));
                Assert.Equal(new[] { "di_g1_water" }, Names(Inputs(process)));
                Assert.Equal(new[] { "do_g1_water" }, Names(Outputs(process)));
                Assert.Empty(Names(Groups(process)));

                // Switching to gun2 while keeping the same view must refill all three lists: one
                // input, no outputs, and go_g2_flow with the value 5.
                Choose(process, "_miGun", "gun2");
                Assert.Equal(new[] { "di_g2_water" }, Names(Inputs(process)));
                Assert.Empty(Names(Outputs(process)));
                Assert.Equal(new[] { "go_g2_flow" }, Names(Groups(process)));
                Assert.Equal("5", Row(Groups(process), "go_g2_flow").SubItems[1].Text);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void InAutoNoWriteHappens()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("processio.txt");
            try
            {
                SpotViewProcess process = OpenProcess(view);
                VirtualController.Apply("mode auto");
                TestSupport.Pump();
                Tap(Outputs(process), "do_g1_close");
                // In auto the set item is disabled.
                Assert.False(CmdItem(process, 1).Enabled);
                TestSupport.Press(CmdItem(process, 1));
                // Even a forced press of the disabled set item leaves the output at 0.
                Assert.Equal(0f, ((DigitalSignal)ControllerSignal("do_g1_close")).Value);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void EquipmentOkIconShowsABadQualityAndItsRecovery()
        {
            // core.txt is enough here, since only the equipment-OK icon on the signals panel is
            // checked.
            TpsViewSpotWelcome view = TestSupport.OpenView("core.txt");
            try
            {
                object panel = TestSupport.Field<object>(TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus"), "_spotSignals");
                PictureBox icon = TestSupport.Field<PictureBox>(panel, "_imageEquipOK");
                foreach (string quality in new[] { "Bad", "Good" })
                {
                    System.Drawing.Image shown = icon.Image;
                    VirtualController.Apply("signal di_eq1_equipment_ok 1 quality=" + quality);
                    TestSupport.Pump();
                    // NotSame compares references. Each change of signal quality, first to Bad and
                    // then back to Good, must therefore put a different Image object in the icon.
                    Assert.NotSame(shown, icon.Image);
                }
            }
            finally
            {
                TestSupport.Close(view);
            }
        }
    }
}
