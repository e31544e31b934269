/*
 * Test fixture that opens the sample station and shows a window holding a tool host, so panels
 * open as they would in the host program. It also has reflection helpers for private fields and
 * methods, a button clicker, and a pose assertion. Selection and Project.ActiveProject are static
 * state shared by every test, so parallel test runs are turned off. Dispose resets that state so
 * each test starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValleTia.ObjectToolControls.Tests
{
    /// <summary>
    /// The host's part in a test: the sample station open, and a shown window with the tool host
    /// where panels open as the host program opens them.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public readonly Station Station;
        public readonly Form Form;
        public readonly ToolHostControl Host;

        public TestHost()
        {
            // Clears messages logged by earlier tests, so a test sees only its own.
            Logger.Messages.Clear();
            Station = SampleStation.Open();
            Form = new Form { Width = 700, Height = 900 };
            Host = new ToolHostControl { Dock = DockStyle.Fill };
            Form.Controls.Add(Host);
            Form.Show();
        }

        public T Find<T>(string name) where T : ProjectObject
        {
            // Searches the whole station tree depth first. First throws when no object of type T
            // has that name.
            return Descendants(Station).OfType<T>().First(o => o.Name == name);
        }

        public void Select(params object[] objects)
        {
            Selection.SelectedObjects.Clear();
            foreach (object o in objects)
                Selection.SelectedObjects.Add(o);
            // Pumps pending window messages so selection-driven updates finish before the test
            // asserts.
            Application.DoEvents();
        }

        /// <summary>Registers a command for the panel and shows it, as the host does when the command runs.</summary>
        public T Show<T>(string id = null) where T : ToolControlBase
        {
            // With no ID given, the panel's type name is used as its command ID.
            id = id ?? typeof(T).Name;
            ToolControlManager.RegisterToolCommand(id, Host);
            ToolControlManager.ShowTool(typeof(T), id);
            Application.DoEvents();
            return (T)Host.ActiveTool;
        }

        public static T Get<T>(object o, string field)
        {
            // Walks up the base types because a nonpublic field declared in a base class is not
            // returned by GetField on a derived type.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, field);
        }

        public static object Call(object o, string method, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                // DeclaredOnly searches each class once, so the most derived declaration wins.
                // GetMethod throws if a class declares overloads with that name.
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (m != null)
                    return m.Invoke(o, args);
            }
            throw new MissingMethodException(o.GetType().Name, method);
        }

        /// <summary>Clicks a visible, enabled button of a panel (Apply, Create, ...).</summary>
        public static void Click(Control panel, string buttonName)
        {
            // Single throws if the name matches no button or more than one anywhere in the panel's
            // control tree.
            Button b = (Button)panel.Controls.Find(buttonName, true).Single();
            Assert.True(b.Visible && b.Enabled, buttonName + " is not clickable");
            b.PerformClick();
            Application.DoEvents();
        }

        public static void AssertPose(Matrix4 expected, Matrix4 actual)
        {
            Assert.True(expected.AlmostEquals(actual), "expected " + expected + " but was " + actual);
        }

        /// <summary>
        /// Yields each child before its own descendants, so objects come out in pre-order. The root
        /// itself is never yielded.
        /// </summary>
        public static IEnumerable<ProjectObject> Descendants(ProjectObject po)
        {
            foreach (ProjectObject child in po.Children)
            {
                yield return child;
                foreach (ProjectObject d in Descendants(child))
                    yield return d;
            }
        }

        public void Dispose()
        {
            // The project is cleared last so the next test can open a new station on a clean
            // selection and project.
            Form.Dispose();
            Selection.SelectedObjects.Clear();
            Project.ActiveProject = null;
        }
    }
}
