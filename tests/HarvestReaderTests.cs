/*
 * Reads cotton picking and forage harvesting tasks from freshly written cards through their
 * readers. It checks the listed files, the single machine and its parts, the crop products and
 * their units, and the per-site totals and states. Grain transfer tasks on the same cards are left
 * out of both readers' file lists.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.vyg2FOD;
using Xunit;
using static Cards;

public class HarvestReaderTests
{
    private static XElement Weighed(int id, double longitude, double weight, string more = "")
    {
        return Sample(id, longitude, more, Value("Attribute", "CNHV2_A_WEIGHT", weight));
    }

    [Fact]
    public void ReadsTheCottonHarvestingTasks()
    {
        string card = Path.Combine(NewFolder(), "C.cn1");
        Write(card, Farm("F", "G", Field("FL",
            Task("T1", "cnhV2OperationTypeCottonHarvesting", "CropID=50", El("Dataset", "Type=CNHV2_DS_PICKER_PER_DEVICE",
                Value("Property", "CNHV2_P_YIELD", 480), Value("Property", "CNHV2_P_TURNOUT_NO_BURR_REMOVER", 35),
                Weighed(1, -90.1, 3), Weighed(2, -90.1, 5), Weighed(3, -120.45, 500, "Latitude=25.52"))),
            Task("T2", "cnhV2OperationTypeCottonHarvesting", "CropID=54", El("Dataset", "Type=CNHV2_DS_PICKER_PER_DEVICE",
                Weighed(1, -90.2, 2, "WorkStatus=CNHV2_WS_NOT_WORKING"))),
            Task("T3", "cnhV2OperationTypeGrainTransfer", "CropID=1"))));
        foDeviceLoader device = new foDeviceLoader();

        IfoSummary3 summary = Read(new vyg2CottonReader(), card, device).Summary;

        Assert.Equal(new[] { "C_T1", "C_T2" }, device.Device.Files.Cast<IfoFile>().Select(f => f.Key));
        // The dataset has no product id property, so there is no variety.
        Assert.Null(device.DeviceProperties["Variety"]);
        IfoMachine machine = Assert.Single(summary.Machines.Cast<IfoMachine>());
        Assert.Equal(new[] { "Basket", "Picker", "CottonFlow", "Turnout" }, machine.Parts.Cast<IfoPart>().Select(p => p.Name));
        ImpsCommodityUOM given = (ImpsCommodityUOM)summary.Products["com50"].UOM;
        ImpsCommodityUOM missing = (ImpsCommodityUOM)summary.Products["com54"].UOM;
        // Crop 50 takes the dataset's yield of 480 as its factor, in pounds. Crop 54 has no yield
        // and gets factor 1, in bushels. Both count as turnout.
        Assert.Equal(new[] { 480.0, 1 }, new[] { given.Factor, missing.Factor });
        Assert.Equal(new[] { MPS_UOM_Units.kImpsUOMMassLb, MPS_UOM_Units.kImpsUOMVolumeBu }, new[] { given.Unit2, missing.Unit2 });
        Assert.True(given.CalcAsTurnout && missing.CalcAsTurnout);
        Assert.Equal("Cotton", summary.Products["com54"].Name);

        IfoRegion first = summary.Regions["C_T1"];
        Assert.Equal(2, first.Sites.Count);
        // Sample 3 is dropped, so the flow is 3 + 5 = 8. Each of the two sites carries the
        // dataset's turnout, giving 35 × 2 = 70.
        Assert.Equal(8, Total(first, "VYG2Picker/CottonFlow"), 6);
        Assert.Equal(70, Total(first, "VYG2Picker/Turnout"), 6);
        Assert.Equal(FODM_MappableStates.FODM_MS_BAD_DISENGAGED, Assert.Single(summary.Regions["C_T2"].Sites).State);
    }

    private static XElement Chopped(int id, double longitude, double pounds, double moisture, string more = "")
    {
        // Both attributes go in as given, with the pounds figure as the mass per time.
        return Sample(id, longitude, more, Value("Attribute", "CNHV2_A_MASS_PER_TIME", pounds), Value("Attribute", "CNHV2_A_MOISTURE", moisture));
    }

    [Fact]
    public void ReadsTheForageHarvestingTasks()
    {
        string card = Path.Combine(NewFolder(), "H.cn1");
        Write(card, Farm("F", "G", Field("FL",
            Task("T1", "cnhV2OperationTypeForageHarvesting", "CropID=14", El("Dataset", "Type=CNHV2_DS_FORAGE_HARVESTER_PER_DEVICE",
                Chopped(1, -89.1, 4000, 65), Chopped(2, -89.1, 2000, 55), Chopped(3, -120.5, 9000, 1, "Latitude=25.55"))),
            Task("T2", "cnhV2OperationTypeForageHarvesting", "CropID=60", El("Dataset", "Type=CNHV2_DS_FORAGE_HARVESTER_PER_DEVICE",
                Chopped(1, -89.2, 1000, 60, "GPSFixStatus=CNHV2_GPS_NO_FIX"))),
            Task("T3", "cnhV2OperationTypeGrainTransfer", "CropID=1"))));
        foDeviceLoader device = new foDeviceLoader();

        IfoSummary3 summary = Read(new vyg2ForageReader(), card, device).Summary;

        Assert.Equal(new[] { "H_T1", "H_T2" }, device.Device.Files.Cast<IfoFile>().Select(f => f.Key));
        IfoMachine machine = Assert.Single(summary.Machines.Cast<IfoMachine>());
        Assert.Equal(new[] { "Hopper", "Chopper", "CropFlow", "Moisture" }, machine.Parts.Cast<IfoPart>().Select(p => p.Name));
        // Crop 14 is Maize, and crop 60 is expected under com54, which this reader names Forage.
        Assert.Equal(new[] { "com14:Maize", "com54:Forage" }, summary.Products.Cast<IfoProduct>().Select(p => p.Key + ":" + p.Name));

        IfoRegion first = summary.Regions["H_T1"];
        Assert.Equal(2, first.Sites.Count);
        // 4000 + 2000 = 6000, and the expected 3 is that divided by 2000. Moisture is 65 + 55 =
        // 120.
        Assert.Equal(3, Total(first, "VYG2ForageHarvester/CropFlow"), 6);
        Assert.Equal(120, Total(first, "VYG2ForageHarvester/Moisture"), 6);
        Assert.Equal("com54", summary.Regions["H_T2"].ContainerUses[1].ProductUses[1].Key);
        Assert.Equal(FODM_MappableStates.FODM_MS_UNDEFINED_DATASOURCE_PROBLEM, Assert.Single(summary.Regions["H_T2"].Sites).State);
    }
}
