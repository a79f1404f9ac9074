/*
 * Reads grain and planting cards, then publishes their summary through the writer. It checks the
 * growers, farms, fields and products written as a new card, then a grid of mean application
 * rates. It also checks the grid size the writer keeps in the current user's registry. Each test
 * gets a new instance, whose constructor and Dispose remove the writer's registry key, so every
 * test starts from no stored grid size and leaves none behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CNHVoyager2;
using Microsoft.Win32;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.vyg2FOD;
using Xunit;
using static Cards;

// One class, so that the tests that share the grid size's registry key run one after another.
public class PublishTests : IDisposable
{
    private const string RxKey = "Software\\VB And VBA Program Settings\\FODM\\TorraNorVYG2\\RxExport";

    /// <summary>
    /// false means no exception is thrown when the key is absent.
    /// </summary>
    public PublishTests() { Registry.CurrentUser.DeleteSubKeyTree(RxKey, false); }

    public void Dispose() { Registry.CurrentUser.DeleteSubKeyTree(RxKey, false); }

    private static XElement Grain(string suid, int crop)
    {
        // A grain transfer task with a single default sample, so the crop alone decides its
        // product.
        return Task(suid, "cnhV2OperationTypeGrainTransfer", "CropID=" + crop, El("Dataset", "Type=CNHV2_DS_GPS_PER_DEVICE", Sample(1, -93, "")));
    }

    [Fact]
    public void PublishesTheResourcesOfTheSummaryAsACard()
    {
        string root = NewFolder(), output = NewFolder();
        // Card A has one grower element and two farms of grower G1, with fields A, B and C.
        // Repository adds farm F3 of G2 with field D. Tasks T1 and T3 are crop 1, while T2 and T4
        // are crop 2.
        Write(Path.Combine(root, "A.cn1"), El("Grower", "SUID=G1 Name=Anna"),
            Farm("F1", "G1", Field("A", Grain("T1", 1)), Field("B", Grain("T2", 2))), Farm("F2", "G1", Field("C", Grain("T3", 1))));
        Write(Path.Combine(root, "Repository"), Farm("F3", "G2", Field("D", Grain("T4", 2))));
        IfoSummary3 summary = Read(new vyg2GrainReader(), root, new foDeviceLoader()).Summary;
        vyg2Writer writer = new vyg2Writer();
        writer.OutputPath = output;

        Assert.True(writer.PublishResources(summary, 0));

        CNHV2Card card = new CNHV2Card();
        // The writer creates the card folder vyg2FOD.cn1 under the output path.
        card.OpenCard(Path.Combine(output, "vyg2FOD.cn1"));
        // G2 has no Grower element, so its name comes from the farm's GrowerName.
        Assert.Equal(new[] { "G1:Anna", "G2:Grower-G2" }, card.GrowerCollection.Cast<CNHV2Grower>().Select(g => g.SUID + ":" + g.Name));
        Assert.Equal(new[] { "F1:Farm-F1:G1:A,B", "F2:Farm-F2:G1:C", "F3:Farm-F3:G2:D" }, card.FarmCollection.Cast<ICNHV2Farm>().Select(f =>
            f.SUID + ":" + f.Name + ":" + f.GrowerSUID + ":" + string.Join(",", f.FieldCollection.Cast<ICNHV2Field>().Select(d => d.SUID))));
        // Four tasks over two crops give two products.
        Assert.Equal(new[] { "com1:Corn", "com2:Wheat" }, card.ProductCollection.Cast<CNHV2Product>().Select(p => p.SUID + ":" + p.Name));
        XElement result = XElement.Parse(writer.ResultXML);
        Assert.Equal(Path.Combine(output, "vyg2FOD.cn1"), (string)result.Attribute("Card"));
        // 2 growers, 3 farms, 4 fields and 2 products, matching the card.
        Assert.Equal("2 3 4 2", string.Join(" ", new[] { "Growers", "Farms", "Fields", "Products" }.Select(a => (string)result.Attribute(a))));
    }

    [Fact]
    public void WritesNothingUnderAnOutputPathThatCannotBeWritten()
    {
        string root = NewFolder(), file = Path.Combine(NewFolder(), "file");
        File.WriteAllText(file, "");
        Write(Path.Combine(root, "A.cn1"), Farm("F1", "G1", Field("A", Grain("T1", 1))));
        vyg2Writer writer = new vyg2Writer();
        // The output path lies under a regular file, so its folder cannot be created.
        writer.OutputPath = Path.Combine(file, "out");

        Assert.False(writer.PublishResources(Read(new vyg2GrainReader(), root, new foDeviceLoader()).Summary, 0));
        // A failed publish leaves no folder and no result text.
        Assert.False(Directory.Exists(writer.OutputPath));
        Assert.Equal("", writer.ResultXML);
    }

    /// <summary>A site x metres east and y metres north of 93 W 42 N, with an application rate.</summary>
    private static XElement RateSite(int id, double x, double y, double rate)
    {
        // Metres per degree on a great circle of radius 6378137 m, about 111319.5. East-west it
        // shrinks by cos 42°, about 0.743, so 10 m east is about 0.000121 degrees.
        double metresPerDegree = Math.PI * 6378137 / 180;
        XElement sample = Sample(id, -93 + x / (metresPerDegree * Math.Cos(42 * Math.PI / 180)), "", Value("Attribute", "CNHV2_A_APPLICATION_RATE", rate));
        // Replaces the sample's default latitude; XElement writes the double through XmlConvert,
        // independent of culture.
        sample.SetAttributeValue("Latitude", 42 + y / metresPerDegree);
        return sample;
    }

    [Fact]
    public void PublishesOneGridOfMeanRatesPerRegion()
    {
        string card = Path.Combine(NewFolder(), "P.cn1"), output = NewFolder();
        // Sites 1 to 5 lie 1 m north, at 0, 10, 20, 35 and 50 m east, with rates 100, 110, 120,
        // 200 and 220. Site 6 is 5 m east and 40 m north, with rate 300. The applied reader lists
        // only T1.
        Write(card, Farm("F", "G", Field("FL",
            Task("T1", "CNHV2OperationType_Planting", "AreaSummary=2 InWorkDistance=1000 InWorkSampleCount=6 CropID=1",
                El("Dataset", "Type=CNHV2DatasetType_ApplicationRateDef", El("Property", "Type=CNHV2Property_ProductForm Value=1"),
                    RateSite(1, 0, 1, 100), RateSite(2, 10, 1, 110), RateSite(3, 20, 1, 120), RateSite(4, 35, 1, 200), RateSite(5, 50, 1, 220), RateSite(6, 5, 40, 300))),
            Task("T2", "cnhV2OperationTypeGrainTransfer", "CropID=1"))));
        vyg2Writer writer = new vyg2Writer();
        writer.OutputPath = output;
        // 100 ft, which the grid is expected to show as 30.48 m cells.
        writer.GridSize = new mpsUOMFactory().GetUOMValueEx(MPS_UOM_Units.kImpsUOMWidthFt, MPS_UOM_Units.mpsUOMUnitsNone, 100);

        Assert.True(writer.Publish(Read(new vyg2AppliedReader(), card, new foDeviceLoader()).Summary, (FODM_PublishMasks)0x10000, 0));

        XElement grid = Assert.Single(XElement.Parse(writer.ResultXML).Elements("Prescription"));
        // Two rows and two columns, of which three cells hold sites.
        Assert.Equal("P_T1 30.48 2 2 3", string.Join(" ", new[] { "Name", "CellSize", "Rows", "Columns", "Cells" }.Select(a => (string)grid.Attribute(a))));
        // Column 0 takes x = 0, 10 and 20, with mean (100 + 110 + 120) / 3 = 110. Column 1 takes
        // 35 and 50, with mean 210. Site 6, 40 m north, is the only one in row 1.
        Assert.Equal(new[] { "0 0 110", "0 1 210", "1 0 300" }, grid.Elements("Cell").Select(c => c.Attribute("Row").Value + " " + c.Attribute("Column").Value + " " + c.Attribute("Rate").Value));
        // The grid is also written into the output card.
        Assert.Single(XDocument.Load(Path.Combine(output, "vyg2FOD.cn1", "card.xml")).Root.Elements("Prescription"));
    }

    [Fact]
    public void KeepsTheGridSizeInTheRegistryWithAFloorOf25()
    {
        // With the key deleted, the default is 30.
        Assert.Equal(30, new vyg2Writer().GridSize.Value);
        foreach (double size in new[] { 40.0, 20 })
        {
            vyg2Writer writer = new vyg2Writer();
            writer.OutputPath = NewFolder();
            writer.GridSize = new mpsUOMFactory().GetUOMValueEx(MPS_UOM_Units.kImpsUOMWidthFt, MPS_UOM_Units.mpsUOMUnitsNone, size);
            // Publishing an empty summary is enough to store the size.
            writer.Publish(new foSummary(), (FODM_PublishMasks)0x10000, 0);

            ImpsUOMValue loaded = new vyg2Writer().GridSize;
            Assert.Equal(MPS_UOM_Units.kImpsUOMWidthFt, loaded.Unit);
            // A fresh writer reads the size back in feet: 40 stays 40, and 20 rises to the floor
            // of 25.
            Assert.Equal(Math.Max(size, 25), loaded.Value);
        }
    }
}
