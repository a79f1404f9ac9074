// The host's part, to start vyg2FOD by hand: creates a reader by its ProgId, lists and reads card
// folders into the host stand-in and prints what it holds, or publishes it through vyg2Writer.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using TorraNor.COM.FODM;
using TorraNor.COM.UOM;
using TorraNor.FODDs.vyg2FOD;

static class Program
{
    /// <summary>
    /// Returns 0 on success, 1 when the writer reports a failed publish, and 2 after printing
    /// usage.
    /// </summary>
    static int Main(string[] args)
    {
        // Setting both the default and the current thread culture makes doubles joined into the
        // printed strings use '.' whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        bool read = args.Length == 3 && args[0] == "read";
        // Because && binds tighter than ||, publish needs exactly four arguments, or five with
        // "rx" last; the first must be "publish" either way.
        bool publish = (args.Length == 4 || args.Length == 5 && args[4] == "rx") && args[0] == "publish";
        // An unknown kind also leaves reader null, so it gets the same usage text as malformed
        // arguments.
        IfoFODD reader = read || publish ? CreateReader(args[1]) : null;
        if (reader == null)
        {
            Console.Error.WriteLine("usage: example.exe read <grain|cotton|applied|forage> <folder>");
            Console.Error.WriteLine("       example.exe publish <grain|cotton|applied|forage> <folder> <outputPath> [rx]");
            return 2;
        }

        foDeviceLoader device = new foDeviceLoader();
        foSummaryLoader loader = new foSummaryLoader();
        foCallBack callback = new foCallBack();
        // The reader registers its properties before ValidateFolder adds the files it finds to
        // device.Device.Files.
        reader.LoadDeviceProperties(device);
        Console.WriteLine("ValidateFolder: " + reader.ValidateFolder(device, args[2], callback));
        foreach (IfoFile file in device.Device.Files)
            Console.WriteLine("  " + string.Join("  ", device.Columns.Select(c => c + "=" + file.Properties[c].Value)));
        // The files listed by validation go back unchanged; the applied reader reads only those
        // marked Selected.
        Console.WriteLine("ReadFiles: " + reader.ReadFiles(loader, device.Device.Files, callback));
        if (read)
        {
            Print(loader);
            return 0;
        }

        vyg2Writer writer = new vyg2Writer();
        writer.OutputPath = args[3];
        // With the fifth argument the summary goes to Publish with that mask, otherwise to
        // PublishResources.
        bool done = args.Length == 5 ? writer.Publish(loader.Summary, (FODM_PublishMasks)0x10000, 0) : writer.PublishResources(loader.Summary, 0);
        Console.WriteLine("Publish: " + done);
        Console.WriteLine(writer.ResultXML);
        return done ? 0 : 1;
    }

    /// <summary>The reader whose ProgId is vyg2FOD.vyg2[Kind]Reader, as the host finds it.</summary>
    static IfoFODD CreateReader(string kind)
    {
        // ToTitleCase turns "grain" into "Grain", giving "vyg2FOD.vyg2GrainReader". An all-capital
        // "GRAIN" is kept as it is and matches no reader.
        string progId = "vyg2FOD.vyg2" + CultureInfo.InvariantCulture.TextInfo.ToTitleCase(kind) + "Reader";
        // The exact ProgId attribute is matched among the exported types of vyg2Writer's assembly,
        // so no COM registration is needed.
        Type type = typeof(vyg2Writer).Assembly.GetExportedTypes().FirstOrDefault(t =>
            t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(a => a.Value == progId));
        return type == null ? null : (IfoFODD)Activator.CreateInstance(type);
    }

