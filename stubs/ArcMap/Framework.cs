// Stand-in for ArcGIS Desktop's ESRI.ArcGIS.Framework types: only the members BNClassify calls.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
    public interface IApplication
    {
        object Document { get; }
        IStatusBar StatusBar { get; }
        int hWnd { get; }
    }

    public interface IDockableWindowManager
    {
        IDockableWindow GetDockableWindow(UID id);
    }

    public interface IDockableWindow
    {
        void Show(bool show);
        bool IsVisible();
    }

    public interface IStatusBar
    {
        void ShowProgressBar(string message, int min, int max, int step, bool onePanel);
        void StepProgressBar();
        void HideProgressBar();
        void set_Message(int pane, string message);
    }

    public interface IListDialog
    {
        void AddString(string item);
        bool DoModal(string title, int initialChoice, int hWnd);
        int Choice { get; }
    }
}

namespace ESRI.ArcGIS.Framework
{
    using System.Windows.Forms;

    /// <summary>A modal list of the added strings; Choice is the index picked.</summary>
    public class ListDialogClass : IListDialog
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public void AddString(string item)
        {
            list.Items.Add(item);
        }

        public int Choice
        {
            get { return list.SelectedIndex; }
        }

        public bool DoModal(string title, int initialChoice, int hWnd)
        {
            using (Form form = new Form())
            {
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                form.Text = title;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.AddRange(new Control[] { list, ok, cancel });
                if (initialChoice < list.Items.Count)
                    list.SelectedIndex = initialChoice;
                bool picked = form.ShowDialog(Control.FromHandle(new System.IntPtr(hWnd))) == DialogResult.OK && list.SelectedIndex >= 0;
                form.Controls.Remove(list);
                return picked;
            }
        }
    }
}
