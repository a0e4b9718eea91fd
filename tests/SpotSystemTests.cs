/*
 * Tests the spot system model that is built from a virtual controller file. Each test loads a data
 * file through TestSupport.NewSystem, which waits up to ten seconds for the system to report
 * Ready. The tests then check tasks, guns, signals, symbol search, per-task data and global state,
 * and dispose the system in a finally block before the next test loads another file. Changes are
 * driven by VirtualController.Apply commands, and the event tests count raised events instead of
 * inspecting their arguments.
 */
using System;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using Xunit;

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>The model: the spot system built from the controller.</summary>
    public class SpotSystemTests
    {
        [Fact]
        public void SystemHoldsSpotTasksGunsAndEquipment()
        {
            SpotSystem system = TestSupport.NewSystem("core.txt");
            try
            {
                // Ready is asserted first because NewSystem returns after its ten-second wait even
                // when init never finished, and a timeout would otherwise surface as confusing
                // failures further down.
                Assert.True(system.Ready);
                // The order of tasks and equipment is asserted here, so the indexes 0 and 1 used
                // below depend on the order that core.txt yields.
                Assert.Equal(new[] { "T_ROB1", "T_ROB2" }, system.SpotTasks.Cast<SpotTask>().Select(t => t.TaskName));
                Assert.Equal(SpotSystemType.Combi, system.SystemType);
                Assert.Equal(new[] { "gun1:Servo", "gun2:Pneumatic" },
                    system.Equipments.Cast<Equipment>().Select(e => e.GunName + ":" + e.GunType));

                // Equipments[0] is gun1 per the assert above. Its signals fall into three separate
                // collections (gun, group and status), and each collection is compared by
                // DefaultName.
                Equipment gun1 = (Equipment)system.Equipments[0];
                Assert.Equal(new[] { "do_g1_close", "di_g1_water" }, gun1.GunSignals.Cast<GunSignal>().Select(s => s.DefaultName));
                Assert.Equal(new[] { "go_g1_force" }, gun1.GroupSignals.Cast<SpotGroupSignal>().Select(s => s.DefaultName));
                Assert.Equal(new[] { "di_eq1_equipment_ok" }, gun1.StatusSignals.Cast<StatusSignal>().Select(s => s.DefaultName));
                // Captions are compared against the resource strings, so the test follows the
                // texts loaded from SpotTexts.dll rather than fixed words.
                Assert.Equal(new[] { TestSupport.Texts.GetString("SPOTEQ_TXT_GUN"), TestSupport.Texts.GetString("SPOTEQ_TXT_WATERANDAIR") },
                    gun1.ProcessSignalsCaptions.Cast<string>());
            }
            finally
            {
                system.Dispose();
            }
        }

        [Fact]
        public void GunWithUnknownTypeCodeIsLeftOut()
        {
            SpotSystem system = TestSupport.NewSystem("unknowngun.txt");
            try
            {
                // The test expects type code 3 to map to GunTypes.All, and a gun with that code to
                // be left out of T_ROB1's AvailableGuns, so only gun1 remains.
                Assert.Equal(GunTypes.All, GunSearch.GetGunType(3));
                SpotTask rob1 = (SpotTask)system.SpotTasks[0];
                Assert.Equal(new[] { "gun1" }, rob1.AvailableGuns.Select(g => g.RapidName));
            }
            finally
            {
                system.Dispose();
            }
        }

        [Fact]
        public void NoSpotTaskFailsTheSystem()
        {
            // Only the controller is loaded, and the constructor is called directly instead of
            // through NewSystem. ThrowsAny accepts any exception type, so which exception a file
            // without a spot task produces is not pinned.
            TestSupport.LoadController("nospottask.txt");
            Assert.ThrowsAny<Exception>(() => new SpotSystem(TestSupport.Texts));
        }

        [Fact]
        public void RecordTypeOutsideSwdefusrIsFoundInItsModule()
        {
            SpotSystem system = TestSupport.NewSystem("core.txt");
            try
            {
                // The block search for the spotdata type in T_ROB2 is expected to return exactly
                // one symbol, s3.
                RapidSymbol[] found = SymbolSearch.FindDataTypes("T_ROB2", "spotdata", SymbolSearchMethod.Block);
                Assert.Equal(new[] { "s3" }, found.Select(s => s.Name));
            }
            finally
            {
                system.Dispose();
            }
        }

        [Fact]
        public void TaskReadsItsDataAndFollowsChanges()
        {
            SpotSystem system = TestSupport.NewSystem("core.txt");
            try
            {
                SpotTask rob2 = (SpotTask)system.SpotTasks[1];
                // UpdateTaskData reads the values once. Gun and spot names are indexed
                // collections, and only their first entries are checked.
                rob2.UpdateTaskData();
                Assert.Equal("gun2", rob2.CurrentGunName[0]);
                Assert.Equal("s3", rob2.CurrentSpotName[0]);
                Assert.Equal("p2", rob2.CurrentTarget);
                Assert.Equal(WeldingState.GunOpening, rob2.CurrentGunState);
                Assert.Equal("612", rob2.CurrentFault);
                Assert.Equal("Warning", rob2.CurrentFaultType);
                Assert.Equal("PostWeld", rob2.CurrentProcHook);

                // One counter is shared by both handlers, and the assert below expects exactly
                // two, one per Apply, so a duplicate or missing event on either handler fails the
                // test.
                int raised = 0;
                rob2.CurrentTargetChanged += (s, e) => raised++;
                rob2.WeldingStateChanged += (s, e) => raised++;
                // Subscribe is called before any change is applied, so both Apply calls below
                // happen while the task is listening. Unsubscribe undoes it before the system is
                // disposed.
                rob2.Subscribe();
                VirtualController.Apply("set T_ROB2/SWBAS_I/curr_target := \"p9\"");
                // The test expects element 2 of GUIGunState to drive T_ROB2's state, and the value
                // 6 to read back as WeldingState.Fault.
                VirtualController.Apply("set GUIGunState{2} := 6");
                // No Pump precedes this assert, so the events are expected to have fired by the
                // time each Apply returns.
                Assert.Equal(2, raised);
                Assert.Equal("p9", rob2.CurrentTarget);
                Assert.Equal(WeldingState.Fault, rob2.CurrentGunState);
                rob2.Unsubscribe();
            }
            finally
            {
                system.Dispose();
            }
        }

        [Fact]
        public void GlobalStateFollowsModeExecutionAndSimulation()
        {
            SpotSystem system = TestSupport.NewSystem("core.txt");
            try
            {
                GlobalState state = system.GlobalState;
                // Core.txt starts in manual mode, not executing and not simulated. Each of the
                // three changes below flips one of these.
                Assert.Equal(CtrlOperatingMode.Manual, state.OperatingMode);
                Assert.False(state.IsExecuting);
                Assert.False(state.IsSimulated);

                int raised = 0;
                state.OperatingModeChanged += (s, e) => raised++;
                state.ExecutionStatusChanged += (s, e) => raised++;
                state.SimulatedChanged += (s, e) => raised++;
                VirtualController.Apply("mode auto");
                VirtualController.Apply("execution running");
                // The test expects this curr_simdata value in T_ROB1's SWDEFUSR to turn
                // IsSimulated on.
                VirtualController.Apply("set T_ROB1/SWDEFUSR/curr_simdata := [2,1,FALSE,FALSE]");
                // The count is only a lower bound, so extra events from any of the three changes
                // do not fail the test. The property checks below pin the final state.
                Assert.True(raised >= 3);
                Assert.Equal(CtrlOperatingMode.Auto, state.OperatingMode);
                Assert.True(state.IsExecuting);
                Assert.True(state.IsSimulated);
            }
            finally
            {
                system.Dispose();
            }
        }
    }
}
