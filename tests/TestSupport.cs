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
        internal static List<string> Texts_(Control root)
        {
            List<string> all = new List<string>();
            all.Add(root.Text);
            foreach (Control c in root.Controls)
            {
                all.AddRange(Texts_(c));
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
