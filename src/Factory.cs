/*
 * Builds the machine, product and domain entries of a summary loader from task data. The fixed
 * harvesting machines are created once under constant keys and read back on later calls.
 * GetMachine instead gives each task a new machine: it first measures the lateral and inline
 * extent of all data sets, then walks the channels and hands each site-verification or
 * application-rate channel to a builder that adds containers, components and rate sensors beneath
 * it. Section and subsection offsets are converted from the inch unit into the caller's unit and
 * made relative to their parents. Products and domains are looked up by key and created only when
 * missing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;


using CNHVoyager2;

using TorraNor.COM.FODM;
using TorraNor.COM.UOM;

namespace TorraNor.FODDs.vyg2FOD
{
    /// <summary>
    /// Keeps no state of its own; every builder writes into the loader it is given and takes its
    /// units from Globals.Instance.UOM.
    /// </summary>
    static class Factory
    {
        //**********************************************************************
        internal static IfoMachine GetHarvester(IfoSummaryLoader3 loader)
        {
            IfoMachine machine;
            IfoContainer container;
            IfoComponent header;
            IfoSensor sensor;

            // Uses a constant key, so when AddMachine returns null the else branch reads whatever
            // the summary already holds under that same key.
            machine = loader.AddMachine("VYG2Combine", "VYG2 Combine", "VYG2 Combine", true);
            if (machine != null)
            {
                // The grain tank is measured in bushels and is passed below as the container of
                // the flow sensor only; the moisture sensor gets no container.
                container = loader.AddContainer(machine, "/GrainTank", "GrainTank", "GrainTank",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMValue));
                // Following the argument order of the other AddComponent calls (lateral offset,
                // width, inline offset), the separator has zero lateral offset and zero width and
                // sits -5 inline, in the inch width unit.
                header = loader.AddComponent(machine, "/Separator", "Separator", "Combine separator",
                    Globals.Instance.UOM.GetUOM(MPS_UOM_Units.kImpsUOMWidthIn, MPS_UOM_Units.kImpsUOMValue), 0, 0, -5, 0, FODM_SourceModes.kFODMHeaderInline, FODM_SourceModes.kFODMHeaderInline);
                // Both sensors hang off the separator component, not the machine; only this flow
                // sensor names the tank, which ties its readings to that container.
                sensor = loader.AddSensor(header, "/GrainFlow", "Grain Flow", "Mass Flow Rate", "GrainFlow",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeBu2), false, true, null, container);
                sensor = loader.AddSensor(header, "/GrainMoisture", "Moisture", "Moisture sensor", "GrainMoisture",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMRatio, MPS_UOM_Units.kImpsUOMValue), false, true);
               
                
                return machine;
            }
            else
            {
                // Reached only when AddMachine returned null; the key must match the one used in
                // the AddMachine call above.
                machine = loader.Summary.Machines["VYG2Combine"];
                return machine;
            }
        }

        internal static IfoMachine GetPicker(IfoSummaryLoader3 loader)
        {
            IfoMachine machine;
            IfoContainer container;
            IfoComponent header;
            IfoSensor sensor;

            // Same build-or-read-back pattern as the combine, with its own constant key for the
            // picker.
            machine = loader.AddMachine("VYG2Picker", "VYG2 Picker", "VYG2 Picker", true);
            if (machine != null)
            {
                // The basket plays the grain tank's part and is later handed to the cotton flow
                // sensor as its container.
                container = loader.AddContainer(machine, "/Basket", "Basket", "Basket",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMValue));
                header = loader.AddComponent(machine, "/Picker", "Picker", "Picker",
                    Globals.Instance.UOM.GetUOM(MPS_UOM_Units.kImpsUOMWidthIn, MPS_UOM_Units.kImpsUOMValue), 0, 0, -5, 0, FODM_SourceModes.kFODMHeaderInline, FODM_SourceModes.kFODMHeaderInline);
                // The flow sensor is bound to the basket; the turnout sensor added next has no
                // container.
                sensor = loader.AddSensor(header, "/CottonFlow", "CottonFlow", "Mass Flow Rate", "CottonFlow",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeBu2), false, true, null, container);
                sensor = loader.AddSensor(header, "/Turnout", "Turnout", "Turnout sensor", "Turnout",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMRatio, MPS_UOM_Units.kImpsUOMValue), false, true);
               
                return machine;
            }
            else
            {
                // Reads the machine already stored under the picker key when AddMachine returned
                // null.
                machine = loader.Summary.Machines["VYG2Picker"];
                return machine;
            }
        }

        internal static IfoMachine GetForageHarvester(IfoSummaryLoader3 loader)
        {
            IfoMachine machine;
            IfoContainer container;
            IfoComponent header;
            IfoSensor sensor;

            // Same pattern again under the forage harvester key.
            machine = loader.AddMachine("VYG2ForageHarvester", "VYG2 Forage Harvester", "VYG2 Forage Harvester", true);
            if (machine != null)
            {
                // The hopper is the container bound to the crop flow sensor below.
                container = loader.AddContainer(machine, "/Hopper", "Hopper", "Hopper",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMValue));
                header = loader.AddComponent(machine, "/Chopper", "Chopper", "Chopper",
                    Globals.Instance.UOM.GetUOM(MPS_UOM_Units.kImpsUOMWidthIn, MPS_UOM_Units.kImpsUOMValue), 0, 0, -5, 0, FODM_SourceModes.kFODMHeaderInline, FODM_SourceModes.kFODMHeaderInline);
                sensor = loader.AddSensor(header, "/CropFlow", "CropFlow", "Mass Flow Rate", "CropFlow",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeBu2), false, true, null, container);
                sensor = loader.AddSensor(header, "/Moisture", "Moisture", "Moisture sensor", "Moisture",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMRatio, MPS_UOM_Units.kImpsUOMValue), false, true);
               
                return machine;
            }
            else
            {
                // Reads the machine already stored under the forage harvester key when AddMachine
                // returned null.
                machine = loader.Summary.Machines["VYG2ForageHarvester"];
                return machine;
            }
        }

        internal static IfoMachine GetMachine(IfoSummaryLoader3 loader, ChannelSet silos)
        {
            // Every offset and width computed for this machine and its components ends up in this
            // foot width unit.
            ImpsUOM offUOM = Globals.Instance.UOM.GetUOM2(MPS_UOM_Units.kImpsUOMWidthFt);
            // Minimum and maximum start at zero, so the measured lateral range always contains the
            // machine centre line; for example a single section from 2 to 8 still gives a range of
            // 0 to 8.
            double minInlineOff = 0;
            double minLatOff = 0;
            double maxLatOff = 0;
            // Returns null when GetMachineLimits finds no area, no in-work distance and no samples
            // at all, so callers must handle a null machine.
            if (!GetMachineLimits(silos.Task, offUOM, ref minInlineOff, ref minLatOff, ref maxLatOff)) return null;
            // Area divided by in-work distance gives the width used for data sets whose sample
            // reports no width; for example 500 over 50 gives 10 in the task's own units.
            double defaultWidth = silos.Task.AreaSummary / silos.Task.InWorkDistance;
            // Example: limits of -12 and 18 give a centre offset of 3 and a width of 30; the
            // centre goes to the application-rate builders and the width to the site-verification
            // builders.
            double latOff = (minLatOff + maxLatOff) / 2;
            double width = maxLatOff - minLatOff;
            // The base machine gets a fresh key each time, so each call adds a separate machine.
            IfoMachine machine = GetBaseMachine(loader, offUOM, silos.Task.ImplementName, minLatOff, maxLatOff, minInlineOff);

            // Counted over every data set of the task, not only over the channels in this set.
            int seedingCount = GetSeedingCount(silos.Task);
            // Site-verification channels and liquid or chopped application-rate channels share the
            // seeding flag, while the other application-rate forms use their own flag; each
            // builder returns the updated flag for the next channel.
            bool seedingHasBeenAdded = false;
            bool appRateHasBeenAdded = false;
            // Channels are visited in set order; data sets of any type other than the two tested
            // below add nothing.
            foreach (Channel silo in silos)
            {
                if (silo.DataSet.Type == CNHV2DatasetType.CNHV2DatasetType_SiteVerificationDef)
                {
                    // The operation type picks the layout: two spinners for spreading, a
                    // bushel-rate drill for check-row planting, and a pound-rate left and right
                    // seeding layout for everything else.
                    if (silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Spreading || silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_SpreadingFeedback)
                        seedingHasBeenAdded = AddSiteVerificationDataSetSpreading(loader, silos, offUOM,
                            width, machine, seedingHasBeenAdded, silo);
                    else if (silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_PlantingCheckRow)
                        seedingHasBeenAdded = AddSiteVerificationDataSetDrill(loader, silos, offUOM,
                            width, machine, seedingCount, seedingHasBeenAdded, silo);
                    else
                        seedingHasBeenAdded = AddSiteVerificationDataSet(loader, silos, offUOM,
                            width, machine, seedingCount, seedingHasBeenAdded, silo);
                    // Skips the application-rate test, since a data set has only one type.
                    continue;
                }
                if (silo.DataSet.Type == CNHV2DatasetType.CNHV2DatasetType_ApplicationRateDef)
                {
                    // Resolves the product form the same way GetForm does: a product on the
                    // channel wins, otherwise the stored form property, otherwise Generic.
                    CNHV2ProductForm form = CNHV2ProductForm.CNHV2ProductForm_Generic;
                    if (silo.Product != null) form = silo.Product.Form;
                    else
                    {
                        CNHV2Property prop = null;
                        if (silo.DataSet.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_ProductForm, ref prop))
                        {
                            // Each listed numeric code maps to the form written beside it; any
                            // other code leaves the form at Generic.
                            switch ((int)prop.Value)
                            {
                                case 5:
                                    form = CNHV2ProductForm.CNHV2ProductForm_Liquid;
                                    break;
                                case 1:
                                    form = CNHV2ProductForm.CNHV2ProductForm_Dry;
                                    break;
                                case 2:
                                    form = CNHV2ProductForm.CNHV2ProductForm_Powder;
                                    break;
                                case 0:
                                    form = CNHV2ProductForm.CNHV2ProductForm_Granular;
                                    break;
                                case 3:
                                    form = CNHV2ProductForm.CNHV2ProductForm_Pellet;
                                    break;
                                case 4:
                                    form = CNHV2ProductForm.CNHV2ProductForm_Chopped;
                                    break;
                                case 65535:
                                    form = CNHV2ProductForm.CNHV2ProductForm_Generic;
                                    break;
                            }
                        }
                    }
                    // Liquid and chopped forms go to the seeding builder under the shared flag;
                    // every other form goes to the applicator builder, which builds only while its
                    // flag is still false.
                    if (form == CNHV2ProductForm.CNHV2ProductForm_Liquid || form == CNHV2ProductForm.CNHV2ProductForm_Chopped)
                        seedingHasBeenAdded = AddAppRateDataSet(loader, silos, offUOM, minInlineOff, defaultWidth,
                            latOff, machine, seedingCount, seedingHasBeenAdded, silo);
                    else
                        appRateHasBeenAdded = AddAppRateDataSetApplicator(loader, silos, offUOM, minInlineOff, defaultWidth,
                            latOff, machine, seedingCount, appRateHasBeenAdded, silo);
                }
            }
            return machine;
        }

        private static bool AddAppRateDataSet(IfoSummaryLoader3 loader, ChannelSet silos, ImpsUOM offUOM, double mchInlineOff, double defaultWidth,
            double mchLatOff, IfoMachine machine, int seedingCount, bool seedingHasBeenAdded, Channel silo)
        {
            // Builds for planting, seeding or check-row tasks when the task has one data set, this
            // data set counts as seeding, or no data set does; because of the final OR, a flag
            // that is already true also passes the test.
            if (((silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Planting ||
            silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Seeding ||
            silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_PlantingCheckRow)
            && (silos.Task.DatasetCollection.Count == 1 || IsSeedingDataSet(silo.DataSet) || seedingCount == 0)) || seedingHasBeenAdded)
            {
                // Start at zero so the location helper can fill them; inline offset starts as a
                // sentinel inside that helper.
                double inlineOff = 0;
                double width = 0;
                double latOff = 0;

                //Get total Width and offsets for the Seeding component
                GetDataSetLocation(defaultWidth, offUOM
                    , silo.DataSet, ref inlineOff, ref width, ref latOff);

                // One container holds all of the per-section hopper containers created below.
                IfoContainer cont = loader.AddContainer(machine, "/Hoppers", "Hoppers", "Hoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));


                // The Seeding component uses the data set's own centre and width, without
                // subtracting the machine offsets that the section and subsection steps subtract.
                IfoComponent header = loader.AddComponent(machine, "/Seeding", "Seeding", "Seeding",
                           offUOM, latOff, width, inlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderHarvest);

                //Roll through all of the Channels.  Create a Section container with rate sensors and add it to the 
                //Seeding component or combine sections if there is more than one.
                for (int i = 0; i < silos.Count; i++)
                {

                    // The loop covers every channel in the set, not only the channel that
                    // triggered the build; that channel only drives the guard and the overall
                    // location.
                    Channel channel = silos[i];
                    // Forms come from GetForm, so a channel product overrides the data set's form
                    // property.
                    CNHV2ProductForm form = GetForm(channel);
                    switch (channel.DataSet.Type)
                    {
                        case CNHV2DatasetType.CNHV2DatasetType_ApplicationRateDef:
                            // Liquid, chopped and pellet channels get no sensors here, even though
                            // liquid and chopped channels are what route to this builder.
                            if (form != CNHV2ProductForm.CNHV2ProductForm_Liquid
                                && form != CNHV2ProductForm.CNHV2ProductForm_Chopped
                                && form != CNHV2ProductForm.CNHV2ProductForm_Pellet)
                            {
                                // Rates are pounds per acre, or ounces per acre for check-row
                                // planting.
                                MPS_UOM_Units rateUnit = MPS_UOM_Units.kImpsUOMMassLb;
                                if (silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_PlantingCheckRow)
                                    rateUnit = MPS_UOM_Units.kImpsUOMMassOz;
                                // One master rate sensor per channel, keyed by channel index, e.g.
                                // "/SeedRate0"; section sensors below are slaves of it.
                                IfoSensor rate = loader.AddSensor(header, "/SeedRate" + i.ToString(), "Seed Rate" + i.ToString(), "Seed Rate " + i.ToString(), "SeedRate",
                                    Globals.Instance.UOM.GetUOMValue(rateUnit, MPS_UOM_Units.kImpsUOMMassAcre),
                                    false, true, null, cont);

                                // Only the first sample is read; the collections here are indexed
                                // from 1, as the loops from 1 to Count show.
                                if (channel.DataSet.DatasetSampleCollection.Count > 0)
                                {
                                    ICNHV2DatasetSample sample = channel.DataSet.DatasetSampleCollection[1];
                                    //Make a IfoContainer for each section
                                    for (int j = 1; j <= sample.SampleSectionCollection.Count; j++)
                                    {
                                        // Sections are numbered from 1, and that number goes into
                                        // the keys and the cross references.
                                        ICNHV2SampleSection section = sample.SampleSectionCollection[j];
                                        double secwidth = 0;
                                        double secinlineOff = 0;
                                        double seclatOff = 0;
                                        // Example: channel 0, section 2 gives "_0:2", so keys such
                                        // as "/Hopper_0:2" stay unique across channels.
                                        string secsuffix = "_" + i.ToString() + ":" + j.ToString();
                                        // Returns the section's lateral centre and width in
                                        // offUOM; its inline offset always comes back as zero.
                                        GetSectionLocation(offUOM, section, ref secinlineOff, ref secwidth, ref seclatOff);
                                        //Reset component location relative to the machine location.
                                        secinlineOff = secinlineOff - inlineOff - mchInlineOff;
                                        // Makes the section relative to the Seeding component and
                                        // the machine; example: section centre -2.5, data set
                                        // centre 1 and machine centre 3 give -2.5 - 1 - 3 = -6.5.
                                        seclatOff = seclatOff - latOff - mchLatOff;

                                        // Each section gets its own container under the shared
                                        // Hoppers container.
                                        IfoContainer secCont = loader.AddContainer(cont, "/Hopper" + secsuffix, "Hopper" + secsuffix, "Hopper" + secsuffix,
                                            Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                                        // The cross reference records the channel and the section
                                        // number so data can be routed back to this container.
                                        secCont.XREF = new XRef(channel, j);

                                        // The section component hangs under the Seeding component,
                                        // placed with the relative offsets just computed.
                                        IfoComponent secHeader = loader.AddComponent(header, "/SecSeeding" + secsuffix, "SecSeeding" + secsuffix, "SecSeeding " + secsuffix,
                                            offUOM, seclatOff, secwidth, secinlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                                        secHeader.XREF = new XRef(channel, j);

                                        // A slave of the channel's master rate sensor, writing
                                        // into the section's own container.
                                        IfoSensor secRate = loader.AddSlaveSensor(secHeader, "/SeedRate" + secsuffix, "Seed Rate" + secsuffix, "Seed Rate " + secsuffix,
                                            rate, secCont);
                                        secRate.XREF = new XRef(channel, j);

                                        //Make subsection machines
                                        for (int k = 1; k <= section.SampleSubSectionCollection.Count; k++)
                                        {
                                            // Example: channel 0, section 2, subsection 3 gives
                                            // "_0:2.3".
                                            string suffix = secsuffix + "." + k.ToString();
                                            ICNHV2SampleSubSection subSection = section.SampleSubSectionCollection[k];
                                            double subwidth = 0;
                                            double subinlineOff = 0;
                                            double sublatOff = 0;

                                            // Like the section helper, gives the subsection centre
                                            // and width in offUOM and a zero inline offset.
                                            GetSubSectionLocation(offUOM, subSection, ref subinlineOff, ref subwidth, ref sublatOff);
                                            //Reset component location relative to the machine location.
                                            sublatOff = sublatOff - seclatOff - latOff - mchLatOff;
                                            // The subsection offset is taken relative to the
                                            // section, the Seeding component and the machine in
                                            // turn; example: centre -8, section -6.5, data set 1
                                            // and machine 3 give -8 + 6.5 - 1 - 3 = -5.5.
                                            subinlineOff = subinlineOff - secinlineOff - inlineOff - mchInlineOff;
                                            // Writes the section and subsection numbers, width and
                                            // lateral offset to the debug output only.
                                            Debug.WriteLine(string.Format("{0}.{1}  {2:F0} {3:F0}", j, k, subwidth, sublatOff));
                                            // Keys include the sample ID as well as the suffix,
                                            // e.g. "/Seeding" + ID + "_0:2.3".
                                            IfoComponent subHeader = loader.AddComponent(secHeader, "/Seeding" + sample.ID + suffix,
                                                "Seeding" + sample.ID + suffix, "Seeding " + sample.ID + suffix,
                                                offUOM, sublatOff, subwidth, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                                            // The three-part cross reference adds the subsection
                                            // number to the channel and section.
                                            subHeader.XREF = new XRef(channel, j, k);

                                            // Chained to the section sensor, not to the master,
                                            // and shares the section's container; example key for
                                            // channel 0 is "/SeedRate0_0:2.3".
                                            loader.AddSlaveSensor(subHeader, "/SeedRate" + i + suffix, "Seed Rate " + suffix, "", secRate, secCont);
                                        }
                                    }
                                }

                            }
                            break;
                    }
                }
                // Set once the guard passed, even if no channel produced any sensor.
                seedingHasBeenAdded = true;
            }
            return seedingHasBeenAdded;
        }

        private static bool AddAppRateDataSetApplicator(IfoSummaryLoader3 loader, ChannelSet silos,
            ImpsUOM offUOM, double mchInlineOff, double defaultWidth, double mchLatOff, IfoMachine machine, 
            int seedingCount, bool appRateHasBeenAdded, Channel silo)
        {
            // GetMachine passes back the returned flag, so this tree is built at most once per
            // machine, on the first qualifying channel.
            if (!appRateHasBeenAdded)
            {
                // Zero defaults are filled by GetDataSetLocation from the triggering channel's
                // data set.
                double inlineOff = 0;
                double width = 0;
                double latOff = 0;

                //Get total Width and offsets for the Seeding component
                GetDataSetLocation(defaultWidth, offUOM
                    , silo.DataSet, ref inlineOff, ref width, ref latOff);

                // A separate container from the seeding builder's, so both trees can live on one
                // machine.
                IfoContainer cont = loader.AddContainer(machine, "/AppHoppers", "AppHoppers", "AppHoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));

                // Placed at the data set's own centre and width, like the Seeding component.
                IfoComponent header = loader.AddComponent(machine, "/Applicator", "Applicator", "Applicator",
                           offUOM, latOff, width, inlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderHarvest);

                //Roll through all of the Channels.  Create a Section container with rate sensors and add it to the 
                //Seeding component or combine sections if there is more than one.
                for (int i = 0; i < silos.Count; i++)
                {

                    // As in the seeding builder, every channel of the set is walked, not just the
                    // one that triggered the build.
                    Channel channel = silos[i];
                    CNHV2ProductForm form = GetForm(channel);
                    switch (channel.DataSet.Type)
                    {
                        case CNHV2DatasetType.CNHV2DatasetType_ApplicationRateDef:
                            // Same form filter: liquid, chopped and pellet channels add nothing
                            // here.
                            if (form != CNHV2ProductForm.CNHV2ProductForm_Liquid
                                && form != CNHV2ProductForm.CNHV2ProductForm_Chopped
                                && form != CNHV2ProductForm.CNHV2ProductForm_Pellet)
                            {
                                // Powder rates use US gallons and every other passing form uses
                                // ounces, both over the per-acre unit.
                                MPS_UOM_Units rateUnit = MPS_UOM_Units.kImpsUOMValue;
                                if (form == CNHV2ProductForm.CNHV2ProductForm_Powder) rateUnit = MPS_UOM_Units.kImpsUOMVolumeUSGal;
                                else rateUnit = MPS_UOM_Units.kImpsUOMMassOz;
                                IfoSensor rate = loader.AddSensor(header, "/ProductRate" + i.ToString(), "Product Rate" + i.ToString(), "Product Rate " + i.ToString(), "Product Rate",
                                    Globals.Instance.UOM.GetUOMValue(rateUnit, MPS_UOM_Units.kImpsUOMMassAcre),
                                    false, true, null, cont);
                                // Unlike the seeding builder, the master sensor carries a cross
                                // reference to its channel.
                                rate.XREF = new XRef(channel);

                                // Only the first sample of the data set supplies the section
                                // layout.
                                if (channel.DataSet.DatasetSampleCollection.Count > 0)
                                {
                                    ICNHV2DatasetSample sample = channel.DataSet.DatasetSampleCollection[1];
                                    //Make a IfoContainer for each section
                                    for (int j = 1; j <= sample.SampleSectionCollection.Count; j++)
                                    {
                                        ICNHV2SampleSection section = sample.SampleSectionCollection[j];
                                        double secwidth = 0;
                                        double secinlineOff = 0;
                                        double seclatOff = 0;
                                        // Example: channel 1, section 3 gives "_1:3".
                                        string secsuffix = "_" + i.ToString() + ":" + j.ToString();
                                        GetSectionLocation(offUOM, section, ref secinlineOff, ref secwidth, ref seclatOff);
                                        //Reset component location relative to the machine location.
                                        secinlineOff = secinlineOff - inlineOff - mchInlineOff;
                                        // The section offset is made relative to the Applicator
                                        // component and the machine, as in the seeding builder.
                                        seclatOff = seclatOff - latOff - mchLatOff;

                                        // Per-section container under AppHoppers.
                                        IfoContainer secCont = loader.AddContainer(cont, "/AppHopper" + secsuffix, "AppHopper" + secsuffix, "AppHopper" + secsuffix,
                                            Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                                        secCont.XREF = new XRef(channel, j);
                                        IfoComponent secHeader = loader.AddComponent(header, "/SecApplicator" + secsuffix, "SecApplicator" + secsuffix, "SecApplicator " + secsuffix,
                                            offUOM, seclatOff, secwidth, secinlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                                        secHeader.XREF = new XRef(channel, j);

                                        // Each section gets a full sensor with its own unit rather
                                        // than a slave of the master.
                                        IfoSensor secRate = loader.AddSensor(secHeader, "/ProductRate" + secsuffix, "Product Rate" + secsuffix, "Product Rate " + secsuffix,
                                            "Product Rate", Globals.Instance.UOM.GetUOMValue(rateUnit, MPS_UOM_Units.kImpsUOMMassAcre), false, true, null, secCont);
                                        secRate.XREF = new XRef(channel, j);

                                        //Make subsection machines
                                        for (int k = 1; k <= section.SampleSubSectionCollection.Count; k++)
                                        {
                                            // This suffix holds only the section and subsection
                                            // numbers; example: section 2, subsection 3 gives
                                            // "2.3", so channel 0 keys its sensor
                                            // "/ProductRate02.3".
                                            string suffix = j.ToString() + "." + k.ToString();
                                            ICNHV2SampleSubSection subSection = section.SampleSubSectionCollection[k];
                                            double subwidth = 0;
                                            double subinlineOff = 0;
                                            double sublatOff = 0;

                                            GetSubSectionLocation(offUOM, subSection, ref subinlineOff, ref subwidth, ref sublatOff);
                                            //Reset component location relative to the machine location.
                                            sublatOff = sublatOff - seclatOff - latOff - mchLatOff;
                                            // The subsection is made relative to the section, the
                                            // Applicator component and the machine in turn.
                                            subinlineOff = subinlineOff - secinlineOff - inlineOff - mchInlineOff;
                                            Debug.WriteLine(string.Format("{0}.{1}  {2:F0} {3:F0}", j, k, subwidth, sublatOff));
                                            // Keys combine the sample ID with the section and
                                            // subsection numbers.
                                            IfoComponent subHeader = loader.AddComponent(secHeader, "/SubSecApp" + sample.ID + suffix,
                                                "SubSecApp" + sample.ID + suffix, "SubSecApp " + sample.ID + suffix,
                                                offUOM, sublatOff, subwidth, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                                            subHeader.XREF = new XRef(channel, j, k);

                                            // Chained to the section's sensor and writing into the
                                            // section's container.
                                            loader.AddSlaveSensor(subHeader, "/ProductRate" + i + suffix, "Product Rate " + suffix, "", secRate, secCont);
                                        }
                                    }
                                }
                            }
                            break;
                    }

                }
                // Marks the applicator tree as built so later channels skip it.
                appRateHasBeenAdded = true;
            }
            return appRateHasBeenAdded;
        }



        private static CNHV2ProductForm GetForm(Channel singleSilo)
        {
            // Generic is the result when the channel has no product and the data set has no
            // recognised form code.
            CNHV2ProductForm form = CNHV2ProductForm.CNHV2ProductForm_Generic;
            // A product on the channel overrides the data set's form property.
            if (singleSilo.Product != null)
                form = singleSilo.Product.Form;
            else
            {
                CNHV2Property prop = null;
                if (singleSilo.DataSet.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_ProductForm, ref prop))
                {
                    // Listed codes map to the forms beside them; any other code leaves Generic.
                    switch ((int)prop.Value)
                    {
                        case 5:
                            form = CNHV2ProductForm.CNHV2ProductForm_Liquid;
                            break;
                        case 1:
                            form = CNHV2ProductForm.CNHV2ProductForm_Dry;
                            break;
                        case 2:
                            form = CNHV2ProductForm.CNHV2ProductForm_Powder;
                            break;
                        case 0:
                            form = CNHV2ProductForm.CNHV2ProductForm_Granular;
                            break;
                        case 3:
                            form = CNHV2ProductForm.CNHV2ProductForm_Pellet;
                            break;
                        case 4:
                            form = CNHV2ProductForm.CNHV2ProductForm_Chopped;
                            break;
                        case 65535:
                            form = CNHV2ProductForm.CNHV2ProductForm_Generic;
                            break;
                    }
                }
            }
            return form;
        }

        private static bool AddAppRateDataSetSingleSilo(IfoSummaryLoader3 loader, ChannelSet silos, ImpsUOM offUOM, double mchInlineOff, double defaultWidth,
            double mchLatOff, IfoMachine machine, int seedingCount, bool seedingHasBeenAdded, Channel silo)
        {
            // Same guard as the seeding builder but without check-row planting; a true flag also
            // passes.
            if (((silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Planting ||
                silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Seeding)
                && (silos.Task.DatasetCollection.Count == 1 || IsSeedingDataSet(silo.DataSet) || seedingCount == 0)) || seedingHasBeenAdded)
            {

                double inlineOff = 0;
                double width = 0;
                double latOff = 0;

                // Only application-rate data sets get components; for other types only the flag is
                // set.
                if (silo.DataSet.Type == CNHV2DatasetType.CNHV2DatasetType_ApplicationRateDef)
                {
                    GetDataSetLocation(defaultWidth, offUOM
                        , silo.DataSet, ref inlineOff, ref width, ref latOff);

                    // Makes the component relative to the machine here, and the section step below
                    // subtracts the machine offsets once more; example: data set centre 3, machine
                    // centre 3 gives 0, then a section centred at 1 gives 1 - 0 - 3 = -2.
                    inlineOff -= mchInlineOff;
                    latOff -= mchLatOff;

                    IfoContainer cont = loader.AddContainer(machine, "/Hoppers", "Hoppers", "Hoppers",
                                    Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                    IfoComponent header = loader.AddComponent(machine, "/Seeding", "Seeding", "Seeding",
                               offUOM, latOff, width, inlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderHarvest);
                    // The whole component is cross-referenced to the channel.
                    header.XREF = new XRef(silo);
                    if (silo.DataSet.DatasetSampleCollection.Count > 0)
                    {
                        // Only the first sample is read, indexed from 1.
                        ICNHV2DatasetSample sample = silo.DataSet.DatasetSampleCollection[1];
                        //Make a IfoContainer for each section
                        for (int i = 1; i <= sample.SampleSectionCollection.Count; i++)
                        {
                            ICNHV2SampleSection section = sample.SampleSectionCollection[i];
                            double secwidth = 0;
                            double secinlineOff = 0;
                            double seclatOff = 0;
                            // The loop starts at 1, so suffixes come out as "_1", "_2" and so on.
                            string suffix = i == 0 ? "" : "_" + i.ToString();
                            GetSectionLocation(offUOM, section, ref secinlineOff, ref secwidth, ref seclatOff);
                            //Reset component location relative to the machine location.
                            secinlineOff = secinlineOff - inlineOff - mchInlineOff;
                            seclatOff = seclatOff - latOff - mchLatOff;

                            // Each section gets its own container under Hoppers.
                            IfoContainer secCont = loader.AddContainer(cont, "/Hopper" + suffix, "Hopper" + suffix, "Hopper 1" + suffix,
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                            secCont.XREF = new XRef(silo, i);
                            IfoComponent secHeader = loader.AddComponent(header, "/Seeding" + suffix, "Seeding" + suffix, "Seeding " + suffix,
                                offUOM, seclatOff, secwidth, secinlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                            secHeader.XREF = new XRef(silo, i);
                            // Each section gets its own pounds-per-acre sensor bound to its
                            // container, with no master sensor.
                            IfoSensor secRate = loader.AddSensor(secHeader, "/SeedRate" + suffix, "Seed Rate" + suffix, "Seed Rate " + suffix,
                                "SeedRate", Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMMassLb, MPS_UOM_Units.kImpsUOMMassAcre), false, true, null, secCont);
                            secRate.XREF = new XRef(silo, i);
                        }
                    }
                }
                seedingHasBeenAdded = true;
            }

            return seedingHasBeenAdded;
        }

        private static bool AddAppRateDataSetSingleSiloApplicator(IfoSummaryLoader3 loader, ChannelSet silos, ImpsUOM offUOM, double mchInlineOff, double defaultWidth,
            double mchLatOff, IfoMachine machine, int seedingCount, bool seedingHasBeenAdded, Channel silo)
        {
            // Builds only for spreading or section spraying when the task has one data set or this
            // one counts as seeding; a true flag also passes.
            if (((silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Spreading ||
                silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_SprayingSection)
                && (silos.Task.DatasetCollection.Count == 1 || IsSeedingDataSet(silo.DataSet))) || seedingHasBeenAdded)
            {

                double inlineOff = 0;
                double width = 0;
                double latOff = 0;

                if (silo.DataSet.Type == CNHV2DatasetType.CNHV2DatasetType_ApplicationRateDef)
                {
                    // The data set's centre is then shifted by the machine offsets, as in the
                    // seeding single-channel builder.
                    GetDataSetLocation(defaultWidth, offUOM
                        , silo.DataSet, ref inlineOff, ref width, ref latOff);

                    inlineOff -= mchInlineOff;
                    latOff -= mchLatOff;

                    IfoContainer cont = loader.AddContainer(machine, "/ProductHoppers", "ProductHoppers", "ProductHoppers",
                                    Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                    // Cross-referenced to the channel like the seeding version.
                    IfoComponent header = loader.AddComponent(machine, "/Applicator", "Applicator", "Applicator",
                               offUOM, latOff, width, inlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderHarvest);
                    header.XREF = new XRef(silo);
                    if (silo.DataSet.DatasetSampleCollection.Count > 0)
                    {
                        ICNHV2DatasetSample sample = silo.DataSet.DatasetSampleCollection[1];
                        //Make a IfoContainer for each section
                        for (int i = 1; i <= sample.SampleSectionCollection.Count; i++)
                        {
                            ICNHV2SampleSection section = sample.SampleSectionCollection[i];
                            double secwidth = 0;
                            double secinlineOff = 0;
                            double seclatOff = 0;
                            // Sections are counted from 1, giving "_1", "_2" and so on.
                            string suffix = i == 0 ? "" : "_" + i.ToString();
                            GetSectionLocation(offUOM, section, ref secinlineOff, ref secwidth, ref seclatOff);
                            //Reset component location relative to the machine location.
                            secinlineOff = secinlineOff - inlineOff - mchInlineOff;
                            seclatOff = seclatOff - latOff - mchLatOff;

                            IfoContainer secCont = loader.AddContainer(cont, "/ProductHopper" + suffix, "ProductHopper" + suffix, "ProductHopper 1" + suffix,
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                            secCont.XREF = new XRef(silo, i);
                            IfoComponent secHeader = loader.AddComponent(header, "/Applicator" + suffix, "Applicator" + suffix, "Applicator " + suffix,
                                offUOM, seclatOff, secwidth, secinlineOff, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                            secHeader.XREF = new XRef(silo, i);
                            // Spreading kinds report bushels; any other operation, such as section
                            // spraying, reports US gallons, both over the per-acre unit.
                            MPS_UOM_Units rateUnit = MPS_UOM_Units.kImpsUOMValue;
                            if (silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Spreading
                                || silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_SpreadingFeedback)
                                rateUnit = MPS_UOM_Units.kImpsUOMVolumeBu;
                            else rateUnit = MPS_UOM_Units.kImpsUOMVolumeUSGal;

                            // One full sensor per section, bound to that section's container.
                            IfoSensor secRate = loader.AddSensor(secHeader, "/ProductRate" + suffix, "Product Rate" + suffix, "Product Rate " + suffix,
                                "ProductRate", Globals.Instance.UOM.GetUOMValue(rateUnit, MPS_UOM_Units.kImpsUOMMassAcre), false, true, null, secCont);
                            secRate.XREF = new XRef(silo, i);
                        }
                    }
                }
                seedingHasBeenAdded = true;
            }

            return seedingHasBeenAdded;
        }



        private static bool AddSiteVerificationDataSet(IfoSummaryLoader3 loader, ChannelSet silos, ImpsUOM offUOM, double mchWidth, 
            IfoMachine machine, int seedingCount, bool seedingHasBeenAdded, Channel silo)
        {
            // Builds for planting or seeding when the task has one data set, this one counts as
            // seeding, or none do; a true flag also passes.
            if (((silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Planting ||
                silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Seeding)
                && (silos.Task.DatasetCollection.Count == 1 || IsSeedingDataSet(silo.DataSet) || seedingCount == 0)) || seedingHasBeenAdded)
            {
                // The parent container carries the channel reference; the left and right
                // containers below are its children.
                IfoContainer cont = loader.AddContainer(machine, "/Hoppers", "Hoppers", "Hoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                cont.XREF = new XRef(silo);

                IfoContainer cont2 = loader.AddContainer(cont, "/LeftHoppers", "Left Hoppers", "Left Hoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                IfoContainer cont3 = loader.AddContainer(cont, "/RightHoppers", "Right Hoppers", "Right Hoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));

                // The Seeding component spans the full machine width centred on the machine, with
                // no inline offset.
                IfoComponent header = loader.AddComponent(machine, "/Seeding", "Seeding", "Seeding",
                                offUOM, 0, mchWidth, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                header.XREF = new XRef(silo);
                // Each half is half the machine wide, centred a quarter width out; example: width
                // 40 gives halves centred at -10 and 10, spanning -20 to 0 and 0 to 20.
                IfoComponent leftHeader = loader.AddComponent(header, "/LeftSeeding", "Left Seeding", "Left Seeding",
                    offUOM, -mchWidth/4, mchWidth/2, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                IfoComponent rightHeader = loader.AddComponent(header, "/RightSeeding", "Right Seeding", "Right Seeding",
                    offUOM, mchWidth / 4, mchWidth / 2, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                

                // A single master rate in pounds over the acre unit; the left and right sensors
                // below are its slaves.
                IfoSensor rate = loader.AddSensor(header, "/SeedRate", "Seed Rate", "Seed Rate", "SeedRate",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMMassLb, MPS_UOM_Units.kImpsUOMVolumeAcre),
                    true, false);
                rate.XREF = new XRef(silo);
                // Each half's slave sensor writes into the matching left or right container.
                IfoSensor rateLeft = loader.AddSlaveSensor(leftHeader, "LeftSeedRate", "Left Seed Rate", "",
                    rate, cont2);
                IfoSensor rateRight = loader.AddSlaveSensor(rightHeader, "RightSeedRate", "Right Seed Rate", "",
                    rate, cont3);

                seedingHasBeenAdded = true;
            }
            return seedingHasBeenAdded;
        }

        private static bool AddSiteVerificationDataSetDrill(IfoSummaryLoader3 loader, ChannelSet silos, ImpsUOM offUOM, double mchWidth,
            IfoMachine machine, int seedingCount, bool seedingHasBeenAdded, Channel silo)
        {
            // Same layout as the planting version but only for check-row planting.
            if ((silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_PlantingCheckRow
                && (silos.Task.DatasetCollection.Count == 1 || IsSeedingDataSet(silo.DataSet) || seedingCount == 0)) || seedingHasBeenAdded)
            {
                IfoContainer cont = loader.AddContainer(machine, "/Hoppers", "Hoppers", "Hoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                cont.XREF = new XRef(silo);

                IfoContainer cont2 = loader.AddContainer(cont, "/LeftHoppers", "Left Hoppers", "Left Hoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                IfoContainer cont3 = loader.AddContainer(cont, "/RightHoppers", "Right Hoppers", "Right Hoppers",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));

                IfoComponent header = loader.AddComponent(machine, "/Seeding", "Seeding", "Seeding",
                                offUOM, 0, mchWidth, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                header.XREF = new XRef(silo);
                IfoComponent leftHeader = loader.AddComponent(header, "/LeftSeeding", "Left Seeding", "Left Seeding",
                    offUOM, -mchWidth / 4, mchWidth / 2, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                IfoComponent rightHeader = loader.AddComponent(header, "/RightSeeding", "Right Seeding", "Right Seeding",
                    offUOM, mchWidth / 4, mchWidth / 2, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);


                // Differs from the planting version only in reporting the rate in bushels over the
                // acre unit.
                IfoSensor rate = loader.AddSensor(header, "/SeedRate", "Seed Rate", "Seed Rate", "SeedRate",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeAcre),
                    true, false);
                rate.XREF = new XRef(silo);
                IfoSensor rateLeft = loader.AddSlaveSensor(leftHeader, "LeftSeedRate", "Left Seed Rate", "",
                    rate, cont2);
                IfoSensor rateRight = loader.AddSlaveSensor(rightHeader, "RightSeedRate", "Right Seed Rate", "",
                    rate, cont3);

                seedingHasBeenAdded = true;
            }
            return seedingHasBeenAdded;
        }

        private static bool AddSiteVerificationDataSetSpreading(IfoSummaryLoader3 loader, ChannelSet silos, ImpsUOM offUOM, double mchWidth,
            IfoMachine machine, bool seedingHasBeenAdded, Channel silo)
        {
            // AND binds tighter than OR, so this reads as (spreading kind and a single or seeding
            // data set) or a flag already true; seedingCount plays no part.
            if ((silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_Spreading || silos.Task.OperationType == CNHV2OperationType.CNHV2OperationType_SpreadingFeedback)
                && (silos.Task.DatasetCollection.Count == 1 || IsSeedingDataSet(silo.DataSet)) || seedingHasBeenAdded)
            {
                // Two separate containers, one for each spinner's rate sensor below.
                IfoContainer cont1 = loader.AddContainer(machine, "/DryBox1", "DryBox1", "DryBox1",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                cont1.XREF = new XRef(silo);

                IfoContainer cont2 = loader.AddContainer(machine, "/DryBox2", "DryBox2", "DryBox2",
                                Globals.Instance.UOM.GetUOMValue2(MPS_UOM_Units.kImpsUOMValue));
                cont2.XREF = new XRef(silo);

                // Both spinners sit at the machine centre and span the full machine width, so
                // their coverage overlaps.
                IfoComponent spinner1 = loader.AddComponent(machine, "/Spinner1", "Spinner1", "Spinner1",
                                offUOM, 0, mchWidth, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                spinner1.XREF = new XRef(silo);

                IfoComponent spinner2 = loader.AddComponent(machine, "/Spinner2", "Spinner2", "Spinner2",
                                offUOM, 0, mchWidth, 0, 0, FODM_SourceModes.kFODMHeaderPseudo, FODM_SourceModes.kFODMHeaderInline);
                spinner2.XREF = new XRef(silo);

                // Each spinner has its own bushels-per-acre sensor, cross-referenced to the same
                // channel.
                IfoSensor rate1 = loader.AddSensor(spinner1, "/FertilizerRate1", "Fertilizer Rate1", "Fertilizer Rate1", "FertilizerRate1",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeAcre),
                    true, false);
                rate1.XREF = new XRef(silo);

                IfoSensor rate2 = loader.AddSensor(spinner2, "/FertilizerRate2", "Fertilizer Rate2", "Fertilizer Rate2", "FertilizerRate2",
                    Globals.Instance.UOM.GetUOMValue(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeAcre),
                    true, false);
                rate2.XREF = new XRef(silo);

                seedingHasBeenAdded = true;
            }
            return seedingHasBeenAdded;
        }




        private static void GetDataSetLocation(double defaultWidth, ImpsUOM offUOM, ICNHV2Dataset dataSet, ref double inlineOff, ref double width, ref double latOff)
        {
            double min = 0;
            double max = 0;
            // Sentinel so the limit code's Math.Max takes the first real inline offset.
            inlineOff = double.MinValue;
            GetDataSetLimits(defaultWidth, dataSet, offUOM, ref inlineOff, ref min, ref max);
            // Example: sections spanning -5 to 15 give width 20 and centre 5; since min and max
            // start at zero, a range of 2 to 8 becomes 0 to 8, width 8, centre 4.
            width = max - min;
            latOff = (max + min) / 2;
            // A data set without samples leaves the sentinel untouched, so the inline offset falls
            // back to zero.
            if (inlineOff == double.MinValue) inlineOff = 0;
        }

        private static void GetSectionLocation(ImpsUOM offUOM, ICNHV2SampleSection section, ref double inlineOff, ref double width, ref double latOff)
        {
            // Section properties are read as inches and converted into the caller's unit.
            ImpsUOM uOM = Globals.Instance.UOM.GetUOM2(MPS_UOM_Units.kImpsUOMWidthInch);

            CNHV2Property prop = null;
            // A missing property leaves the value the caller passed in; every caller here passes
            // zero.
            if (section.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionWidth, ref prop))
                width = (double)prop.Value;
            if (section.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionXOffset, ref prop))
                inlineOff = (double)prop.Value;
            if (section.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionYOffset, ref prop))
                latOff = (double)prop.Value;
            // Example with feet: 60 inches becomes 5.
            width = Globals.Instance.UOM.Convert(width, uOM, offUOM);
            // Turns the stored lateral offset into the section centre; example in feet: offset -10
            // and width 5 give -7.5.
            latOff = Globals.Instance.UOM.Convert(latOff, uOM, offUOM) + width / 2;
            // The X offset property is read but then discarded; the inline offset is always
            // returned as zero.
            inlineOff = 0;
        }

        private static void GetSubSectionLocation(ImpsUOM offUOM, ICNHV2SampleSubSection subSection,
            ref double inlineOff, ref double width, ref double latOff)
        {
            // Same inch-to-caller-unit conversion as for sections.
            ImpsUOM uOM = Globals.Instance.UOM.GetUOM2(MPS_UOM_Units.kImpsUOMWidthInch);

            CNHV2Property prop = null;
            if (subSection.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionWidth, ref prop))
                width = (double)prop.Value;
            if (subSection.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionXOffset, ref prop))
                inlineOff = (double)prop.Value;
            if (subSection.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionYOffset, ref prop))
                latOff = (double)prop.Value;
            width = Globals.Instance.UOM.Convert(width, uOM, offUOM);
            // The stored lateral offset plus half the width gives the subsection centre.
            latOff = Globals.Instance.UOM.Convert(latOff, uOM, offUOM) + width / 2;

            // The inline offset is always returned as zero.
            inlineOff = 0;
        }



        /// <summary>
        /// True when every data set of the task is site verification, or it has none.
        /// </summary>
        private static bool IsOnlySiteVerification(ICNHV2Task task)
        {
            foreach (ICNHV2Dataset ds in task.DatasetCollection)
            {
                if (ds.Type != CNHV2DatasetType.CNHV2DatasetType_SiteVerificationDef)
                    return false;
            }
            return true;
        }

        private static int GetSeedingCount(ICNHV2Task task)
        {
            // Counts only data sets that IsSeedingDataSet accepts; a task with no form properties
            // gives zero.
            int count = 0;
            foreach (ICNHV2Dataset ds in task.DatasetCollection)
            {
                if (IsSeedingDataSet(ds)) count++;
            }
            return count;
        }

        private static bool IsSeedingDataSet(ICNHV2Dataset dataSet)
        {
            CNHV2Property prop = null;
            // A data set without a form property never counts as seeding.
            if (dataSet.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_ProductForm, ref prop))
            {
                // Casts the stored value directly to the enum, unlike GetForm, which maps the
                // numeric codes through a switch.
                CNHV2ProductForm form = (CNHV2ProductForm)prop.Value;
                switch (form)
                {
                    // Liquid, pellet and chopped are the only forms rejected; any other value,
                    // including Generic, counts as seeding.
                    case CNHV2ProductForm.CNHV2ProductForm_Liquid:
                    case CNHV2ProductForm.CNHV2ProductForm_Pellet:
                    case CNHV2ProductForm.CNHV2ProductForm_Chopped:
                        return false;
                    default:
                        return true;
                }
            }
            return false;
        }

        private static IfoMachine GetBaseMachine(IfoSummaryLoader3 loader, ImpsUOM offUOM, string name, double minLatOff, double maxLatOff, double inlineOff)
        {
            // A new GUID key makes each call add a separate machine, so nothing is reused between
            // tasks.
            string key = Guid.NewGuid().ToString();
            IfoMachine machine = loader.AddMachine(key, name, name, true);
            // Maximum width is the full lateral range; example: -12 to 18 gives 30.
            machine.MaxWidth.LoadValue(maxLatOff - minLatOff, offUOM.Unit, MPS_UOM_Units.kImpsUOMValue);
            // The offset gets the machine's inline offset and the same full width, in the foot
            // unit.
            machine.Offset.Initialize(offUOM.Unit, 0, inlineOff, 0, maxLatOff - minLatOff);
            return machine;
        }

        private static bool GetMachineLimits(ICNHV2Task task, ImpsUOM offUOM, ref double minInlineOff, ref double minLatOff, ref double maxLatOff)
        {
            // Fails only when area, in-work distance and sample count are all zero; any one
            // nonzero value lets the build go on.
            if (task.AreaSummary == 0 && task.InWorkDistance == 0 && task.InWorkSampleCount == 0) return false;
            double defaultWidth = task.AreaSummary / task.InWorkDistance;
            // Sentinel so the first data set's inline offset wins through Math.Max; reset to zero
            // below if none sets it.
            minInlineOff = double.MinValue;

            bool hasSectionData = false;
            // Every data set widens the shared minimum and maximum, so the machine covers all of
            // them.
            foreach (ICNHV2Dataset ds in task.DatasetCollection)
            {
                hasSectionData |= GetDataSetLimits(defaultWidth, ds, offUOM, ref minInlineOff, ref minLatOff, ref maxLatOff);
            }
            // No data set supplied an inline offset, so zero is used.
            if (minInlineOff <= double.MinValue) minInlineOff = 0;
            return true;
        }

        private static bool GetDataSetLimits(double defaultWidth, ICNHV2Dataset ds, ImpsUOM offUOM, ref double minInlineOff, ref double minLatOff, ref double maxLatOff)
        {
            // Stored section widths, offsets and sample widths are all treated as inches here.
            ImpsUOM uOM = Globals.Instance.UOM.GetUOM2(MPS_UOM_Units.kImpsUOMWidthInch);
            // A data set without samples leaves every limit unchanged.
            if (ds.DatasetSampleCollection.Count == 0) return false;
            // Only the first sample is read, indexed from 1.
            ICNHV2DatasetSample sample = ds.DatasetSampleCollection[1];
            // Site-verification data sets always take the unsectioned branch, even when their
            // sample has sections.
            if (ds.Type != CNHV2DatasetType.CNHV2DatasetType_SiteVerificationDef
                && sample.SampleSectionCollection != null && sample.SampleSectionCollection.Count > 0)
            {
                // is a sectioned document
                foreach (ICNHV2SampleSection section in sample.SampleSectionCollection)
                {
                    double width = 0;
                    double latOff = 0;
                    double inlineOff = 0;
                    CNHV2Property prop = null;
                    if (section.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionWidth, ref prop))
                        width = (double)prop.Value;
                    if (section.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionXOffset, ref prop))
                        inlineOff = (double)prop.Value;
                    if (section.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_SectionYOffset, ref prop))
                        latOff = (double)prop.Value;
                    // Converted into the caller's unit; example with feet: 120 inches becomes 10.
                    width = Globals.Instance.UOM.Convert(width, uOM, offUOM);
                    latOff = Globals.Instance.UOM.Convert(latOff, uOM, offUOM);
                    // Inline offset is forced to zero, so the sectioned branch can only raise the
                    // minimum inline offset to zero.
                    inlineOff = 0;
                    Debug.WriteLine(string.Format("Width= {0:F2}   XOffset= {1:F2}   YOffset= {2:F2}", width, latOff, inlineOff));
                    // Lower bound from the section's left edge, upper bound from left edge plus
                    // width; example: offset -5 and width 10 give -5 and 5.
                    minLatOff = Math.Min(minLatOff, latOff);
                    maxLatOff = Math.Max(maxLatOff, latOff + width);
                    // Takes the largest inline offset seen.
                    minInlineOff = Math.Max(minInlineOff, inlineOff);
                }
            }
            else
            {
                //Not sectioned, has channel
                CNHV2Property prop = null;
                // The implement width property, converted and rounded to two places, raises the
                // minimum inline offset when it is larger.
                if (ds.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2Property_ImplementWidth, ref prop))
                    minInlineOff = Math.Round(Math.Max(minInlineOff, Globals.Instance.UOM.Convert((double)prop.Value, uOM, offUOM)), 2);
                // Falls back to the default width when the sample width is zero or negative;
                // either value is converted as inches.
                double rSectionWidth = 0;
                //Make sure that an invalid width doesn't break things
                if (sample.Width > 0)
                    rSectionWidth = sample.Width;
                else
                    rSectionWidth = defaultWidth;

                // Rounded to two decimal places after conversion.
                rSectionWidth = Math.Round(Globals.Instance.UOM.Convert(rSectionWidth, uOM, offUOM), 2);
                // An unsectioned data set is centred on the machine; example: 20 feet gives -10 to
                // 10.
                minLatOff = Math.Min(minLatOff, -(rSectionWidth / 2));
                maxLatOff = Math.Max(maxLatOff, (rSectionWidth / 2));
            }
            return true;
        }





        internal static IfoProduct GetGrain(IfoSummaryLoader3 loader, Crop crop)
        {
            ImpsUOMFactory factory = Globals.Instance.UOM;

            // Products are keyed by "com" plus the crop ID, so one product per crop is shared by
            // every caller.
            IfoProduct prod = loader.Summary.Products["com" + crop.CropID.ToString()];
            if (prod == null)
            {
                // Grass uses a one-to-one bushel conversion; other crops convert bushels to
                // hundredweight using the crop's pounds per bushel, both with the crop's target
                // moisture.
                ImpsCommodityUOM pUOM = crop.Type.Equals("Grass", StringComparison.OrdinalIgnoreCase) ?
                    factory.GetCommodityUOM(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeBu, 1, crop.TargetMC, true)
                    : factory.GetCommodityUOM(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMMassCwt, crop.LbsPerBu, crop.TargetMC, true);
                // Created as a dry machine-seed product, under the same key used for the lookup
                // above.
                prod = loader.AddProductEx("com" + crop.CropID.ToString(), crop.Name, "", pUOM, FODM_ProductTypes.kFODMProductMachineSeed, FODM_ProductForms.kFODMProductForm_Dry);
            }
            return prod;
        }

        internal static IfoProduct GetCotton(IfoSummaryLoader3 loader, Crop crop, ImpsUOMValue lbsToBale)
        {
            ImpsUOMFactory factory = Globals.Instance.UOM;

            // Same "com" plus crop ID key as grain and forage, so a crop created by one of them is
            // returned unchanged by the others.
            IfoProduct prod = loader.Summary.Products["com" + crop.CropID.ToString()];
            if (prod == null)
            {

                ImpsCommodityUOM pUOM = null;
                // A missing or zero bale weight falls back to a one-to-one bushel conversion;
                // otherwise bushels convert to pounds using the given weight.
                if (lbsToBale == null || lbsToBale.Value == 0)
                {
                    pUOM = factory.GetCommodityUOM(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeBu, 1, crop.TargetMC, false);
                }
                else
                {
                    pUOM = factory.GetCommodityUOM(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMMassLb, lbsToBale.Value, crop.TargetMC, false);
                }
                // Marks the unit to be calculated as turnout.
                pUOM.CalcAsTurnout = true;
                // A crop named "None" is stored under the name "Cotton".
                prod = loader.AddProductEx("com" + crop.CropID.ToString(), crop.Name == "None" ? "Cotton" : crop.Name, "", pUOM, FODM_ProductTypes.kFODMProductMachineSeed, FODM_ProductForms.kFODMProductForm_Dry);
            }
            return prod;
        }

        internal static IfoProduct GetForage(IfoSummaryLoader3 loader, Crop crop)
        {
            ImpsUOMFactory factory = Globals.Instance.UOM;

            IfoProduct prod = loader.Summary.Products["com" + crop.CropID.ToString()];
            if (prod == null)
            {
                // Always a one-to-one bushel conversion at the crop's target moisture.
                ImpsCommodityUOM pUOM = factory.GetCommodityUOM(MPS_UOM_Units.kImpsUOMVolumeBu, MPS_UOM_Units.kImpsUOMVolumeBu, 1, crop.TargetMC, false);
                // Unlike cotton, turnout calculation is switched off.
                pUOM.CalcAsTurnout = false;
                // A crop named "None" is stored under the name "Forage".
                prod = loader.AddProductEx("com" + crop.CropID.ToString(), crop.Name == "None" ? "Forage" : crop.Name, "", pUOM, FODM_ProductTypes.kFODMProductMachineSeed, FODM_ProductForms.kFODMProductForm_Dry);
            }
            return prod;
        }

        internal static IfoDomain GetDomain(IfoSummaryLoader3 loader, Grower Grower, ICNHV2Farm Farm, ICNHV2Field Field)
        {
            // Grower, farm and field are looked up by prefixed keys and created only when missing,
            // each under its parent's key.
            IfoDomain grower = loader.Summary.Domains["256:" + Grower.SUID];
            if (grower == null) grower = loader.AddDomain("256:" + Grower.SUID, Grower.Name, FODM_DomainTypes.kFODMDomainGrower, "", "");
            IfoDomain farm = loader.Summary.Domains["128:" + Farm.SUID];
            // Farm and field names pass through ReplaceBadCharacters; the grower name is stored as
            // given.
            if (farm == null) farm = loader.AddDomain("128:" + Farm.SUID, Globals.ReplaceBadCharacters(Farm.Name), FODM_DomainTypes.kFODMDomainFarm, grower.Key, "");
            IfoDomain field = loader.Summary.Domains["64:" + Field.SUID];
            if (field == null) field = loader.AddDomain("64:" + Field.SUID, Globals.ReplaceBadCharacters(Field.Name), FODM_DomainTypes.kFODMDomainField, farm.Key, "");
            // Only the field domain is returned; the grower and farm exist as its parents.
            return field;
        }
    }
}
