/*
 * Round-trips a saved case through BNStore. A tree of group nodes, whose children carry typed
 * variable records in Tag, is wrapped in TreeViewData, serialized to a temporary file and read
 * back. It is then rebuilt into a fresh TreeView with PopulateTree. The checks cover the class's
 * file and layer names, the fields of each variable type, and the image index each node gets from
 * its level and group.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BNClassify.Tests
{
    public class StoreTests
    {
        [Fact]
        public void SavedCaseReadsBackWithItsTreeAndLinks_AndItsImagesByGroup()
        {
            TreeView tree = new TreeView();
            TreeNode background = tree.Nodes.Add("Background");
            background.Nodes.Add(new TreeNode("Soil") { Tag = new BNDiscreteVar { name = "Soil", state = "SoilType", certainty = "SoilCert" } });
            // The empty stddev checks that an empty field reads back as an empty string.
            background.Nodes.Add(new TreeNode("Rainfall") { Tag = new BNContinuousVar { name = "Rainfall", value = "Rain", stddev = "" } });
            TreeNode classification = tree.Nodes.Add("Classification");
            classification.Nodes.Add(new TreeNode("Vegetation") { Tag = new BNAttrPercent { name = "Vegetation", percentfield = new[] { "F", "G", "B" } } });
            tree.Nodes.Add("Mediator").Nodes.Add(new TreeNode("Moisture") { Tag = new BNDiscreteVar { name = "Moisture" } });
            // The accented file name checks that non-ASCII text comes back unchanged.
            BNClass saved = new BNClass { bnfilename = "réseau.dne", s_classifyLayer = "parcels", s_components = new TreeViewData(tree) };
            string file = Path.GetTempFileName();

            new BNStore().Serialize(file, saved);
            BNClass read = new BNStore().Deserialize(file);
            TreeView back = new TreeView();
            read.s_components.PopulateTree(back);

            Assert.Equal("réseau.dne", read.bnfilename);
            Assert.Equal("parcels", read.s_classifyLayer);
            Assert.Equal(new[] { "Background", "Classification" }, new[] { back.Nodes[0].Text, back.Nodes[1].Text });
            BNDiscreteVar soil = Assert.IsType<BNDiscreteVar>(back.Nodes[0].Nodes[0].Tag);
            Assert.Equal(new[] { "Soil", "SoilType", "SoilCert" }, new[] { soil.name, soil.state, soil.certainty });
            BNContinuousVar rain = Assert.IsType<BNContinuousVar>(back.Nodes[0].Nodes[1].Tag);
            Assert.Equal(new[] { "Rainfall", "Rain", "" }, new[] { rain.name, rain.value, rain.stddev });
            BNAttrPercent veg = Assert.IsType<BNAttrPercent>(back.Nodes[1].Nodes[0].Tag);
            Assert.Equal(new[] { "F", "G", "B" }, veg.percentfield);
            // Group nodes get image 0, links under Background and Classification get 1, and links
            // under Mediator get 2.
            Assert.Equal(new[] { 0, 1, 1, 2 }, new[] { back.Nodes[0].ImageIndex, back.Nodes[0].Nodes[1].ImageIndex, back.Nodes[1].Nodes[0].ImageIndex, back.Nodes[2].Nodes[0].ImageIndex });
        }
    }
}
