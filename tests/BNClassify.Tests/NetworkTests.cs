/*
 * Tests the network wrapper and the table and link views built on it, inside the shared Ui
 * harness. Each test runs its body through Run. The view tests first load a case with Case, then
 * select a tree node with Link or Group before they build the form. Tables writes a small
 * three-node network file that two tests load in place of Network.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BNClassify.Tests.Ui;

namespace BNClassify.Tests
{
    /// <summary>
    /// The network wrapper's own rules, the probability table view, and which nodes the tree's
    /// menus and link dialogs offer in each group.
    /// </summary>
    public class NetworkTests
    {
        // A has no table, B a deterministic one, C (child of A) a deterministic table.
        private static string Tables()
        {
            // The probs lists give one row per parent state: C's three rows follow A's states a0,
            // a1 and a2, and B's (0, 1) puts all weight on b1.
            return Write("tables.dne", "bnet t {",
                "node A { kind = NATURE; discrete = TRUE; states = (a0, a1, a2); parents = (); };",
                "node B { kind = NATURE; discrete = TRUE; states = (b0, b1); parents = (); probs = (0, 1); };",
                "node C { kind = NATURE; discrete = TRUE; states = (c0, c1); parents = (A); probs = ((0, 1), (1, 0), (0, 1)); };",
                "};");
        }

        /// <summary>
        /// A has three states and no table, so each state gets 1/3. B's deterministic (0, 1)
        /// becomes 0.5, 0.5. C keeps its table, and GetProbs with parent state index 1 (a1) returns
        /// that row, (1, 0).
        /// </summary>
        [Fact]
        public void Compile_GivesParentlessNodesWithoutATableOrWithADeterministicOneUniformTables()
        {
            Run(() =>
            {
                BNetDll net = new BNetDll();
                net.Open(Tables());
                net.Compile();
                Assert.Equal(new[] { 1f / 3, 1f / 3, 1f / 3 }, net.GetNode("A").GetProbs(null));
                Assert.Equal(new[] { 0.5f, 0.5f }, net.GetNode("B").GetProbs(null));
                Assert.Equal(new[] { 1f, 0f }, net.GetNode("C").GetProbs(new[] { 1 }));
                net.Close();
            });
        }

        [Fact]
        public void FindingWithACertainty_WeighsTheFoundStateAndSpreadsTheRestEvenly_LeavingTheTablesAlone()
        {
            Run(() =>
            {
                BNetDll net = new BNetDll();
                net.Open(Network);
                BNodeDll soil = net.GetNode("Soil"), ndvi = net.GetNode("NDVI");
                // Loam at 0.7 weighs the prior 0.30, 0.45, 0.25 by 0.15, 0.7, 0.15.
                soil.EnterFinding("Loam", 0.7f);
                // The weighted prior is 0.045, 0.315 and 0.0375, which sums to 0.3975. Dividing by
                // that sum gives 0.1132, 0.7925 and 0.0943. Each 0.15 is the remaining 0.3 split
                // over the two other states.
                Assert.Equal(new[] { 0.1132, 0.7925, 0.0943 }, soil.GetBeliefs().Select(p => System.Math.Round(p, 4)));
                // GetProbs(null) on a parentless node returns its own table, which still holds the
                // prior after the finding.
                Assert.Equal(new[] { 0.30f, 0.45f, 0.25f }, soil.GetProbs(null));
                // A node with parents passes its softened finding on to them.
                ndvi.EnterFinding("High", 0.7f);
                Assert.Equal(0.5719, System.Math.Round(net.GetNode("Vegetation").GetBelief("Forest"), 4));
                // The row of NDVI's table for its parent's first state keeps its values after the
                // finding.
                Assert.Equal(new[] { 0.05f, 0.25f, 0.70f }, ndvi.GetProbs(new[] { 0 }));
                net.Close();
            });
        }

        [Fact]
        public void TableView_HasARowForEachParentStateCombinationWithTheLastParentFastest()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                // The link selected here, before FormTable is built, decides which node's table
                // the form shows.
                Tree.SelectedNode = Link("Mediator", new BNDiscreteVar { name = "Moisture" });
                DataTable table;
                using (FormTable form = new FormTable(BNWindow._bnclass))
                    table = (DataTable)Field<DataGrid>(form, "grid_tc").DataSource;
                Assert.Equal(new[] { "Soil", "Rainfall", "Dry", "Moist", "Wet" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // The 9 rows are Soil's three states times Rainfall's three. Row 1 changes only
                // Rainfall and row 3 moves Soil on, which is the last-parent-fastest order.
                // Probabilities appear as percent strings.
                Assert.Equal(9, table.Rows.Count);
                Assert.Equal(new[] { "Clay", "0_to_500", "50", "40", "10" }, table.Rows[0].ItemArray);
                Assert.Equal(new[] { "Clay", "500_to_1000", "20", "50", "30" }, table.Rows[1].ItemArray);
                Assert.Equal(new[] { "Loam", "0_to_500", "60", "35", "5" }, table.Rows[3].ItemArray);
            });
        }

        [Fact]
        public void TableView_ShowsADeterministicNodeAsOneColumnOfStates_AndANodeWithoutATableAsOneBlankColumn()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"), Tables());
                Tree.SelectedNode = Link("Observation", new BNDiscreteVar { name = "C", state = "Soil" });
                DataTable table;
                using (FormTable form = new FormTable(BNWindow._bnclass))
                    table = (DataTable)Field<DataGrid>(form, "grid_tc").DataSource;
                Assert.Equal(new[] { "A", "C" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // A deterministic row holds the name of the state with weight 1, so C's rows (0,
                // 1), (1, 0), (0, 1) become c1, c0, c1, one per state of A.
                Assert.Equal(new[] { "c1", "c0", "c1" }, table.Rows.Cast<DataRow>().Select(r => r[1]));

                Tree.SelectedNode = Link("Classification", new BNDiscreteVar { name = "A", state = "Soil" });
                using (FormTable form = new FormTable(BNWindow._bnclass))
                    table = (DataTable)Field<DataGrid>(form, "grid_tc").DataSource;
                // A node without a table gets one column named with a (Blank) suffix and a single
                // row that holds an empty string.
                Assert.Equal(new[] { "A (Blank)" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new object[] { "" }, table.Rows.Cast<DataRow>().Single().ItemArray);
            });
        }

        /// <summary>
        /// Selects the group, builds the dialog against the current class and reads the names in
        /// its cboxNode list. The using block disposes the form after the items are copied out.
        /// </summary>
        private static string[] Offered(string group, System.Func<BNClass, Form> dialog)
        {
            Tree.SelectedNode = Group(group);
            using (Form form = dialog(BNWindow._bnclass))
                return Items(form, "cboxNode");
        }

        [Fact]
        public void LinkDialogs_OfferEachGroupItsKindOfNodesThatAreNotLinkedYet()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                // Moisture is linked to Mediator first, so the Mediator check at the end shows
                // that an already-linked node is left out of the offer.
                Link("Mediator", new BNDiscreteVar { name = "Moisture" });
                System.Func<BNClass, Form> discrete = bn => new FormAddAttrDiscrete(bn), continuous = bn => new FormAddAttrContinuous(bn),
                    percent = bn => new FormAddAttrPercent(bn), node = bn => new FormAddNode(bn);

                Assert.Equal(new[] { "Soil" }, Offered("Background", discrete));
                Assert.Equal(new[] { "Vegetation", "NDVI" }, Offered("Observation", discrete));
                Assert.Equal(new[] { "Soil", "Vegetation", "NDVI" }, Offered("Classification", discrete));
                Assert.Equal(new[] { "Rainfall" }, Offered("Background", continuous));
                Assert.Empty(Offered("Observation", continuous));
                Assert.Equal(new[] { "Soil", "Rainfall" }, Offered("Background", percent));
                Assert.Equal(new[] { "Soil", "Vegetation", "NDVI" }, Offered("Classification", percent));
                Assert.Equal(new[] { "Vegetation", "NDVI" }, Offered("Mediator", node));
            });
        }

        [Fact]
        public void TreeMenu_OffersEachGroupsLinksAndEachLinksCommands()
        {
            Run(() =>
            {
                Case(MapLayer("parcels"));
                Assert.Equal(new[] { "Add Attributed Discrete Node", "Add Attributed Probability Node" }, MenuItems(Group("Classification")));
                Assert.Equal(new[] { "Add Node" }, MenuItems(Group("Mediator")));
                // Only the continuous link lacks ViewTable. The percent and discrete links list it
                // between Properties and Remove.
                Assert.Equal(new[] { "Properties", "Remove" }, MenuItems(Link("Background", new BNContinuousVar { name = "Rainfall" })));
                Assert.Equal(new[] { "Properties", "ViewTable", "Remove" }, MenuItems(Link("Observation", new BNAttrPercent { name = "NDVI" })));
                Assert.Equal(new[] { "Properties", "ViewTable", "Remove" }, MenuItems(Link("Mediator", new BNDiscreteVar { name = "Moisture" })));
            });
        }
    }
}
