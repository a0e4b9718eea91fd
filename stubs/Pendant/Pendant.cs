// Stand-in for the teach pendant (host): shows the spot view in a 640x480 window and feeds
// standard-input lines to the virtual controller ("hide"/"show" deactivate/activate the view).
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Processes.Spot;
using DRAVEVIO.Robotics.Tps.Taf;

namespace DRAVEVIO.Robotics.Pendant
{
    internal static class Pendant
    {
        [STAThread]
        private static void Main()
        {
            Form window = new Form();
            window.Text = "Pendant";
            window.ClientSize = new Size(640, 480);
            window.StartPosition = FormStartPosition.Manual;
            window.Location = Point.Empty;
            window.BackColor = Color.FromArgb(60, 70, 90);

            TpsViewSpotWelcome view = new TpsViewSpotWelcome();
            view.Location = new Point(0, 45);
            window.Controls.Add(view);
            window.Shown += (sender, e) =>
            {
                ((ITpsViewSetup)view).Install(null, null);
                ((ITpsViewActivation)view).Activate();
                new Thread(() => ReadInput(window, view)) { IsBackground = true }.Start();
            };
            window.FormClosing += (sender, e) =>
            {
                ((ITpsViewActivation)view).Deactivate();
                ((ITpsViewSetup)view).Uninstall();
                view.Dispose();
            };
            Application.Run(window);
        }

        private static void ReadInput(Form window, TpsViewSpotWelcome view)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                try
                {
                    if (command == "hide")
                    {
                        window.Invoke(new Action(() =>
                        {
                            ((ITpsViewActivation)view).Deactivate();
                            view.Visible = false;
                        }));
                    }
                    else if (command == "show")
                    {
                        window.Invoke(new Action(() =>
                        {
                            view.Visible = true;
                            ((ITpsViewActivation)view).Activate();
                        }));
                    }
                    else if (command.Length > 0)
                    {
                        VirtualController.Apply(command);
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine("error: " + exc.Message);
                }
            }
        }
    }
}
