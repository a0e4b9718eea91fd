/*
 * Tests for the program-data screen opened from the status screen's Data menu and for its record
 * editor. OpenData selects the SpotData type. Rows are tapped, and a second tap on the same row
 * opens the editor, a master dialog holding one row for the whole record and one row per field.
 * Field values are entered on a number pad or through True/False menu items. OK writes the record
 * to the controller, Undo restores the values as they were listed, and Save Module writes the
 * module file. Failures must surface as message boxes while the editor stays open. The operating
 * mode and read-only modules decide what can be edited.
 */
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>Program data opened from the status screen's Data menu, and its record editor.</summary>
    public class ProgramDataTests
    {
        /// <summary>Presses Data on the status screen and picks SpotData in the Data Types menu.</summary>
        private static SpotViewData OpenData(TpsViewSpotWelcome view)
        {
            SpotViewStatus status = TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus");
            // The data screen is taken from the status screen only after the Data menu item has
            // been pressed.
            TestSupport.Press(TestSupport.Field<MenuItem>(status, "_miProcData"));
            SpotViewData data = TestSupport.Field<SpotViewData>(status, "_spotViewProcessData");
            // Every item captioned SpotData is pressed. If none matches, the screen stays on
            // whatever type it opened with.
            foreach (MenuItem item in TestSupport.Field<MenuItem>(data, "_miDataType").MenuItems)
            {
                if (item.Text == "SpotData")
                {
                    TestSupport.Press(item);
                }
            }
            return data;
        }

        private static ListView DataList(SpotViewData data)
        {
            // The list sits inside the _spotDataListView panel, so that panel is looked up first.
            return TestSupport.Field<ListView>(TestSupport.Field<object>(data, "_spotDataListView"), "_lvData");
        }

        private static string[] Rows(ListView list)
        {
            // A row reads as name, value and module joined by spaces, for example "s1
            // [1,3000,TRUE] User".
            return list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.SubItems[2].Text).ToArray();
        }

        /// <summary>One tap on a row: it gets selected and the list raises ItemActivate.</summary>
        private static void Tap(ListView list, string name)
        {
            ListViewItem row = list.Items.Cast<ListViewItem>().Single(i => i.Text == name);
            // The row is cleared before it is selected, so that even a row that is already
            // selected changes state and goes through selection again.
            row.Selected = false;
            row.Selected = true;
            TestSupport.Pump();
        }

        /// <summary>Taps the row twice, which opens the editor.</summary>
        private static GTPUMasterDialog OpenRecord(SpotViewData data, string name)
        {
            Tap(DataList(data), name);
            Tap(DataList(data), name);
            // The editor is read from the data screen's field after the second tap.
            return TestSupport.Field<GTPUMasterDialog>(data, "_spotEditDataView");
        }

        private static ListView Fields(GTPUMasterDialog editor)
        {
            return TestSupport.Field<ListView>(editor, "_lvData");
        }

        private static string Value(ListView list, string name)
        {
            // The second column holds the value, either of a record in the data list or of a field
            // in the editor.
            return list.Items.Cast<ListViewItem>().Single(i => i.Text == name).SubItems[1].Text;
        }

        private static TpsCtrlNumPadWrapper Pad(GTPUMasterDialog editor)
        {
            return TestSupport.Field<TpsCtrlNumPadWrapper>(editor, "_numPad");
        }

        private static void Keys(TpsCtrlNumPadWrapper pad, params string[] keys)
        {
            // Each key is found by its caption. Single requires exactly one button with that
            // caption. Pump runs once after the last key.
            foreach (string key in keys)
            {
                pad.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == key).PerformClick();
            }
            TestSupport.Pump();
        }

        private static string ControllerValue(string task, string module, string name)
        {
            // Reads the stored value as text through a new Controller, independently of any
            // screen.
            return new Controller().Rapid.GetRapidData(task, module, name).Value.ToString();
        }

        [Fact]
        public void ListShowsEachInstanceAndArrayElementOfTheTask()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                SpotViewData data = OpenData(view);
                // The array s2 gets one row per element, with the index in braces. s9 is listed
                // with the module Fixed.
                Assert.Equal(new[]
                {
                    "s1 [1,3000,TRUE] User",
                    "s2{1} [2,3500,TRUE] User",
                    "s2{2} [3,4000,FALSE] User",
                    "s9 [9,2800,FALSE] Fixed"
                }, Rows(DataList(data)));

                // Task 2 lists only its own instance, s20.
                TestSupport.Press(TestSupport.Field<MenuItem>(data, "_miSpotTask2"));
                Assert.Equal(new[] { "s20 [4,3200,TRUE] User" }, Rows(DataList(data)));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void ScreenOpenedOnOneTypeOpensTheEditorFromItsMenuItem()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                // The screen is built directly for T_ROB1 and the spotdata type, then shown over
                // the status screen, without going through the Data menu.
                SpotViewData data = new SpotViewData(TestSupport.Field<SpotSystem>(view, "_spotSystem"), TestSupport.Texts, "T_ROB1", "spotdata");
                data.ShowMe(TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus"));
                Tap(DataList(data), "s1");
                // With a row selected, the SpotData command item alone must open the editor.
                TestSupport.Press(data.Menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "SpotData"));
                Assert.NotNull(TestSupport.Field<GTPUMasterDialog>(data, "_spotEditDataView"));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void OkWritesTheEditedArrayElementOnly()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                SpotViewData data = OpenData(view);
                GTPUMasterDialog editor = OpenRecord(data, "s2{2}");
                // Field rows are named with a trailing " :=", so lookups use that exact text.
                Tap(Fields(editor), "tip_force :=");
                // Entering 4500 and OK changes tip_force of s2{2} from 4000 to 4500 in the editor
                // only, before anything is written.
                Keys(Pad(editor), "4", "5", "0", "0", "OK");
                Assert.Equal("4500", Value(Fields(editor), "tip_force :="));

                TestSupport.Press(editor.ActionItem);
                // OK rewrites s2 with the first element unchanged, [2,3500,TRUE], and the second
                // as [3,4500,FALSE]. The editor then closes and the list row shows the new
                // element.
                Assert.Equal("[[2,3500,TRUE],[3,4500,FALSE]]", ControllerValue("T_ROB1", "User", "s2"));
                Assert.True(editor.IsDisposed);
                Assert.Equal("[3,4500,FALSE]", Value(DataList(data), "s2{2}"));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void FailedWriteIsShownAndKeepsTheEditAndTheListedValue()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                GTPUMasterDialog editor = OpenRecord(OpenData(view), "s2{2}");
                Tap(Fields(editor), "tip_force :=");
                Keys(Pad(editor), "4", "5", "0", "0", "OK");
                // The module is reloaded with a shorter array while the record is open.
                VirtualController.Apply("set T_ROB1/User/s2 := [[2,3500,TRUE]]");
                // s2 now has a single element, so the write to element 2 fails. The editor must
                // stay open and show the unexpected-error message.
                TestSupport.Press(editor.ActionItem);
                Assert.False(editor.IsDisposed);
                TestSupport.AssertBoxShown("SPOT_MSGBOX_COMMON_UNEXPECTED");
                TestSupport.Press(TestSupport.Field<MenuItem>(editor, "_miUndo"));
                // Undo restores 4000, the value as it was listed before the edit.
                Assert.Equal("4000", Value(Fields(editor), "tip_force :="));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void FailedModuleSaveIsShownAndKeepsTheEditorOpen()
        {
            // programdata.txt maps no HOME folder, so the module file cannot be written.
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                GTPUMasterDialog editor = OpenRecord(OpenData(view), "s1");
                TestSupport.Press(TestSupport.Field<MenuItem>(editor, "_miSaveModule"));
                // The single open box is the save question. Answering Yes attempts the save, which
                // fails here.
                System.Windows.Forms.Application.OpenForms.OfType<GTPUMessageBox>().Single()
                    .Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "Yes").PerformClick();
                TestSupport.Pump();
                Assert.False(editor.IsDisposed);
                TestSupport.AssertBoxShown("SPOT_MSGBOX_COMMON_UNEXPECTED");
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void ReadOnlyModuleRecordIsNotEditable()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                GTPUMasterDialog editor = OpenRecord(OpenData(view), "s9");
                // s9 comes from the Fixed module. Its editor shows the record row plus its three
                // fields, four rows in all. Every row and the action item are disabled.
                Assert.Equal(4, Fields(editor).Items.Count);
                Assert.All(Fields(editor).Items.Cast<ListViewItem>(), row => Assert.False(row.Enabled));
                Assert.False(editor.ActionItemEnabled);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void NumberPadTakesItsLimitsFromTheController()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                GTPUMasterDialog editor = OpenRecord(OpenData(view), "s1");
                Tap(Fields(editor), "tip_force :=");
                TpsCtrlNumPadWrapper pad = Pad(editor);
                // tip_force allows -1 to 5500 with a sign and a decimal point.
                Assert.Equal(new object[] { -1.0, 5500.0, true, true }, new object[] { pad.Min, pad.Max, pad.EnableSign, pad.EnablePoint });
                // Cancel closes the pad, so the next tap opens it for the other field.
                Keys(pad, "Cancel");

                Tap(Fields(editor), "prog_no :=");
                // prog_no allows 0 to 200, with neither a sign nor a decimal point.
                Assert.Equal(new object[] { 0.0, 200.0, false, false }, new object[] { pad.Min, pad.Max, pad.EnableSign, pad.EnablePoint });
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void EditorLockedInAutoIsEditableAgainInManual()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                GTPUMasterDialog editor = OpenRecord(OpenData(view), "s1");
                VirtualController.Apply("mode auto");
                Tap(Fields(editor), "tip_force :=");
                // In auto a field tap must open no pad, so the field stays null.
                Assert.Null(Pad(editor));
                VirtualController.Apply("mode manual");
                Tap(Fields(editor), "tip_force :=");
                // After returning to manual, the same tap opens a pad and Save Module is enabled
                // again.
                Assert.NotNull(Pad(editor));
                Assert.True(TestSupport.Field<MenuItem>(editor, "_miSaveModule").Enabled);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void EditorOpenedInAutoAfterManualOffersNoSaveAndNoBool()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                SpotViewData data = OpenData(view);
                // The editor is opened and cancelled in manual, so the second editor is created
                // only after the switch to auto.
                TestSupport.Press(OpenRecord(data, "s1").CancelItem);
                VirtualController.Apply("mode auto");
                // The row is still the last one tapped, so one tap opens it again.
                Tap(DataList(data), "s1");
                GTPUMasterDialog editor = TestSupport.Field<GTPUMasterDialog>(data, "_spotEditDataView");
                // An editor opened in auto offers no module save.
                Assert.False(TestSupport.Field<MenuItem>(editor, "_miSaveModule").Enabled);
                Tap(Fields(editor), "check_plate :=");
                // It also offers no False item, even on the bool field check_plate.
                Assert.False(TestSupport.Field<MenuItem>(editor, "_miFalse").Enabled);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void TrueFalseServeOnlyABoolField()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                GTPUMasterDialog editor = OpenRecord(OpenData(view), "s1");
                MenuItem trueItem = TestSupport.Field<MenuItem>(editor, "_miTrue");
                MenuItem falseItem = TestSupport.Field<MenuItem>(editor, "_miFalse");
                // Before any field is tapped, both True and False are disabled.
                Assert.False(trueItem.Enabled || falseItem.Enabled);
                Tap(Fields(editor), "prog_no :=");
                Keys(Pad(editor), "7", "OK");
                // A numeric field such as prog_no keeps them disabled, even after a value has been
                // entered.
                Assert.False(trueItem.Enabled || falseItem.Enabled);
                Tap(Fields(editor), "check_plate :=");
                // Only the bool field check_plate enables both items.
                Assert.True(trueItem.Enabled && falseItem.Enabled);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void UndoBringsBackTheListedValue()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("programdata.txt");
            try
            {
                GTPUMasterDialog editor = OpenRecord(OpenData(view), "s1");
                Tap(Fields(editor), "tip_force :=");
                Keys(Pad(editor), "5", "0", "0", "0", "OK");
                // Row 0 is the whole record, so entering 5000 also shows up there as
                // [1,5000,TRUE].
                Assert.Equal("[1,5000,TRUE]", Fields(editor).Items[0].SubItems[1].Text);

                TestSupport.Press(TestSupport.Field<MenuItem>(editor, "_miUndo"));
                // Undo restores 3000 in the field row and in the record row alike.
                Assert.Equal("3000", Value(Fields(editor), "tip_force :="));
                Assert.Equal("[1,3000,TRUE]", Fields(editor).Items[0].SubItems[1].Text);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }
    }
}
