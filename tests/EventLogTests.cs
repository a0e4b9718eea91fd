/*
 * Tests the process event log reached from the status screen's fault panel. Each test opens the
 * view on the eventlog.txt fixture, clicks through to the log, and feeds events into
 * VirtualController with Apply. It then calls Pump and reads the log's list and message view
 * through named fields. The helpers carry the path from view to panel to log, and from a list row
 * to its opened message. Every test closes the view in finally, so a failed assertion does not
 * leave it open.
 */
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>The process event log opened from the status screen's fault panel, and its message view.</summary>
    public class EventLogTests
    {
        /// <summary>Presses the button on the status screen's process event log panel.</summary>
        private static SpotViewWeldFault OpenLog(TpsViewSpotWelcome view)
        {
            // The panel's own type is never named here; it is reached through the status view and
            // used only as the holder of the fault button and the log.
            object panel = TestSupport.Field<object>(TestSupport.Field<SpotViewStatus>(view, "_spotViewStatus"), "_weldFaultState");
            TestSupport.Field<TpsCtrlPicButtonEx>(panel, "_btnFaultStatus").PerformClick();
            TestSupport.Pump();
            return TestSupport.Field<SpotViewWeldFault>(panel, "_spotViewWeldFault");
        }

        private static ListView List(SpotViewWeldFault log)
        {
            return TestSupport.Field<ListView>(log, "_lvEventLog");
        }

        private static string[] Codes(SpotViewWeldFault log)
        {
            // Gives the first-column text of each row in list order, which the tests take as the
            // event codes, newest first.
            return List(log).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        /// <summary>Taps the row of that code and gives the title the opened message shows.</summary>
        private static string OpenTitle(SpotViewWeldFault log, string code)
        {
            ListViewItem row = List(log).Items.Cast<ListViewItem>().Single(i => i.Text == code);
            // Clearing Selected before setting it makes the row change state even when it is
            // already selected, so opening the same row twice still goes through selection.
            row.Selected = false;
            row.Selected = true;
            TestSupport.Pump();
            return TestSupport.Field<System.Windows.Forms.Label>(TestSupport.Field<SpotEventMessage>(log, "_eventMessage"), "_lblMessageTitle").Text;
        }

        [Fact]
        public void LogListsProcessMessages600To749NewestFirst()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("eventlog.txt");
            try
            {
                SpotViewWeldFault log = OpenLog(view);
                // The fixture's process entries must come back as 700, 749 and 600 in that order.
                // The first row's sub-items must be code, title and time.
                Assert.Equal(new[] { "700", "749", "600" }, Codes(log));
                Assert.Equal(new[] { "700", "Weld timer ready", "2024-05-02 08:50:00" },
                    List(log).Items[0].SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void MessageWrittenWhileOpenIsAddedUnlessOfAnotherCategory()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("eventlog.txt");
            try
            {
                SpotViewWeldFault log = OpenLog(view);
                // Only the Process event may enter the list. Code 620 is of the Common category
                // and must not appear, while 610 goes to the top as the newest.
                VirtualController.Apply("event Process 610 Warning now next Gun 1 pressure low | <Message><Title>Gun 1 pressure low</Title></Message>");
                VirtualController.Apply("event Common 620 Information now next Program stopped | <Message><Title>Program stopped</Title></Message>");
                TestSupport.Pump();
                Assert.Equal(new[] { "610", "700", "749", "600" }, Codes(log));
                // Titles are checked for an older row and for the row just added, so the new event
                // must not change which message a row opens.
                Assert.Equal("Weld timer ready", OpenTitle(log, "700"));
                Assert.Equal("Gun 1 pressure low", OpenTitle(log, "610"));
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void FullListDropsItsOldestForANewMessage()
        {
            TestSupport.LoadController("eventlog.txt");
            // The fixture gives three process entries (700, 749, 600) and this loop adds 17 of
            // code 601, so the log opens full at 20 rows, with 600 the oldest.
            for (int i = 0; i < 17; i++)
            {
                VirtualController.Apply("event Process 601 Error now next Weld current low | <Message/>");
            }
            TpsViewSpotWelcome view = TestSupport.OpenView(null);
            try
            {
                SpotViewWeldFault log = OpenLog(view);
                // This 21st message must push out the oldest, 600, leaving 610, seventeen rows of
                // 601, then 700 and 749: still 20 rows, with 749 last.
                VirtualController.Apply("event Process 610 Warning now next Gun 1 pressure low | <Message/>");
                TestSupport.Pump();
                string[] codes = Codes(log);
                Assert.Equal(20, codes.Length);
                Assert.Equal("610", codes[0]);
                Assert.Equal("749", codes[19]);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }

        [Fact]
        public void ActivatingARowShowsTheMessageSections()
        {
            TpsViewSpotWelcome view = TestSupport.OpenView("eventlog.txt");
            try
            {
                SpotViewWeldFault log = OpenLog(view);
                // Selecting the row alone must open the message view; no other click is made.
                List(log).Items.Cast<ListViewItem>().Single(i => i.Text == "600").Selected = true;
                TestSupport.Pump();
                SpotEventMessage message = TestSupport.Field<SpotEventMessage>(log, "_eventMessage");
                Assert.True(message.Visible);
                Assert.Equal(TestSupport.Texts.GetString("Event Message") + " 600", TestSupport.Field<System.Windows.Forms.Label>(message, "_lblMessageNumber").Text);
                Assert.Equal("Weld current low", TestSupport.Field<System.Windows.Forms.Label>(message, "_lblMessageTitle").Text);
                Assert.Equal("2024-05-02 08:10:00", TestSupport.Field<System.Windows.Forms.Label>(message, "_lblMessageDate").Text);
                // Each section is its heading line, its text and a blank line, all joined with
                // CRLF, in the order Description, Consequences, Causes, Actions.
                Assert.Equal("Description\r\nCurrent below limit.\r\n\r\nConsequences\r\nSpot not welded.\r\n\r\n"
                    + "Causes\r\nWorn tips.\r\n\r\nActions\r\nCheck the tips.\r\n\r\n",
                    TestSupport.Field<TextBox>(message, "_messageText").Text);
                // Opening 600 again while it is already the selected row must still show its
                // title.
                Assert.Equal("Weld current low", OpenTitle(log, "600"));

                // A body whose first section is the root's first child.
                VirtualController.Apply("event Process 733 Warning now next Air pressure low | <Message><Description>Air low.</Description><Actions>Check the air.</Actions></Message>");
                TestSupport.Pump();
                // The returned title is not checked; the call only opens row 733.
                OpenTitle(log, "733");
                // Sections the body lacks are left out, and the two present keep the heading, text
                // and blank-line layout in body order.
                Assert.Equal("Description\r\nAir low.\r\n\r\nActions\r\nCheck the air.\r\n\r\n",
                    TestSupport.Field<TextBox>(TestSupport.Field<SpotEventMessage>(log, "_eventMessage"), "_messageText").Text);
            }
            finally
            {
                TestSupport.Close(view);
            }
        }
    }
}