    static void Print(foSummaryLoader loader)
    {
        Console.WriteLine("Device properties:");
        foreach (IfoProperty property in loader.DeviceProperties)
            Console.WriteLine("  " + property.Key + " = " + property.Value);
        Console.WriteLine("Domains:");
        foreach (IfoDomain domain in loader.Summary.Domains)
            Console.WriteLine("  " + domain.Key + "  " + domain.DomainType + "  " + domain.Name + (domain.ParentKey.Length > 0 ? "  in " + domain.ParentKey : ""));
        Console.WriteLine("Machines:");
        foreach (IfoMachine machine in loader.Summary.Machines)
        {
            Console.WriteLine("  " + machine.Key + "  " + machine.Name + "  max width " + Number(machine.MaxWidth.Value) + " " + machine.MaxWidth.Unit);
            // Passing the machine as the parent makes the printout start with the parts attached
            // directly to it.
            PrintParts(machine, machine, "    ");
        }
        Console.WriteLine("Products:");
        foreach (IfoProduct product in loader.Summary.Products)
        {
            // Only a commodity unit adds its second unit, factor, target moisture and turnout
            // flag.
            ImpsCommodityUOM commodity = product.UOM as ImpsCommodityUOM;
            Console.WriteLine("  " + product.Key + "  " + product.Name + "  " + product.ProductType + "  " + product.ProductForm + "  " + product.UOM.Unit
                + (commodity == null ? "" : "/" + commodity.Unit2 + " factor " + Number(commodity.Factor) + " target moisture " + commodity.TargetMC
                + (commodity.CalcAsTurnout ? " as turnout" : "")));
        }
        Console.WriteLine("Regions:");
        foreach (IfoRegion region in loader.Summary.Regions)
        {
            Console.WriteLine("  " + region.Name + "  in " + region.Domain.Key + "  " + region.Sites.Count + " sites: "
                + string.Join(", ", region.Sites.GroupBy(s => s.State).Select(g => g.Key + " " + g.Count())));
            foreach (IfoContainerUse use in region.ContainerUses)
                foreach (IfoProductUse product in use.ProductUses)
                    Console.WriteLine("    " + use.Key + " holds " + product.Key);
            foreach (IfoSensorUse use in region.SensorUses)
            {
                // The sensor's value is summed over all sites. The mean divides by the site count,
                // so a region with no sites prints NaN.
                double total = region.Sites.Sum(s => s.Values[use.Key]);
                Console.WriteLine("    " + use.Key + "  total " + Number(total) + "  mean " + Number(total / region.Sites.Count)
                    + "  " + use.Value.Unit + "/" + use.Value.Unit2);
            }
            foreach (IfoComponentUse use in region.ComponentUses)
                Console.WriteLine("    " + use.Key + "  engaged at " + region.Sites.Count(s => s.ComponentsEngaged[use.Key]) + " sites");
        }
    }

    /// <summary>
    /// Each call prints the parts whose Parent is the given object, compared by reference, then
    /// recurses with the part as parent and two more spaces of indent.
    /// </summary>
    static void PrintParts(IfoMachine machine, object parent, string indent)
    {
        foreach (IfoPart part in machine.Parts)
        {
            if (part.Parent != parent) continue;
            IfoComponent component = part as IfoComponent;
            IfoSensor sensor = part as IfoSensor;
            // A part that is neither a container nor a component is printed as a sensor, with
            // "into" and a key when it feeds a container.
            string kind = part is IfoContainer ? "container" : component != null
                ? "component width " + Number(component.Width) + " lateral " + Number(component.LateralOffset) + " " + component.UOM.Unit
                : "sensor " + sensor.DefaultValue.Unit + "/" + sensor.DefaultValue.Unit2 + (sensor.Container == null ? "" : " into " + sensor.Container.Key);
            Console.WriteLine(indent + part.Key + "  " + part.Name + "  (" + kind + ")");
            PrintParts(machine, part, indent + "  ");
        }
    }

    static string Number(double value)
    {
        // For example, 12.345678 rounds to four decimals and prints as "12.3457".
        return Math.Round(value, 4).ToString(CultureInfo.InvariantCulture);
    }
}
