/*
 * Drives the add-in through one host window that runs on its own STA thread. The first call to Run
 * creates that window, after copying the example network and writing two layer files into a
 * temporary folder made for this run. Each test body is sent to the window's thread with Invoke,
 * and any exception it throws is rethrown on the test thread with its original stack. The other
 * helpers reach the add-in's statics, and its private fields and methods through reflection, to
 * open cases, link nodes, open tree menus and classify. Answering handles modal windows: a
 * WinForms timer watches the open forms while the action is blocked in a dialog, and gives each
 * new modal form to the next queued answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ArcMap;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BNClassify.Tests
{
    /// <summary>
    /// One host for the whole run (the add-in keeps its hook and BN window in statics), started as
    /// ArcMap.exe starts it, over layer files that the tests write; and the means to click its
    /// buttons and the BN window's tree menu, and to answer the modal windows that open.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// The Guid suffix gives each run its own folder, so files left by an earlier run are never
        /// read.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "bnclassify-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Network = Path.Combine(Folder, "landuse.dne");
        public static readonly string Layer = Path.Combine(Folder, "parcels.csv");
        /// <summary>
        /// Thirteen columns, each written as name:type; the two parcel rows in Run also have
        /// thirteen cells, with the trailing ones left empty.
        /// </summary>
        public const string LayerHeader = "Id:Integer,Soil:String,SoilCert:Double,Rain:Double,RainSD:Double,NdviLow:Double,NdviMed:Double,NdviHigh:Double,Veg:String,VegCert:Double,VegForest:Double,VegGrass:Double,VegBare:Double";
        private static MainWindow host;

        public static MainWindow Host { get { return host; } }

        /// <summary>Runs a test's body on the host's UI thread, starting the host first.</summary>
        public static void Run(Action body)
        {
            // Only the first call starts the host; later calls reuse it. If the MainWindow
            // constructor throws, host stays null and the next call tries again.
            if (host == null)
            {
                Directory.CreateDirectory(Folder);
                // Climbs five folders up from the test output folder to reach the examples folder,
                // so this depends on the build layout.
                string examples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "examples");
                File.Copy(Path.Combine(examples, "landuse.dne"), Network, true);
                Write("parcels.csv", LayerHeader, "1,Loam,90,750,,10,30,60,,,,,", "2,Peat,,300,50,60,30,10,,,,,");
                // A second layer with a single string column, so the map holds more than one
                // layer.
                Write("roads.csv", "Name:String", "A1");
                var ready = new ManualResetEvent(false);
                Exception failed = null;
                // The window is created on the thread that runs its message loop, because a
                // WinForms control belongs to the thread that creates it.
                var thread = new Thread(() =>
                {
                    try
                    {
                        host = new MainWindow(new[] { Layer, Path.Combine(Folder, "roads.csv") });
                        // Reading Handle creates the window handle now, so Invoke from the test
                        // thread works before Application.Run has shown the window.
                        IntPtr handle = host.Handle;
                    }
                    catch (Exception e) { failed = e; }
                    // Signalled on failure too, so WaitOne below never hangs.
                    ready.Set();
                    if (failed == null) Application.Run(host);
                });
                // File dialogs and other COM-based parts of WinForms need a single-threaded
                // apartment.
                thread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the test process alive after the run.
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
                if (failed != null) ExceptionDispatchInfo.Capture(failed).Throw();
            }
            Exception error = null;
            // Invoke blocks until the body ends. The exception is caught inside so that it can be
            // rethrown here with its own stack.
            host.Invoke((Action)(() => { try { body(); } catch (Exception e) { error = e; } }));
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static TreeView Tree { get { return BNWindow._bntreeview; } }

        public static string Write(string name, params string[] lines)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        public static string[][] Cells(string path)
        {
            // Skip(1) drops the header. A plain split keeps empty cells, so "1,Loam,,750" gives
            // four cells, the third one "".
            return File.ReadAllLines(path).Skip(1).Select(l => l.Split(',')).ToArray();
        }

        public static IFeatureLayer MapLayer(string name)
        {
            // Iterates from Next straight away, without calling Reset, over the enumerator
            // get_Layers returns for no UID filter.
            IEnumLayer layers = ((IMxDocument)Host.Document).ActiveView.FocusMap.get_Layers(null, true);
            for (ILayer layer = layers.Next(); layer != null; layer = layers.Next())
                if (layer.Name == name) return (IFeatureLayer)layer;
            return null;
        }

        /// <summary>Starts a case as New does, on a layer of the map or on a layer file of its own.</summary>
        public static BNClass Case(IFeatureLayer layer, string network = null)
        {
            // Closes any case an earlier test left open.
            Reset();
            BNWindow.NewCase(layer, network ?? Network);
            return BNWindow._bnclass;
        }

        public static BNClass Case(string header, params string[] rows)
        {
            // Rewrites case.csv each time, header first, so each call replaces the previous case's
            // file.
            return Case(new CsvLayer(Write("case.csv", new[] { header }.Concat(rows).ToArray())));
        }

        /// <summary>Links a node under a group as the link dialogs do.</summary>
        public static TreeNode Link(string group, BNVar link)
        {
            // AddAttr runs with the group selected, and the new node is taken to be the group's
            // last child.
            Tree.SelectedNode = Group(group);
            BNWindow._bnclass.AddAttr(link);
            Group(group).Expand();
            return Group(group).Nodes.Cast<TreeNode>().Last();
        }

        /// <summary>Runs the classification and gives its closing message.</summary>
        public static string Classify()
        {
            string message = null;
            // Exactly one modal window must open: the closing message, which is read and then
            // confirmed with OK.
            Answering(() => BNWindow._bnclass.ClassifyBNet(null), f => { message = Message(f); f.DialogResult = DialogResult.OK; });
            return message;
        }

        /// <summary>Leaves no case open, unsaved changes dropped.</summary>
        public static void Reset()
        {
            if (BNWindow._bnclass != null)
            {
                // Cleared so that CloseCase sees no unsaved changes.
                BNWindow._bnclass.IsDirty = false;
                BNWindow.CloseCase();
                // If CloseCase leaves the case in place, its net is closed directly; the next line
                // clears the field either way.
                if (BNWindow._bnclass != null) BNWindow._bnclass.CloseBNet();
            }
            BNWindow._bnclass = null;
        }

        /// <summary>Clicks a toolbar button, answering each modal window that opens, in order.</summary>
        public static void Click(string id, params Action<Form>[] answers)
        {
            // Finds the toolbar by control name and the item by its Name; an unknown id gives null
            // and so a NullReferenceException.
            ToolStrip toolbar = (ToolStrip)Host.Controls["toolbar"];
            Answering(() => toolbar.Items[id].PerformClick(), answers);
        }

        /// <summary>Right-clicks a node of the BN window's tree, which opens its menu.</summary>
        private static ContextMenuStrip OpenMenu(TreeNode node)
        {
            BNWindow window = (BNWindow)Tree.Parent;
            // EnsureVisible scrolls the node into view so that its Bounds lie inside the tree. The
            // private click handler is then called with a right click 2 px in from the node's left
            // edge, at its vertical middle.
            node.EnsureVisible();
            var bounds = node.Bounds;
            Invoke(window, "BNTree_Click", Tree, new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 2, bounds.Y + bounds.Height / 2, 0));
            ContextMenuStrip menu = Field<ContextMenuStrip>(window, "mnuPopup");
            // Closed at once so no menu stays shown; its items remain in the strip for the caller
            // to read or click.
            menu.Close();
            return menu;
        }

        /// <summary>Clicks an item of a tree node's menu, answering each modal window that opens.</summary>
        public static void Menu(TreeNode node, string item, params Action<Form>[] answers)
        {
            ToolStripItem entry = OpenMenu(node).Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == item);
            Assert.True(entry != null, "no menu item " + item + " on " + node.Text);
            Answering(() => entry.PerformClick(), answers);
        }

        public static string[] MenuItems(TreeNode node)
        {
            return OpenMenu(node).Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
        }

        public static TreeNode Group(string name)
        {
            // Single throws if there is no top-level node with that text, or more than one.
            return Tree.Nodes.Cast<TreeNode>().Single(n => n.Text == name);
        }

        /// <summary>
        /// Runs an action; each modal window that opens meanwhile goes to the next answer, which
        /// fills it and closes it. Every answer must be used.
        /// </summary>
        public static void Answering(Action action, params Action<Form>[] answers)
        {
            var queue = new Queue<Action<Form>>(answers);
            // Forms that are already open are never taken for windows opened by the action.
            var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            // A WinForms timer ticks on the UI thread. It keeps ticking while the action sits in a
            // modal dialog's message loop, and checks for new windows every 50 ms.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            Exception failed = null;
            timer.Tick += (s, e) =>
            {
                // Each form is handled once, and only when it is visible and modal.
                Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !seen.Contains(f) && f.Visible && f.Modal);
                if (open == null) return;
                seen.Add(open);
                if (queue.Count == 0)
                {
                    // Only the first failure is kept. The unexpected window is cancelled so the
                    // action can return instead of hanging.
                    failed = failed ?? new Exception("unexpected window " + open.Text + ": " + Message(open));
                    open.BeginInvoke((Action)(() => open.DialogResult = DialogResult.Cancel));
                    return;
                }
                Action<Form> answer = queue.Dequeue();
                // The answer runs later, outside the tick handler. If it throws, the window is
                // cancelled so the action still returns.
                open.BeginInvoke((Action)(() =>
                {
                    try { answer(open); }
                    catch (Exception ex) { failed = failed ?? ex; open.DialogResult = DialogResult.Cancel; }
                }));
            };
            timer.Start();
            // The action runs here on the UI thread. The timer is stopped even if the action
            // throws.
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            if (failed != null) throw new Exception("answering a window failed", failed);
            // Answers left in the queue mean windows that were expected never opened.
            Assert.True(queue.Count == 0, queue.Count + " windows did not open");
        }

        /// <summary>Answers a message box with a button, after checking its text.</summary>
        public static Action<Form> Reply(DialogResult result, string text = null)
        {
            return f =>
            {
                if (text != null) Assert.Contains(text, Message(f));
                f.DialogResult = result;
            };
        }

        public static string Message(Form box)
        {
            // The text comes from a private field named msgbox_text; a form without that field
            // gives "".
            FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? "" : (string)field.GetValue(box);
        }

        /// <summary>Answers a file dialog with a path.</summary>
        public static Action<Form> PickFile(string path)
        {
            return f =>
            {
                // The file-name box is the first combo whose type is exactly ComboBox, not a
                // subclass, with DropDown style; First throws if there is none.
                ComboBox name = Controls(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = path;
                ((Button)f.AcceptButton).PerformClick();
            };
        }

        /// <summary>
        /// Yields depth-first, each parent before its children.
        /// </summary>
        public static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in Controls(c)) yield return d;
            }
        }

        public static T Field<T>(object owner, string name)
        {
            // Only fields declared on the object's runtime type are searched, so a private field
            // of a base class is not found, and a missing name throws NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static object Invoke(object owner, string name, params object[] args)
        {
            // GetMethod throws AmbiguousMatchException if the name is overloaded among non-public
            // instance methods.
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        /// <summary>Picks an item of one of a form's combo boxes by its text.</summary>
        public static void Choose(Form form, string combo, string item)
        {
            ComboBox box = Field<ComboBox>(form, combo);
            // IndexOf compares with Equals, so the string must match a stored item exactly.
            int index = box.Items.IndexOf(item);
            Assert.True(index >= 0, item + " is not offered in " + combo + ": " + string.Join(", ", box.Items.Cast<object>()));
            box.SelectedIndex = index;
        }

        public static string[] Items(Form form, string combo)
        {
            return Field<ComboBox>(form, combo).Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        public static void Press(Form form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }
    }
}
