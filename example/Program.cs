// The host's part: opens the sample station, registers the add-in's commands and shows their panels.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal.Forms;
using ValleTia.ObjectToolControls;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "Station tools", ClientSize = new Size(1000, 720) };
            TextBox log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 150 };
            Logger.MessageAdded += (s, m) => log.AppendText(m + Environment.NewLine);

            Station station = SampleStation.Open();
            Logger.AddMessage("Opened " + station.Name + ".");

            ToolHostControl host = new ToolHostControl { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
            try
            {
                Setup.RegisterTools(host);
            }
            catch (Exception ex)
            {
                Logger.AddMessage(new LogMessage("Licensed tools not registered: " + ex.Message, LogMessageSeverity.Warning));
            }
            Setup.RegisterToolsFree(host);

            // One button per registered command, enabled as its UpdateCommandUI says.
            FlowLayoutPanel commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            Dictionary<Button, CommandBarButton> buttons = new Dictionary<Button, CommandBarButton>();
            foreach (CommandBarButton cmd in CommandBarButton.All)
            {
                Button b = new Button { Text = cmd.Caption, AutoSize = true, Name = cmd.Id };
                b.Click += (s, e) => cmd.Execute();
                buttons.Add(b, cmd);
                commands.Controls.Add(b);
            }
            Application.Idle += (s, e) =>
            {
                foreach (KeyValuePair<Button, CommandBarButton> p in buttons)
                    p.Key.Enabled = p.Value.QueryEnabled();
            };

            // The station's objects; the list's selection is the host selection.
            ListBox objects = new ListBox { Dock = DockStyle.Left, Width = 220, SelectionMode = SelectionMode.MultiExtended };
            objects.Items.AddRange(Descendants(station).ToArray());
            objects.SelectedIndexChanged += (s, e) =>
            {
                Selection.SelectedObjects.Clear();
                foreach (object o in objects.SelectedItems)
                    Selection.SelectedObjects.Add(o);
            };

            form.Controls.Add(host);
            form.Controls.Add(objects);
            form.Controls.Add(commands);
            form.Controls.Add(log);
            Application.Run(form);
        }

        private static IEnumerable<ProjectObject> Descendants(ProjectObject po)
        {
            foreach (ProjectObject child in po.Children)
            {
                yield return child;
                foreach (ProjectObject d in Descendants(child))
                    yield return d;
            }
        }
    }
}
