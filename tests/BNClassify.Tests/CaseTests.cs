/*
 * Tests for opening, closing and starting cases, each run inside Run and driven by clicking the
 * add-in's toolbar commands, with the handlers passed after a command id taking in turn the
 * dialogs that command opens. SavedCase writes a case naming a layer and a network file that may
 * not exist, so Open's recovery questions can be answered either way, and PickFromList answers the
 * list dialog of layers. After each step the test checks the shared BNWindow._bnclass and the
 * tree, whose group nodes and links show whether a case is loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BNClassify.Tests.Ui;

namespace BNClassify.Tests
{
    /// <summary>The rules of opening, closing and starting cases.</summary>
    public class CaseTests
    {
        /// <summary>
        /// Every call writes the same missing.cxml, overwriting the last; its tree holds a
        /// Background group with one Soil link, which the open tests look for to tell whether the
        /// saved components were loaded.
        /// </summary>
        private static string SavedCase(string layer, string network)
        {
            TreeView tree = new TreeView();
            tree.Nodes.Add("Background").Nodes.Add(new TreeNode("Soil") { Tag = new BNDiscreteVar { name = "Soil", state = "Soil" } });
            string file = Path.Combine(Folder, "missing.cxml");
            new BNStore().Serialize(file, new BNClass { s_classifyLayer = layer, bnfilename = network, s_components = new TreeViewData(tree) });
            return file;
        }

        /// <summary>
        /// Chooses by text, so an item not in the list gives index -1 and selects nothing; Single
        /// throws unless the form holds exactly one ListBox.
        /// </summary>
        private static Action<Form> PickFromList(string item)
        {
            return f =>
            {
                ListBox list = Controls(f).OfType<ListBox>().Single();
                list.SelectedIndex = list.Items.IndexOf(item);
                ((Button)f.AcceptButton).PerformClick();
            };
        }

        [Fact]
        public void Open_WhereTheLayerIsMissing_TheListDialogsPickBecomesTheLayer()
        {
            Run(() =>
            {
                Reset();
                // A missing layer raises a question first; Yes leads on to the list of map layers,
                // and the pick becomes the case's layer under its new name, with the case marked
                // unsaved.
                Click(ThisAddIn.IDs.CommandOpen, PickFile(SavedCase("gone", Network)),
                    Reply(DialogResult.Yes, "Classification layer 'gone' not found"), PickFromList("parcels"));
                Assert.Equal("parcels", BNWindow._bnclass.classifyLayer.Name);
                Assert.Equal("parcels", BNWindow._bnclass.s_classifyLayer);
                Assert.True(BNWindow._bnclass.IsDirty);
                Assert.Equal("Soil", Group("Background").Nodes[0].Text);

                Reset();
                // No abandons the open: no layer is bound and the tree stays empty.
                Click(ThisAddIn.IDs.CommandOpen, PickFile(SavedCase("gone", Network)), Reply(DialogResult.No));
                Assert.Null(BNWindow._bnclass.classifyLayer);
                Assert.Empty(Tree.Nodes);
            });
        }

        [Fact]
        public void Open_WhereTheNetworkIsMissing_AFileDialogFindsIt()
        {
            Run(() =>
            {
                Reset();
                string gone = Path.Combine(Folder, "gone.dne");
                Click(ThisAddIn.IDs.CommandOpen, PickFile(SavedCase("parcels", gone)),
                    Reply(DialogResult.Yes, "Netica BN file '" + gone + "' not found"), PickFile(Network));
                Assert.Equal(Network, BNWindow._bnclass.bnfilename);
                Assert.NotNull(BNWindow._bnclass.netNetica.GetNode("Soil"));
                Assert.True(BNWindow._bnclass.IsDirty);

                Reset();
                Click(ThisAddIn.IDs.CommandOpen, PickFile(SavedCase("parcels", gone)), Reply(DialogResult.No));
                Assert.Null(BNWindow._bnclass.netNetica);
                Assert.Empty(Tree.Nodes);
            });
        }

        [Fact]
        public void Close_OnYes_SavesTheDirtyCaseFirst_AndOnCancelOrACancelledSaveKeepsItOpen()
        {
            Run(() =>
            {
                string file = Path.Combine(Folder, "closed.cxml");
                File.Delete(file);
                BNClass open = Case(MapLayer("parcels"));
                Link("Classification", new BNDiscreteVar { name = "Vegetation", state = "Veg" });
                Click(ThisAddIn.IDs.CommandClose, Reply(DialogResult.Cancel, "save current case"));
                Assert.Same(open, BNWindow._bnclass);
                // Yes followed by a cancelled save dialog must also keep the case, write no file
                // and leave its link in place.
                Click(ThisAddIn.IDs.CommandClose, Reply(DialogResult.Yes), f => f.DialogResult = DialogResult.Cancel);
                Assert.Same(open, BNWindow._bnclass);
                Assert.False(File.Exists(file));
                Assert.Single(Group("Classification").Nodes);
                Click(ThisAddIn.IDs.CommandClose, Reply(DialogResult.Yes, "save current case"), PickFile(file));
                Assert.Null(BNWindow._bnclass);
                Assert.Equal("Vegetation", new BNStore().Deserialize(file).s_components.nodes[1].nodes[0].text);
            });
        }

        [Fact]
        public void New_IsRefusedWhileACaseHasUnsavedChanges_AndClosesACleanOne()
        {
            Run(() =>
            {
                BNClass dirty = Case(MapLayer("parcels"));
                Click(ThisAddIn.IDs.CommandNew, Reply(DialogResult.OK, "BN case already open"));
                Assert.Same(dirty, BNWindow._bnclass);
                Assert.Equal(4, Tree.Nodes.Count);

                dirty.IsDirty = false;
                // Once the case is clean, New closes it before its own form opens, so cancelling
                // that form leaves no case.
                Click(ThisAddIn.IDs.CommandNew, f => f.DialogResult = DialogResult.Cancel);
                Assert.Null(BNWindow._bnclass);
            });
        }

        [Fact]
        public void AnOldCaseCollectedLater_LeavesTheCurrentCasesTreeAlone()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                BNClass current = Case(MapLayer("parcels"));
                // The first case is now unreferenced; collecting and finalizing it must not clear
                // or retag the tree the second case owns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.Same(current, Tree.Tag);
                Assert.Equal(4, Tree.Nodes.Count);
            });
        }
    }
}
