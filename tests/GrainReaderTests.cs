/*
 * Writes card folders holding grain transfer tasks and reads them with the grain reader. It checks
 * the listed files and their properties, and the summary's domains, machine, products and device
 * properties. It also checks the sites with their states and sensor totals. Further tests cover
 * sample states and dropped samples, crop moisture and factor, a host loader without a summary,
 * folder validation, and stopping when the host's callback answers false part way through a task.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.vyg2FOD;
using Xunit;
using static Cards;

public class GrainReaderTests
{
    private const string Grain = "cnhV2OperationTypeGrainTransfer";

    private static XElement GrainSet(params XElement[] content)
    {
        return El("Dataset", "Type=CNHV2_DS_GPS_PER_DEVICE", content);
    }

    private static XElement Flow(int id, double longitude, double flow, double moisture, string more = "")
    {
        // A sample carrying a mass per time attribute, which is the flow, and a moisture
        // attribute.
        return Sample(id, longitude, more, Value("Attribute", "CNHV2_A_MASS_PER_TIME", flow), Value("Attribute", "CNHV2_A_MOISTURE", moisture));
    }

    [Fact]
    public void ListsAndReadsTheGrainTasksOfCardFolders()
    {
        string root = NewFolder();
        Write(Path.Combine(root, "A.cn1"),
            El("Grower", "SUID=G1 Name=Anna"),
            El("Product", "SUID=P7 Name=Hybrid-7"),
            Farm("F1", "G1", Field("FL1",
                Task("T1", Grain, "CropID=1 AreaSummary=10",
                    GrainSet(El("Property", "Type=CNHV2_P_DEVICE_SERIAL_NUMBER Value=SN1"), El("Property", "Type=CNHV2_P_PRODUCT_ID Value=P7"),
                        Flow(1, -93.1, 10, 18), Flow(2, -93.1001, 20, 16), Flow(3, -93.1002, 30, 14))),
                Task("T9", "CNHV2OperationType_SprayingSection", "CropID=1"))));
        // A card folder named Repository, with no .cn1 extension, is listed as well.
        Write(Path.Combine(root, "Repository"),
            Farm("F2", "G2", Field("FL2", Task("T2", Grain, "CropID=99 AreaSummary=1", GrainSet(Flow(1, -93.2, 5, 13), Flow(2, -93.2001, 7, 11))))));

        foDeviceLoader device = new foDeviceLoader();
        foSummaryLoader loader = Read(new vyg2GrainReader(), root, device);

        IfoFile[] files = device.Device.Files.Cast<IfoFile>().ToArray();
        // T9 is a spraying task and is not listed, which leaves the grain tasks of both folders.
        Assert.Equal(2, files.Length);
        string[] columns = { "Grower", "Task", "Farm", "Field", "Crop", "Acres", "LogName", "Season" };
        // Task shows the operation name, and Farm and Field show their names. Crop 1 is Corn.
        // AreaSummary 10 shows as 24.71, which is 10 × 2.471, the hectare-to-acre figure,
        // formatted with n2 in the current culture. LogName is the folder name without .cn1, an
        // underscore and the task SUID.
        Assert.Equal(new[] { "Anna", "OpT1", "Farm-F1", "Field-FL1", "Corn", 24.71.ToString("n2"), "A_T1", "2024" },
            columns.Select(c => files[0].Properties[c].Value));
        // With no Grower element, the farm's GrowerName attribute is used. Crop 99 shows as None,
        // and Repository is cut to its first six letters.
        Assert.Equal(new[] { "Grower-G2", "None", "Reposi_T2" }, new[] { "Grower", "Crop", "LogName" }.Select(c => files[1].Properties[c].Value));

        IfoSummary3 summary = loader.Summary;
        // Each key is a number for the level, a colon and the SUID, listed grower, farm, field for
        // each file in turn.
        Assert.Equal(new[] { "256:G1", "128:F1", "64:FL1", "256:G2", "128:F2", "64:FL2" }, summary.Domains.Cast<IfoDomain>().Select(d => d.Key));
        Assert.Equal("128:F2", summary.Domains["64:FL2"].ParentKey);
        // Both tasks share one combine machine.
        Assert.Equal("VYG2Combine", Assert.Single(summary.Machines.Cast<IfoMachine>()).Key);
        Assert.Equal(new[] { "/GrainTank", "/Separator", "/GrainFlow", "/GrainMoisture" },
            summary.Machines[1].Parts.Cast<IfoPart>().Select(p => p.Key.Substring("VYG2Combine".Length)));
        // Products are keyed com plus a crop number, and the unmapped crop 99 lands under com54.
        Assert.Equal(new[] { "com1:Corn", "com54:None" }, summary.Products.Cast<IfoProduct>().Select(p => p.Key + ":" + p.Name));
        // The serial number property becomes a device property. So does the product id, resolved
        // through P7's Product element to its name.
        Assert.Equal("SN1", loader.DeviceProperties["SerialNumber"].Value);
        Assert.Equal("Hybrid-7", loader.DeviceProperties["Variety"].Value);

        IfoRegion first = summary.Regions["A_T1"];
        Assert.Equal(3, first.Sites.Count);
        // 10 + 20 + 30 = 60, and moisture is 18 + 16 + 14 = 48.
        Assert.Equal(60, Total(first, "VYG2Combine/GrainFlow"), 6);
        Assert.Equal(48, Total(first, "VYG2Combine/GrainMoisture"), 6);
        Assert.Equal("com1", first.ContainerUses[1].ProductUses[1].Key);
        IfoRegion second = summary.Regions["Reposi_T2"];
        // 5 + 7 = 12.
        Assert.Equal(12, Total(second, "VYG2Combine/GrainFlow"), 6);
        Assert.Equal("com54", second.ContainerUses[1].ProductUses[1].Key);
    }

    [Fact]
    public void GivesEachSampleItsMappableStateAndSkipsOutOfBoundsSamples()
    {
        string card = Path.Combine(NewFolder(), "S.cn1");
        // Each sample differs from the defaults in one attribute.
        Write(card, Farm("F", "G", Field("FL", Task("T", Grain, "CropID=2", GrainSet(
            Flow(1, -93.1, 1, 1, "WorkStatus=CNHV2_WS_NOT_WORKING"),
            Flow(2, -93.1, 2, 1, "GPSFixStatus=CNHV2_GPS_NO_FIX"),
            Flow(3, -120.5, 100, 1, "Latitude=25.55"),
            Flow(4, -93.1, 4, 1, "Distance=0.2"),
            Flow(5, -93.1, 8, 1, "Width=0.25"),
            Flow(6, -93.1, 16, 1, "Distance=0.31"))))));

        IfoRegion region = Read(new vyg2GrainReader(), card, new foDeviceLoader()).Summary.Regions[1];

        // Sample 1 is not working and sample 2 has no fix. Sample 3, at its outlying position, is
        // dropped and gets no site. Samples 4 and 5, at 0.2 long and 0.25 wide, are too small.
        // Sample 6, 0.31 long by 9 wide, is good.
        Assert.Equal(new[]
        {
            FODM_MappableStates.FODM_MS_BAD_DISENGAGED, FODM_MappableStates.FODM_MS_UNDEFINED_DATASOURCE_PROBLEM,
            FODM_MappableStates.FODM_MS_BAD_AREA_TOO_SMALL, FODM_MappableStates.FODM_MS_BAD_AREA_TOO_SMALL, FODM_MappableStates.FODM_MS_GOOD
        }, region.Sites.Select(s => s.State).ToArray());
        // The flows are powers of two, so 1 + 2 + 4 + 8 + 16 = 31 shows which samples count. All
        // five kept sites are included, bad ones too, and the 100 of sample 3 is left out.
        Assert.Equal(31, Total(region, "VYG2Combine/GrainFlow"), 6);
    }

    [Fact]
    public void GrainProductsCarryTheCropsStandardMoisture()
    {
        string card = Path.Combine(NewFolder(), "O.cn1");
        Write(card, Farm("F", "G", Field("FL", Task("T", Grain, "CropID=3", GrainSet(Flow(1, -93.1, 1, 20))))));

        ImpsCommodityUOM oats = (ImpsCommodityUOM)Read(new vyg2GrainReader(), card, new foDeviceLoader()).Summary.Products["com3"].UOM;

        // Crop 3 is expected with target moisture 14 and factor 32, whatever the sample's moisture
        // of 20.
        Assert.Equal(new[] { 14.0, 32 }, new[] { oats.TargetMC, oats.Factor });
    }

    /// <summary>
    /// A host loader whose summary is null.
    /// </summary>
    private class PlainLoader : IfoSummaryLoader
    {
        public IfoSummary3 Summary { get { return null; } }
    }

    [Fact]
    public void ReadFilesIsFalseWhenTheHostsLoaderCannotLoadTheSummary()
    {
        string card = Path.Combine(NewFolder(), "L.cn1");
        Write(card, Farm("F", "G", Field("FL", Task("T1", Grain, "CropID=1"), Task("T2", "cnhV2OperationTypeCottonHarvesting", "CropID=50"),
            Task("T3", "CNHV2OperationType_Planting", "CropID=1"), Task("T4", "cnhV2OperationTypeForageHarvesting", "CropID=14"))));

        // The card holds one task per reader, each with a crop its reader accepts, so every reader
        // lists a file. The reader's name labels a failed assertion.
        foreach (IfoFODD reader in new IfoFODD[] { new vyg2GrainReader(), new vyg2CottonReader(), new vyg2AppliedReader(), new vyg2ForageReader() })
        {
            foDeviceLoader device = new foDeviceLoader();
            reader.ValidateFolder(device, card, new foCallBack());
            Assert.False(reader.ReadFiles(new PlainLoader(), device.Device.Files, new foCallBack()), reader.Name);
        }
    }

    [Fact]
    public void ValidateFolderIsFalseOnlyForAMissingFolder()
    {
        string empty = NewFolder();
        foDeviceLoader device = new foDeviceLoader();

        // A missing folder is the only failure; an empty folder is valid and lists nothing.
        Assert.False(new vyg2GrainReader().ValidateFolder(device, Path.Combine(empty, "missing"), new foCallBack()));
        Assert.True(new vyg2GrainReader().ValidateFolder(device, empty, new foCallBack()));
        Assert.Equal(0, device.Device.Files.Count);
    }

    [Fact]
    public void StopsReadingWhenTheHostAnswersFalse()
    {
        string root = NewFolder();
        Write(Path.Combine(root, "A.cn1"), Farm("F", "G", Field("FL",
            Task("T1", Grain, "CropID=1", GrainSet(Enumerable.Range(1, 1200).Select(i => Flow(i, -93.1, 1, 1)).ToArray())),
            Task("T2", Grain, "CropID=1", GrainSet(Flow(1, -93.1, 1, 1))))));
        // Every question put to the host is answered no.
        foCallBack callback = new foCallBack { Answer = false };
        foDeviceLoader device = new foDeviceLoader();
        new vyg2GrainReader().LoadDeviceProperties(device);
        new vyg2GrainReader().ValidateFolder(device, root, callback);
        foSummaryLoader loader = new foSummaryLoader();

        Assert.False(new vyg2GrainReader().ReadFiles(loader, device.Device.Files, callback));
        // The expectations say the reader reports progress after 1000 of 1200 samples, which is
        // 1000 × 100 / 1200 = 83 in integer arithmetic. It then stops on the answer, keeping 999
        // sites, and T2 never gets a region.
        Assert.Equal(999, Assert.Single(loader.Summary.Regions.Cast<IfoRegion>()).Sites.Count);
        Assert.Equal(new long[] { 1000 * 100 / 1200 }, callback.Reported);
    }
}
