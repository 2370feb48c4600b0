// Stand-in for the ArcMap host program: one window that starts the add-in as ArcMap does. It reads
// Config.esriaddinx from beside itself, loads the library it names, initialises the [StartupObject]
// class with the application object, puts each declared button on a toolbar, holds each declared
// dockable window at its side (hidden until shown) and has a status bar with a progress bar.
// Start: mono ArcMap.exe LAYER.csv ...
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace ArcMap
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new MainWindow(args));
        }
    }

    public class MainWindow : Form, IApplication, IMxApplication, IDockableWindowManager, IStatusBar
    {
        private readonly Map map;
        private readonly ToolStrip toolbar = new ToolStrip { Name = "toolbar" };
        private readonly ToolStripStatusLabel message = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripProgressBar progress = new ToolStripProgressBar { Visible = false };
        private readonly Dictionary<string, DockWindow> windows = new Dictionary<string, DockWindow>();
        private readonly AddInEntryPoint entryPoint;

        public MainWindow(string[] layerFiles)
        {
            Text = "ArcMap";
            ClientSize = new Size(900, 600);
            map = new Map(layerFiles);

            string folder = Path.GetDirectoryName(typeof(MainWindow).Assembly.Location);
            XElement addIn = XDocument.Load(Path.Combine(folder, "Config.esriaddinx")).Descendants()
                .First(e => e.Name.LocalName == "AddIn");
            Assembly library = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Attribute("library")));
            string ns = (string)addIn.Attribute("namespace") + ".";

            Type startup = library.GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            entryPoint = (AddInEntryPoint)Activator.CreateInstance(startup);
            entryPoint.HostInitialize(this);

            foreach (XElement e in Declared(addIn, "DockableWindow"))
            {
                DockableWindow window = (DockableWindow)Activator.CreateInstance(library.GetType(ns + (string)e.Attribute("class"), true));
                Control child = Control.FromHandle(window.HostCreateChild(this));
                windows[(string)e.Attribute("id")] = new DockWindow(this, child, (string)e.Attribute("caption"));
            }
            foreach (XElement e in Declared(addIn, "Button"))
            {
                ESRI.ArcGIS.Desktop.AddIns.Button button = (ESRI.ArcGIS.Desktop.AddIns.Button)Activator.CreateInstance(library.GetType(ns + (string)e.Attribute("class"), true));
                toolbar.Items.Add(new ToolStripButton((string)e.Attribute("caption"), null, (s, a) => button.HostClick()) { Name = (string)e.Attribute("id") });
            }
            StatusStrip status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { message, progress });
            Controls.Add(status);
            Controls.Add(toolbar);
            FormClosed += (s, a) => entryPoint.HostShutdown();
        }

        private static IEnumerable<XElement> Declared(XElement addIn, string kind)
        {
            return addIn.Descendants().Where(e => e.Name.LocalName == kind);
        }

        public object Document { get { return map; } }
        public IStatusBar StatusBar { get { return this; } }
        public int hWnd { get { return (int)Handle.ToInt64(); } }

        public IDockableWindow GetDockableWindow(UID id)
        {
            DockWindow window;
            return windows.TryGetValue(Convert.ToString(id.Value), out window) ? window : null;
        }

        /// <summary>
        /// onePanel is ignored and the text goes to the one message label, while in ArcMap onePanel
        /// decides whether message and progress bar share a panel.
        /// </summary>
        public void ShowProgressBar(string text, int min, int max, int step, bool onePanel)
        {
            message.Text = text;
            progress.Minimum = min;
            progress.Maximum = max;
            progress.Step = step;
            progress.Value = min;
            progress.Visible = true;
        }

        public void StepProgressBar()
        {
            progress.PerformStep();
        }

        public void HideProgressBar()
        {
            progress.Visible = false;
        }

        /// <summary>
        /// pane is ignored: every message replaces the one label's text, while ArcMap writes to the
        /// numbered pane.
        /// </summary>
        public void set_Message(int pane, string text)
        {
            message.Text = text;
        }

        /// <summary>A dockable window: a panel at the main window's side, captioned by its control's text.</summary>
        private class DockWindow : IDockableWindow
        {
            private readonly Panel panel = new Panel { Dock = DockStyle.Left, Width = 300, Visible = false };
            private bool visible;

            public DockWindow(Form owner, Control child, string caption)
            {
                Label title = new Label { Dock = DockStyle.Top, Text = caption, BorderStyle = BorderStyle.FixedSingle };
                child.TextChanged += (s, a) => title.Text = child.Text;
                child.Dock = DockStyle.Fill;
                panel.Controls.Add(child);
                panel.Controls.Add(title);
                owner.Controls.Add(panel);
            }

            public void Show(bool show)
            {
                visible = show;
                panel.Visible = show;
            }

            public bool IsVisible()
            {
                return visible;
            }
        }
    }
}
