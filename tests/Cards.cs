// Writes card folders in the card library stand-in's format, and reads them as the host does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorraNor.COM.FODM;

static class Cards
{
    /// <summary>
    /// Each call makes a new folder under the temp path, named from a GUID in N format (32 hex
    /// digits). Nothing here deletes it.
    /// </summary>
    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "vyg2FOD-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>An element with attributes given as "name=value" words, and child elements.</summary>
    public static XElement El(string name, string attributes, params XElement[] children)
    {
        // Words are split on spaces, so a value can't contain one. Each word must hold an '=' and
        // is split at the first one, so the value keeps any further '=' signs. A word without '='
        // makes Substring throw. Later words overwrite earlier ones of the same name, which lets
        // the more strings override defaults. An empty string adds nothing.
        XElement element = new XElement(name, children);
        string[] pairs = attributes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string pair in pairs)
        {
            int eq = pair.IndexOf('=');
            element.SetAttributeValue(pair.Substring(0, eq), pair.Substring(eq + 1));
        }
        return element;
    }

    public static void Write(string folder, params XElement[] content)
    {
        // The card is a folder, such as P.cn1, holding card.xml with a Card root. CreateDirectory
        // leaves an existing folder as is, and Save replaces an earlier card.xml.
        Directory.CreateDirectory(folder);
        new XElement("Card", content).Save(Path.Combine(folder, "card.xml"));
    }

    public static XElement Farm(string suid, string growerSuid, params XElement[] fields)
    {
        return El("Farm", "SUID=" + suid + " Name=Farm-" + suid + " GrowerSUID=" + growerSuid + " GrowerName=Grower-" + growerSuid, fields);
    }

    public static XElement Field(string suid, params XElement[] tasks)
    {
        return El("Field", "SUID=" + suid + " Name=Field-" + suid, tasks);
    }

    public static XElement Task(string suid, string operationType, string more, params XElement[] datasets)
    {
        // more comes last, so it can override any attribute set here.
        return El("Task", "SUID=" + suid + " Name=Task" + suid + " OperationType=" + operationType
            + " OperationName=Op" + suid + " TaskStartTime=2024-09-30T10:00:00 " + more, datasets);
    }

    /// <summary>A sample at the given place, working with a GPS fix, 2 m long and 9 m wide unless more says otherwise.</summary>
    public static XElement Sample(int id, double longitude, string more, params XElement[] children)
    {
        XElement sample = El("Sample", "ID=" + id + " Timestamp=2024-09-30T10:00:00 Latitude=42.1 Distance=2 Width=9 SamplingInterval=1"
            + " WorkStatus=CNHV2_WS_PROCESS_AREA GPSFixStatus=CNHV2_GPS_FIX " + more, children);
        // Longitude is set after El as an invariant-culture string. The current culture's decimal
        // comma never gets in, and more can't override it.
        sample.SetAttributeValue("Longitude", longitude.ToString(CultureInfo.InvariantCulture));
        return sample;
    }

    public static XElement Value(string element, string type, double value)
    {
        // Invariant culture keeps a dot as the decimal separator whatever the locale.
        return El(element, "Type=" + type + " Value=" + value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>The host's part: lists the folder with the reader, then reads every listed file.</summary>
    public static foSummaryLoader Read(IfoFODD reader, string folder, foDeviceLoader device, foCallBack callback = null)
    {
        foSummaryLoader loader = new foSummaryLoader();
        callback = callback ?? new foCallBack();
        // The order follows the host: device properties first, then folder validation, which fills
        // the device's file list, then reading those files into the loader. ReadFiles' result is
        // not checked here.
        reader.LoadDeviceProperties(device);
        if (!reader.ValidateFolder(device, folder, callback)) throw new InvalidOperationException("not valid");
        reader.ReadFiles(loader, device.Device.Files, callback);
        return loader;
    }

    public static double Total(IfoRegion region, string sensor)
    {
        // Sums one sensor over every site of the region. The tests choose distinct values so that
        // the total shows which sites were kept.
        return region.Sites.Sum(s => s.Values[sensor]);
    }
}
