using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Resources;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Processes.Spot.Tests
{
    /// <summary>
    /// Loads controller files and drives the views the way the pendant does.
    /// </summary>
    internal static class TestSupport
    {
        internal static readonly string Here = Path.GetDirectoryName(new Uri(typeof(TestSupport).Assembly.CodeBase).LocalPath);

        internal static TpsResourceManager Texts = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Spot.strings",
            DRAVEVIO.Robotics.Taf.Base.TafAssembly.Load("SpotTexts.dll"));

        /// <summary>Loads a controller file from tests/Data, or the sample when the name is "sample".</summary>
        internal static void LoadController(string name)
        {
            SpotSystem.AbortInit = false;
            VirtualController.Load(name == "sample" ? Path.Combine(Here, "Sample", "controller.txt") : Path.Combine(Here, "Data", name));
        }

        /// <summary>Builds the spot system and pumps messages until its pool-thread init is done.</summary>
        internal static SpotSystem NewSystem(string controllerFile)
        {
            LoadController(controllerFile);
            SpotSystem system = new SpotSystem(Texts);
            Until(() => system.Ready);
            return system;
        }

        /// <summary>Opens the pendant view in a window as the host does (null: on the controller as loaded) and waits for the system.</summary>
        internal static TpsViewSpotWelcome OpenView(string controllerFile)
        {
            TpsViewSpotWelcome view = Install(controllerFile);
            SpotSystem system = Field<SpotSystem>(view, "_spotSystem");
            Until(() => system == null || system.Ready);
            Pump();
            return view;
        }

        /// <summary>Install, then Activate, as the host does.</summary>
        internal static TpsViewSpotWelcome Install(string controllerFile)
        {
            if (controllerFile != null)
            {
                LoadController(controllerFile);
            }
            // The view keeps the task chosen by an earlier view in a static: start on the first task.
            typeof(TpsViewSpotWelcome).GetField("_selectedTask", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Form window = new Form();
            window.ClientSize = new System.Drawing.Size(640, 480);
            TpsViewSpotWelcome view = new TpsViewSpotWelcome();
            window.Controls.Add(view);
            window.Show();
            ((DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup)view).Install(null, null);
            ((DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation)view).Activate();
            return view;
        }

        /// <summary>The controller's lock: holding it keeps the pool-thread init waiting, as a slow controller does.</summary>
        internal static object ControllerLock
        {
            get { return typeof(VirtualController).GetField("Sync", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
        }

        /// <summary>Closes the view as the host does, and every window and message box left open.</summary>
        internal static void Close(TpsViewSpotWelcome view)
        {
            ((DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation)view).Deactivate();
            ((DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup)view).Uninstall();
            view.Dispose();
            foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
            {
                open.Close();
            }
        }

        /// <summary>The texts of the message boxes now open.</summary>
        internal static List<string> MessageBoxTexts()
        {
            return Application.OpenForms.OfType<DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox>()
                .Select(box => box.Controls["MessageText"].Text).ToList();
        }

        /// <summary>Asserts that an open message box shows the text of that key (up to its first argument).</summary>
        internal static void AssertBoxShown(string key)
        {
            string text = Texts.GetString(key).Split('{')[0];
            Xunit.Assert.Contains(MessageBoxTexts(), shown => shown.StartsWith(text, StringComparison.Ordinal));
        }

        /// <summary>Presses the menu or command-bar item as the pendant does.</summary>
        internal static void Press(DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem item)
        {
            item.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, new object[] { EventArgs.Empty });
            Pump();
        }

        /// <summary>Lets the queued BeginInvoke updates run.</summary>
        internal static void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        internal static void Until(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        internal static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    return (T)f.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        internal static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        /// <summary>Every text shown by a control and its children.</summary>
        internal static List<string> ShownTexts(Control root)
        {
            List<string> all = new List<string>();
            all.Add(root.Text);
            foreach (Control c in root.Controls)
            {
                all.AddRange(ShownTexts(c));
            }
            if (root is ListView)
            {
                foreach (System.Windows.Forms.ListViewItem item in ((ListView)root).Items)
                {
                    all.AddRange(item.SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(s => s.Text));
                }
            }
            return all;
        }
    }
}
