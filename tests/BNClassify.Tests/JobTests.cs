/*
 * Smoke tests for each add-in job, each run inside Run against the Host window: a toolbar button
 * is clicked by its id, or a tree node's context-menu entry chosen, and the handlers that follow
 * take the forms and dialogs it opens in turn, working their controls by name. Tests start from
 * Reset or from a case built on the parcels layer, then check the tree's group nodes, the link
 * object in each node's Tag, the .cxml files written and the layer's CSV. Because
 * BNWindow._bnclass and the tree are shared, each test sets up its own case before asserting on
 * them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BNClassify.Tests.Ui;

namespace BNClassify.Tests
{
    /// <summary>One short test for each job, clicked through the host as a user clicks it.</summary>
    public class JobTests
    {
        private static bool WindowShown { get { return BNWindow.GetClientWindow().IsVisible(); } }

        [Fact]
        public void Start_TheAddInTakesTheHostAsItsApplicationAndPutsItsButtonsOnTheToolbar()
        {
            Run(() =>
            {
                // The host passes itself to HostInitialize, so the add-in's application must be
                // that same window.
                Assert.Same(Host, ArcMap.Application);
                ToolStrip toolbar = (ToolStrip)Host.Controls["toolbar"];
                // The host adds one toolbar item per Button element in the order Config.esriaddinx
                // declares them, naming each by its id, so this also pins the config's order; the
                // window toggle is one of these buttons.
                Assert.Equal(new[] { ThisAddIn.IDs.CommandNew, ThisAddIn.IDs.CommandOpen, ThisAddIn.IDs.CommandSave, ThisAddIn.IDs.CommandSaveAs,
                    ThisAddIn.IDs.CommandClose, ThisAddIn.IDs.CommandRun, ThisAddIn.IDs.CommandHelp, ThisAddIn.IDs.BNWindowToggle },
                    toolbar.Items.Cast<ToolStripItem>().Select(i => i.Name));
            });
        }

        [Fact]
        public void WindowToggle_ShowsAndHidesTheBNWindow()
        {
            Run(() =>
            {
                Reset();
                // Two clicks must toggle: shown after the first, hidden after the second.
                Click(ThisAddIn.IDs.BNWindowToggle);
                Assert.True(WindowShown);
                Assert.True(Tree.Visible);
                Click(ThisAddIn.IDs.BNWindowToggle);
                Assert.False(WindowShown);
            });
        }

        [Fact]
        public void New_StartsACaseOnThePickedLayerAndNetwork()
        {
            Run(() =>
            {
                Reset();
                // btnFile opens the file dialog while the New form is still up, so PickFile, the
                // next handler, answers it before btnAccept is pressed.
                Click(ThisAddIn.IDs.CommandNew, f =>
                {
                    Choose(f, "cboxLayer", "parcels");
                    Press(f, "btnFile");
                    Press(f, "btnAccept");
                }, PickFile(Network));

                // A new case gets the four group nodes in this order, which the save tests rely on
                // when indexing saved groups.
                Assert.Equal(new[] { "Background", "Classification", "Mediator", "Observation" }, Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("parcels", BNWindow._bnclass.classifyLayer.Name);
                Assert.Equal(Network, BNWindow._bnclass.bnfilename);
                // The tree's container is captioned with the case's layer.
                Assert.Equal("Layer : parcels", Tree.Parent.Text);
                Assert.True(WindowShown);
            });
        }

        [Fact]
        public void LinkDiscrete_LinksStateAndCertaintyFieldsAndPropertiesUpdatesThem()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                Menu(Group("Background"), "Add Attributed Discrete Node", f =>
                {
                    Choose(f, "cboxNode", "Soil");
                    Choose(f, "cboxField", "Soil");
                    Choose(f, "cboxCert", "SoilCert");
                    Press(f, "btnApply");
                });
                TreeNode soil = Group("Background").Nodes.Cast<TreeNode>().Single();
                BNDiscreteVar link = Assert.IsType<BNDiscreteVar>(soil.Tag);
                Assert.Equal(new[] { "Soil", "Soil", "SoilCert" }, new[] { link.name, link.state, link.certainty });

                // Cleared so the assert after Properties shows that editing alone marks the case
                // unsaved.
                BNWindow._bnclass.IsDirty = false;
                Menu(soil, "Properties", f =>
                {
                    // Properties offers only the node being edited, and shows the certainty field
                    // already linked.
                    Assert.Equal(new[] { "Soil" }, Items(f, "cboxNode"));
                    Assert.Equal("SoilCert", Field<ComboBox>(f, "cboxCert").Text);
                    // Choosing the empty entry unlinks the certainty field, leaving an empty
                    // string rather than null.
                    Choose(f, "cboxCert", "");
                    Press(f, "btnApply");
                });
                Assert.Equal("", link.certainty);
                // The edit changes the existing node in place instead of adding another.
                Assert.Same(soil, Group("Background").Nodes.Cast<TreeNode>().Single());
                Assert.True(BNWindow._bnclass.IsDirty);

                // A layer with no field that can hold a state offers none, and Apply links nothing.
                Case("Share:Single,Count:SmallInteger", "0.5,2");
                Menu(Group("Background"), "Add Attributed Discrete Node", f =>
                {
                    Assert.Empty(Items(f, "cboxField"));
                    Press(f, "btnApply");
                    // Apply linked nothing, so the form is closed by setting its result.
                    f.DialogResult = DialogResult.Cancel;
                });
                Assert.Empty(Group("Background").Nodes);
            });
        }

        [Fact]
        public void LinkContinuous_LinksValueAndStdDevFields()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                Menu(Group("Background"), "Add Attributed Continuous Node", f =>
                {
                    Choose(f, "cboxNode", "Rainfall");
                    Choose(f, "cboxField", "Rain");
                    Choose(f, "cboxSdev", "RainSD");
                    Press(f, "btnApply");
                });
                BNContinuousVar link = Assert.IsType<BNContinuousVar>(Group("Background").Nodes.Cast<TreeNode>().Single().Tag);
                Assert.Equal(new[] { "Rainfall", "Rain", "RainSD" }, new[] { link.name, link.value, link.stddev });
            });
        }

        [Fact]
        public void LinkProbability_LinksOneFieldPerStateAndPropertiesKeepsOneLink()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                Menu(Group("Observation"), "Add Attributed Probability Node", f =>
                {
                    Assert.NotEqual("NDVI", Items(f, "cboxNode")[0]);
                    Choose(f, "cboxNode", "NDVI");
                    // Apply links nothing until every state has a field.
                    Press(f, "btnApply");
                    Assert.Empty(Group("Observation").Nodes);
                    // One field per NDVI state, in state order; after this Apply links the node.
                    PickPercentages(f, "NdviLow", "NdviMed", "NdviHigh");
                    Press(f, "btnApply");
                });
                TreeNode ndvi = Group("Observation").Nodes.Cast<TreeNode>().Single();
                BNAttrPercent link = Assert.IsType<BNAttrPercent>(ndvi.Tag);
                Assert.Equal(new[] { "NdviLow", "NdviMed", "NdviHigh" }, link.percentfield);

                Menu(ndvi, "Properties", f =>
                {
                    // Reversing the fields checks that Properties stores them in the new order on
                    // the same node and adds no child nodes under it.
                    PickPercentages(f, "NdviHigh", "NdviMed", "NdviLow");
                    Press(f, "btnApply");
                });
                Assert.Same(ndvi, Group("Observation").Nodes.Cast<TreeNode>().Single());
                Assert.Empty(ndvi.Nodes);
                Assert.Equal(new[] { "NdviHigh", "NdviMed", "NdviLow" }, link.percentfield);
            });
        }

        [Fact]
        public void AddMediator_LinksTheNodeWithoutAField()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                Menu(Group("Mediator"), "Add Node", f =>
                {
                    Choose(f, "cboxNode", "Moisture");
                    Press(f, "btnApply");
                });
                TreeNode moisture = Group("Mediator").Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Moisture", Assert.IsType<BNDiscreteVar>(moisture.Tag).name);
                Assert.Equal(2, moisture.ImageIndex);

                // With every node linked there is none to offer, and Apply links nothing.
                Link("Observation", new BNDiscreteVar { name = "Vegetation" });
                Link("Observation", new BNDiscreteVar { name = "NDVI" });
                Menu(Group("Mediator"), "Add Node", f => Press(f, "btnApply"));
                Assert.Same(moisture, Group("Mediator").Nodes.Cast<TreeNode>().Single());
            });
        }

        [Fact]
        public void ViewTable_ShowsTheNodesProbabilityTable()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                TreeNode ndvi = Link("Observation", new BNDiscreteVar { name = "NDVI", state = "Soil" });
                DataTable shown = null;
                Menu(ndvi, "ViewTable", f =>
                {
                    shown = (DataTable)Field<DataGrid>(f, "grid_tc").DataSource;
                    Press(f, "btntc_OK");
                });
                // One row per Vegetation state, named in the first column, and one column per NDVI
                // state; each row sums to 100, as 5 + 25 + 70 and 80 + 15 + 5 show.
                Assert.Equal(new[] { "Vegetation", "Low", "Medium", "High" }, shown.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { "Forest", "5", "25", "70" }, shown.Rows[0].ItemArray);
                Assert.Equal(new[] { "Bare", "80", "15", "5" }, shown.Rows[2].ItemArray);
            });
        }

        [Fact]
        public void Remove_UnlinksTheNodeOnYes()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                TreeNode ndvi = Link("Observation", new BNDiscreteVar { name = "NDVI", state = "Soil" });
                // No must leave the link; the reply also checks that the question names the node.
                Menu(ndvi, "Remove", Reply(DialogResult.No, "remove NDVI"));
                Assert.Single(Group("Observation").Nodes);
                Menu(ndvi, "Remove", Reply(DialogResult.Yes));
                Assert.Empty(Group("Observation").Nodes);
            });
        }

        [Fact]
        public void Save_WritesTheCaseFileAndSaveAsAsksForAName()
        {
            Run(() =>
            {
                string file = Path.Combine(Folder, "saved.cxml");
                File.Delete(file);
                Case(MapLayer("parcels"));
                Link("Background", new BNDiscreteVar { name = "Soil", state = "Soil" });
                // Save As writes the picked file and clears the unsaved mark; nodes[0] is the
                // Background group.
                Click(ThisAddIn.IDs.CommandSaveAs, PickFile(file));
                Assert.False(BNWindow._bnclass.IsDirty);
                Assert.Equal("Soil", new BNStore().Deserialize(file).s_components.nodes[0].nodes[0].text);

                Link("Observation", new BNDiscreteVar { name = "NDVI", state = "Soil" });
                // Save after Save As writes to the same file without asking, so no handler is
                // given; nodes[3] is the Observation group.
                Click(ThisAddIn.IDs.CommandSave);
                BNClass saved = new BNStore().Deserialize(file);
                Assert.Equal("parcels", saved.s_classifyLayer);
                Assert.Equal("NDVI", saved.s_components.nodes[3].nodes[0].text);
            });
        }

        [Fact]
        public void Open_ReadsACaseFileWithItsLayerAndNetwork()
        {
            Run(() =>
            {
                string file = Path.Combine(Folder, "open.cxml");
                Case(MapLayer("parcels"));
                Link("Classification", new BNDiscreteVar { name = "Vegetation", state = "Veg" });
                // The case is written straight to file, with no dialog handled, before Reset, so
                // Open below starts from nothing.
                BNWindow._bnclass.casefilename = file;
                BNWindow.SaveCase(false);
                Reset();

                Click(ThisAddIn.IDs.CommandOpen, PickFile(file));
                Assert.Equal("parcels", BNWindow._bnclass.classifyLayer.Name);
                Assert.NotNull(BNWindow._bnclass.netNetica);
                Assert.Equal("Veg", ((BNDiscreteVar)Group("Classification").Nodes[0].Tag).state);
                Assert.Equal("Layer : parcels", Tree.Parent.Text);
                Assert.True(WindowShown);
                // A case just opened counts as saved.
                Assert.False(BNWindow._bnclass.IsDirty);
            });
        }

        [Fact]
        public void Close_AsksToSaveUnsavedChangesThenClosesTheCase()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                // No closes without saving: the case is dropped, the window hidden and the tree
                // emptied.
                Click(ThisAddIn.IDs.CommandClose, Reply(DialogResult.No, "save current case"));
                Assert.Null(BNWindow._bnclass);
                Assert.False(WindowShown);
                Assert.Empty(Tree.Nodes);
            });
        }

        [Fact]
        public void Run_WritesEachRowsClassificationAndCountsTheSkippedRow()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                Link("Background", new BNDiscreteVar { name = "Soil", state = "Soil", certainty = "SoilCert" });
                Link("Background", new BNContinuousVar { name = "Rainfall", value = "Rain", stddev = "RainSD" });
                Link("Mediator", new BNDiscreteVar { name = "Moisture" });
                Link("Classification", new BNDiscreteVar { name = "Vegetation", state = "Veg", certainty = "VegCert" });

                // The reply checks that the finish message counts the one skipped row of the
                // layer.
                Click(ThisAddIn.IDs.CommandRun, Reply(DialogResult.OK, "(1 rows had missing or wrong data and were skipped...)"));

                string[][] rows = Cells(Layer);
                // Row 1: Soil Loam at 90% (Clay and Sand 5% each), rainfall 750 in 500_to_1000.
                Assert.Equal("Grass", rows[0][8]);
                Assert.Equal(42.43, double.Parse(rows[0][9], System.Globalization.CultureInfo.InvariantCulture), 2);
                // The second row is the skipped one: its result cells stay empty.
                Assert.Equal(new[] { "", "" }, rows[1].Skip(8).Take(2));
                StatusStrip status = Host.Controls.OfType<StatusStrip>().Single();
                // Status items are the message label then the progress bar, in the order the host
                // adds them; the bar is hidden once the run ends.
                Assert.Equal("Finished BN Classification...", status.Items[0].Text);
                Assert.False(status.Items[1].Visible);
            });
        }

        [Fact]
        public void Help_OpensTheHelpFileBesideTheAddIn()
        {
            Run(() =>
            {
                // The help file sits in a support folder beside the add-in's assembly.
                string chm = Path.Combine(Path.GetDirectoryName(typeof(BNClass).Assembly.Location), "support", "BN Classification.chm");
                // Mono hands the file to a help viewer, and says so where there is none.
                Click(ThisAddIn.IDs.CommandHelp, Reply(DialogResult.OK, "\"" + chm + "\""));
                using (var reader = new BinaryReader(File.OpenRead(chm)))
                    Assert.Equal("ITSF", new string(reader.ReadChars(4)));
            });
        }

        /// <summary>Picks one field per state row: the row's Percentage cell made current, then the field in the dialog's field list.</summary>
        private static void PickPercentages(Form form, params string[] fields)
        {
            DataGrid grid = Field<DataGrid>(form, "datagrid");
            for (int i = 0; i < fields.Length; i++)
            {
                // Making row i's Percentage cell current tells the dialog which state the next
                // chosen field belongs to, so the first name goes to the first state row.
                grid.CurrentCell = new DataGridCell(i, 1);
                Choose(form, "cboxField", fields[i]);
            }
        }
    }
}
