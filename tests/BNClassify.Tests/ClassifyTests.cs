/*
 * Classification tests that build a layer from Header and a few lines with Case, link fields to
 * network nodes in the groups, run Classify and then reread the file to check what was written
 * back. Every test shares Header, so results land in fixed columns.
 */
using System.Globalization;
using System.IO;
using Xunit;
using static BNClassify.Tests.Ui;

namespace BNClassify.Tests
{
    /// <summary>
    /// ClassifyBNet's rules: how each kind of link enters a row as evidence, how results are
    /// written back, and which rows are skipped. Expected beliefs are worked out by hand from
    /// examples/landuse.dne.
    /// </summary>
    public class ClassifyTests
    {
        /// <summary>
        /// Column indices used by the asserts: 0 Soil, 1 SoilCert, 2 Rain, 3 RainSD, 4 to 6 P1 to
        /// P3, 7 Veg, 8 VegIdx, 9 VegCert, 10 to 12 F, G and B.
        /// </summary>
        private const string Header = "Soil:String,SoilCert:Double,Rain:Double,RainSD:Double,P1:Double,P2:Double,P3:Double,Veg:String,VegIdx:Integer,VegCert:Double,F:Double,G:Double,B:Double";
        /// <summary>
        /// Vegetation's most likely state goes by name into Veg and its belief, as a percentage,
        /// into VegCert.
        /// </summary>
        private static readonly BNDiscreteVar VegByName = new BNDiscreteVar { name = "Vegetation", state = "Veg", certainty = "VegCert" };

        /// <summary>
        /// Rereads case.csv on every call, so each assert sees what the last Classify wrote back.
        /// </summary>
        private static string[] Row(int i) { return Cells(Path.Combine(Folder, "case.csv"))[i]; }
        /// <summary>
        /// Parsed with the invariant culture, the one the layer writes its values in.
        /// </summary>
        private static double Num(string cell) { return double.Parse(cell, CultureInfo.InvariantCulture); }

        [Fact]
        public void DiscreteState_EntersAFindingOrOneSoftenedByItsCertainty()
        {
            Run(() =>
            {
                // With no certainty field linked, Clay enters as a plain finding, giving Forest at
                // 43.3%.
                Case(Header, "Clay,80,,,,,,,,,,,");
                Link("Background", new BNDiscreteVar { name = "Soil", state = "Soil" });
                Link("Classification", VegByName);
                Classify();
                Assert.Equal("Forest", Row(0)[7]);
                Assert.Equal(43.3, Num(Row(0)[9]), 0.01);

                // Clay at 80% weighs Clay by 0.8 and each other soil by 0.1.
                Case(Header, "Clay,80,,,,,,,,,,,");
                Link("Background", new BNDiscreteVar { name = "Soil", state = "Soil", certainty = "SoilCert" });
                Link("Classification", VegByName);
                Classify();
                Assert.Equal("Forest", Row(0)[7]);
                Assert.Equal(41.546, Num(Row(0)[9]), 0.01);
            });
        }

        [Fact]
        public void ContinuousValue_EntersItsIntervalOrANormalSpreadOverTheIntervals_InAnyLocale()
        {
            Run(() =>
            {
                Case(Header, "Clay,,750,,,,,,,,,,", "Clay,,900.5,300,,,,,,,,,");
                Link("Background", new BNContinuousVar { name = "Rainfall", value = "Rain", stddev = "RainSD" });
                Link("Classification", VegByName);
                CultureInfo culture = CultureInfo.CurrentCulture;
                // German culture uses a decimal comma; classifying under it checks that 900.5 and
                // the written beliefs are still handled with a decimal point.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // The finally block puts the culture back so later tests run under the one they
                // started with.
                try { Classify(); }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
                Assert.Equal("Grass", Row(0)[7]);
                Assert.Equal(41.9, Num(Row(0)[9]), 0.01);
                Assert.Equal("Forest", Row(1)[7]);
                Assert.Equal(41.1, Num(Row(1)[9]), 0.01);
            });
        }

        [Fact]
        public void Percentages_SetTheNodesDistribution_AndResultsGoOutAsStateIndexOrPercentages()
        {
            Run(() =>
            {
                Case(Header, ",,,,20,30,50,,,,,,");
                Link("Background", new BNAttrPercent { name = "Soil", percentfield = new[] { "P1", "P2", "P3" } });
                Link("Classification", new BNDiscreteVar { name = "Vegetation", state = "VegIdx", certainty = "VegCert" });
                Link("Classification", new BNAttrPercent { name = "NDVI", percentfield = new[] { "F", "G", "B" } });
                Assert.Contains("all rows computed", Classify());
                // VegIdx is an Integer field, so the state goes out as its index rather than its
                // name.
                Assert.Equal("1", Row(0)[8]);
                Assert.Equal(40.894, Num(Row(0)[9]), 0.01);
                // NDVI's three beliefs go to F, G and B as whole percentages, here 27 + 37 + 36 =
                // 100.
                Assert.Equal(new[] { "27", "37", "36" }, new[] { Row(0)[10], Row(0)[11], Row(0)[12] });
            });
        }

        [Fact]
        public void RowsWithAnEmptyOrUnknownValue_AreSkippedUnchangedAndCounted()
        {
            Run(() =>
            {
                // Row 0 has no soil, row 1 an unknown soil state, row 2 no rainfall, row 3 a
                // missing percentage and row 4 percentages summing to zero; only row 5 is
                // complete.
                Case(Header, ",,750,,10,10,80,,,,,,", "Peat,,750,,10,10,80,,,,,,", "Clay,,,,10,10,80,,,,,,", "Clay,,750,,10,,80,,,,,,", "Clay,,750,,0,0,0,,,,,,", "Clay,,750,,10,10,80,,,,,,");
                Link("Background", new BNDiscreteVar { name = "Soil", state = "Soil" });
                Link("Background", new BNContinuousVar { name = "Rainfall", value = "Rain" });
                Link("Observation", new BNAttrPercent { name = "NDVI", percentfield = new[] { "P1", "P2", "P3" } });
                Link("Classification", VegByName);
                Assert.Contains("(5 rows had missing or wrong data and were skipped...)", Classify());
                Assert.Equal(new[] { "", "", "", "", "", "Forest" }, new[] { Row(0)[7], Row(1)[7], Row(2)[7], Row(3)[7], Row(4)[7], Row(5)[7] });
                // NDVI's percentages weigh its states, and so move Vegetation from 43% Forest to 65.5%.
                Assert.Equal(65.496, Num(Row(5)[9]), 0.01);
            });
        }
    }
}
