/*
 * Builds small card folders holding planting and spreading tasks, reads them with the applied
 * reader as the host would, and checks the machines, parts, products, regions and per-sensor
 * totals it produces. The helpers nest sections and subsections inside samples and datasets before
 * handing them to the shared card writer. Two tests open a written card directly to step the
 * channel set and look up its sections. Two build a machine from a channel set through the factory
 * and check which parts it gets.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CNHVoyager2;
using TorraNor.COM.FODM;
using TorraNor.FODDs.vyg2FOD;
using Xunit;
using static Cards;

public class AppliedTests
{
    /// <summary>
    /// Appends the section width and lateral offset properties after any nested children, so a
    /// section's subsections come before its own properties in the element.
    /// </summary>
    private static XElement Width(string element, double inches, double yOffset, params XElement[] more)
    {
        return El(element, "", more.Concat(new[]
        {
            Value("Property", "CNHV2Property_SectionWidth", inches), Value("Property", "CNHV2Property_SectionYOffset", yOffset)
        }).ToArray());
    }

    /// <summary>Two sections of 240 in, at -240 in and 0 in, of two subsections each.</summary>
    private static XElement RateSample(int id, double longitude, string rate, string more = "", params XElement[] firstSection)
    {
        // The extra firstSection children go into the first section only, ahead of its
        // subsections, and the second section never gets any. This lets a test give one section
        // its own rate or state while the other has none.
        return Sample(id, longitude, more, El("Attribute", "Type=CNHV2_A_APPLICATION_RATE Value=" + rate),
            Width("Section", 240, -240, firstSection.Concat(new[] { Width("SubSection", 120, -240), Width("SubSection", 120, -120) }).ToArray()),
            Width("Section", 240, 0, Width("SubSection", 120, 0), Width("SubSection", 120, 120)));
    }

    private static XElement RateSet(string more, params XElement[] content)
    {
        // An empty more yields a Property element with no attributes, since El adds nothing for an
        // empty attribute string.
        return El("Dataset", "Type=CNHV2DatasetType_ApplicationRateDef", content.Concat(new[] { El("Property", more) }).ToArray());
    }

    private const string Planting = "CNHV2OperationType_Planting";
    private const string Area = "AreaSummary=2 InWorkDistance=1000 InWorkSampleCount=3 ImplementName=Planter CropID=1";

    [Fact]
    public void ReadsTheApplicationTasksAsApplied()
    {
        string card = Path.Combine(NewFolder(), "P.cn1");
        Write(card,
            El("Product", "SUID=P1 Name=Seed Form=CNHV2_PF_DRY_POWDER Usage=CNHV2_PU_SEED"),
            El("Product", "SUID=P2 Name=UAN Form=CNHV2_PF_LIQUID Usage=CNHV2_PU_FERTILIZER"),
            Farm("F", "G", Field("FL",
                Task("T1", Planting, Area,
                    RateSet("Type=CNHV2_P_PRODUCT_ID Value=P1", RateSample(1, -93, "100"), RateSample(2, -93, "110"), RateSample(3, -93, "n/a")),
                    RateSet("Type=CNHV2_P_PRODUCT_ID Value=P2", RateSample(1, -93, "5"), RateSample(2, -93, "6"))),
                Task("T2", "CNHV2OperationType_Spreading", Area,
                    El("Dataset", "Type=CNHV2DatasetType_SiteVerificationDef",
                        El("Property", "Type=CNHV2_P_PRODUCT_NAME Value=Potash"), El("Property", "Type=CNHV2_P_PRODUCT_STATE Value=1"),
                        El("Property", "Type=CNHV2_P_PRODUCT_USAGE Value=1"),
                        RateSample(1, -93, "200"), RateSample(2, -93, "201"), RateSample(3, -93, "202", "WorkStatus=CNHV2_WS_NOT_WORKING"))),
                Task("T3", "cnhV2OperationTypeGrainTransfer", "CropID=1"))));
        foDeviceLoader device = new foDeviceLoader();

        IfoSummary3 summary = Read(new vyg2AppliedReader(), card, device).Summary;

        // Only the planting and spreading tasks are listed, and the grain transfer task T3 is left
        // out by this reader. Each key is the card name without .cn1, an underscore and the task
        // SUID.
        Assert.Equal(new[] { "P_T1", "P_T2" }, device.Device.Files.Cast<IfoFile>().Select(f => f.Key));
        // Collections are indexed from 1: machine 1 comes from T1 and machine 2 from T2.
        IfoMachine planter = summary.Machines[1];
        // Two sections of 240 in each give 480 in.
        Assert.Equal(480, planter.MaxWidth.Value, 6);
        IfoComponent[] components = planter.Parts.OfType<IfoComponent>().ToArray();
        // Component widths and offsets come out at one twelfth of the inch figures, so they are in
        // feet. The whole applicator is 480 in = 40, centred at 0. Section 1 spans -240..0 in, so
        // its centre is -120 in = -10. Its subsections centre at -180 and -60 in, which is 60 in
        // either side of the section centre, hence -5 and 5.
        Assert.Equal(new[] { "/Applicator 40 0", "/SecApplicator_0:1 20 -10", "/SubSecApp11.1 10 -5", "/SubSecApp11.2 10 5", "/SecApplicator_0:2 20 10" },
            components.Take(5).Select(c => c.Key.Substring(planter.Key.Length) + " " + c.Width + " " + c.LateralOffset));
        Assert.Contains(components, c => c.Key == planter.Key + "/Seeding");
        IfoProduct seed = Assert.Single(summary.Products.Cast<IfoProduct>().Where(p => p.Name == "Seed"));
        // The dry powder seed product of P1 comes out as a mass crop product, and the machine also
        // gets the /Seeding part.
        Assert.Equal(FODM_ProductForms.FODM_PF_MASS + " " + FODM_ProductTypes.FODM_PT_CROP, seed.ProductForm + " " + seed.ProductType);
        IfoRegion planted = summary.Regions["P_T1"];
        // The first hopper carries P1, named by the first rate set's product id property.
        Assert.Equal("P1", planted.ContainerUses[planter.Key + "/AppHopper_0:1"].ProductUses[1].Key);
        // There are three sites, the length of the longer rate set. Its n/a rate at sample 3 adds
        // nothing, so both sensors below sum 100 + 110 = 210.
        Assert.Equal(3, planted.Sites.Count);
        Assert.Equal(210, Total(planted, planter.Key + "/ProductRate0"), 6);
        // Section 2 has no rate of its own, so its seed rate repeats the sample rate.
        Assert.Equal(210, Total(planted, planter.Key + "/SeedRate_0:2"), 6);

        IfoMachine spreader = summary.Machines[2];
        // Each of the two sections gets a dry box, a spinner and a fertilizer rate, and the parts
        // are grouped by kind.
        Assert.Equal(new[] { "/DryBox1", "/DryBox2", "/Spinner1", "/Spinner2", "/FertilizerRate1", "/FertilizerRate2" },
            spreader.Parts.Cast<IfoPart>().Select(p => p.Key.Substring(spreader.Key.Length)));
        IfoRegion spread = summary.Regions["P_T2"];
        // 200 + 201 + 202 = 603: the not-working sample 3 still contributes its rate, but only
        // samples 1 and 2 count as good.
        Assert.Equal(603, Total(spread, spreader.Key + "/FertilizerRate2"), 6);
        Assert.Equal(2, spread.Sites.Count(s => s.State == FODM_MappableStates.FODM_MS_GOOD));
        // The product name comes from the site verification dataset's product name property; no
        // Product element lies behind it.
        Assert.All(spread.ContainerUses.Cast<IfoContainerUse>(), c => Assert.Equal("Potash", c.ProductUses[1].Name));
    }

    /// <summary>
    /// Writes a card with one planting task holding the given datasets and opens it with the card
    /// library rather than a reader. Returns that single task from the 1-based collections.
    /// </summary>
    private static ICNHV2Task OpenTask(params XElement[] datasets)
    {
        string card = Path.Combine(NewFolder(), "X.cn1");
        Write(card, Farm("F", "G", Field("FL", Task("T", Planting, Area, datasets))));
        CNHV2Card opened = new CNHV2Card();
        opened.OpenCard(card);
        return opened.FarmCollection[1].FieldCollection[1].TaskCollection[1];
    }

    [Fact]
    public void ChannelSetStepsUntilTheLongestDataSetRunsOut()
    {
        // Dataset 1 has one not-working sample at -93.1. Dataset 2 has three, at -93.2, -93.3 and
        // -93.4, and the last is not working.
        ChannelSet set = new ChannelSet(OpenTask(
            RateSet("", RateSample(1, -93.1, "1", "WorkStatus=CNHV2_WS_NOT_WORKING")),
            RateSet("", RateSample(1, -93.2, "1"), RateSample(2, -93.3, "1"), RateSample(3, -93.4, "1", "WorkStatus=CNHV2_WS_NOT_WORKING"))));

        // The record count is that of the longest dataset.
        Assert.Equal(3, set.RecordCount);
        // Each step returns how many channels still have a sample. Position is taken from the
        // first channel that has one. The step counts as engaged although channel 0 is not
        // working, because channel 1 is.
        Assert.Equal(2, set.Increment());
        Assert.Equal(-93.1, set.Longitude);
        Assert.True(set.Engaged);
        Assert.Equal(1, set.Increment());
        // Channel 0 has run out, so position now comes from dataset 2's second sample.
        Assert.Null(set[0].Sample);
        Assert.Equal(-93.3, set.Longitude);
        Assert.Equal(1, set.Increment());
        // Only the not-working sample at -93.4 remains.
        Assert.False(set.Engaged);
        // The step returns zero once every dataset is exhausted.
        Assert.Equal(0, set.Increment());
    }

    [Fact]
    public void XRefReadsRateAndStateOfItsSectionOrTheLevelAbove()
    {
        // Sample 1 has rate 100, and only its first section has its own rate of 150 and work
        // status 0. Sample 2's rate is n/a.
        ChannelSet set = new ChannelSet(OpenTask(RateSet("",
            RateSample(1, -93, "100", "", Value("Property", "CNHV2Property_SectionAppRate", 150), Value("Property", "CNHV2Property_SectionWorkStatus", 0)),
            RateSample(2, -93, "n/a"))));
        Channel channel = set[0];
        set.Increment();

        // The whole channel reads 100, and section 1 reads its own 150. Subsection 2 of section 1
        // has no values, so it falls back to 150. Section 2 has none either and falls back to the
        // sample's 100. Engaged follows the same path, and status 0 disengages section 1 and its
        // subsection.
        Assert.Equal(new[] { 100.0, 150, 150, 100 }, new[] { new XRef(channel), new XRef(channel, 1), new XRef(channel, 1, 2), new XRef(channel, 2) }.Select(x => x.AppRate));
        Assert.Equal(new[] { true, false, false, true }, new[] { new XRef(channel), new XRef(channel, 1), new XRef(channel, 1, 2), new XRef(channel, 2) }.Select(x => x.Engaged));
        set.Increment();
        // At sample 2, section 2 falls back to the n/a rate, which fails to parse as a number.
        Assert.Throws<FormatException>(() => new XRef(channel, 2).AppRate);
    }

    [Theory]
    [InlineData(5, "/Seeding", "/Applicator")]
    [InlineData(1, "/Applicator", "/Seeding")]
    public void ProductFormChoosesTheSeedingOrTheApplicatorPath(int form, string built, string notBuilt)
    {
        // A product form property of 5 builds the seeding path and 1 the applicator path. Each
        // case also checks that the other path is absent.
        foSummaryLoader loader = new foSummaryLoader();
        IfoMachine machine = Factory.GetMachine(loader, new ChannelSet(OpenTask(RateSet("Type=CNHV2Property_ProductForm Value=" + form, RateSample(1, -93, "1")))));

        string[] keys = machine.Parts.Cast<IfoPart>().Select(p => p.Key.Substring(machine.Key.Length)).ToArray();
        Assert.Contains(built, keys);
        Assert.DoesNotContain(notBuilt, keys);
    }

    [Fact]
    public void SiteVerificationSplitsTheWidthIntoTwoHalves()
    {
        foSummaryLoader loader = new foSummaryLoader();
        // Width=240 comes after the sample's default Width=9 and replaces it, since El sets
        // attributes in order.
        IfoMachine machine = Factory.GetMachine(loader, new ChannelSet(OpenTask(
            El("Dataset", "Type=CNHV2DatasetType_SiteVerificationDef", Sample(1, -93, "Width=240")))));

        // The 240 in width gives 20 for the whole part. Its two halves are 10 each, centred 60 in
        // = 5 either side.
        Assert.Equal(new[] { "/Seeding 20 0", "/LeftSeeding 10 -5", "/RightSeeding 10 5" },
            machine.Parts.OfType<IfoComponent>().Select(c => c.Key.Substring(machine.Key.Length) + " " + c.Width + " " + c.LateralOffset));
    }
}
