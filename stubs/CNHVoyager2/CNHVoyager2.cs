// Stand-in for the display's card library (CNHVoyager2), which cannot be had here. It reads a card
// folder (a *.cn1 folder or one named Repository) from disk: the card is the XML file card.xml in
// that folder, in the format that README.md describes. Only the members that vyg2FOD calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CNHVoyager2
{
    public enum CNHV2OperationType
    {
        cnhV2OperationTypeGrainTransfer, cnhV2OperationTypeCottonHarvesting, cnhV2OperationTypeForageHarvesting,
        CNHV2OperationType_Planting, CNHV2OperationType_Seeding, CNHV2OperationType_PlantingCheckRow,
        CNHV2OperationType_Spreading, CNHV2OperationType_SpreadingFeedback, CNHV2OperationType_SprayingSection
    }

    public enum CNHV2DatasetType
    {
        CNHV2_DS_GPS_PER_DEVICE, CNHV2_DS_PICKER_PER_DEVICE, CNHV2_DS_FORAGE_HARVESTER_PER_DEVICE,
        CNHV2DatasetType_ApplicationRateDef, CNHV2DatasetType_SiteVerificationDef
    }

    public enum CNHV2PropertyType
    {
        CNHV2_P_DEVICE_SERIAL_NUMBER, CNHV2_P_PRODUCT_ID, CNHV2_P_PRODUCT_NAME,
        CNHV2_P_PRODUCT_STATE, CNHV2Property_ProductForm = CNHV2_P_PRODUCT_STATE,
        CNHV2_P_PRODUCT_USAGE, CNHV2_P_YIELD, CNHV2_P_TURNOUT_NO_BURR_REMOVER, CNHV2Property_ImplementWidth,
        CNHV2Property_SectionWidth, CNHV2Property_SectionXOffset, CNHV2Property_SectionYOffset,
        CNHV2Property_SectionAppRate, CNHV2Property_SectionWorkStatus
    }

    public enum CNHV2AttributeType { CNHV2_A_MASS_PER_TIME, CNHV2_A_MOISTURE, CNHV2_A_WEIGHT, CNHV2_A_APPLICATION_RATE }

    public enum CNHV2GPSFixStatus { CNHV2_GPS_NO_FIX, CNHV2_GPS_FIX }

    public enum CNHV2WorkStatusType { CNHV2_WS_NOT_WORKING, CNHV2_WS_PROCESS_AREA }

    // The raw product-form codes of the card; each pair of names is one code.
    public enum CNHV2ProductForm
    {
        CNHV2ProductForm_Granular = 0, CNHV2_PF_GRANULES = 0,
        CNHV2ProductForm_Dry = 1, CNHV2_PF_DRY_POWDER = 1,
        CNHV2ProductForm_Powder = 2, CNHV2_PF_PELLET = 2,
        CNHV2ProductForm_Pellet = 3, CNHV2_PF_SLURRY = 3,
        CNHV2ProductForm_Chopped = 4, CNHV2_PF_SOLID = 4,
        CNHV2ProductForm_Liquid = 5, CNHV2_PF_LIQUID = 5,
        CNHV2ProductForm_Generic = 65535, CNHV2_PF_UNKNOWN = 65535
    }

    public enum CNHV2ProductUsage
    {
        CNHV2_PU_UNDEFINED = 0, CNHV2_PU_FERTILIZER = 1, CNHV2_PU_CHEMICAL = 2, CNHV2_PU_INOCULANT = 3,
        CNHV2_PU_SEED = 4, CNHV2_PU_IRRIGATION = 5, CNHV2_PU_FERTILIZER_AMENDMENT = 6,
        CNHV2_PU_CHEMICAL_ADJUVANT = 7, CNHV2_PU_UNKNOWN = 65535
    }

    public interface ICNHV2Card
    {
        void OpenCard(string path);
        CNHV2Collection<ICNHV2Farm> FarmCollection { get; }
        CNHV2GrowerCollection GrowerCollection { get; }
        CNHV2ProductCollection ProductCollection { get; }
    }

    public interface ICNHV2Farm
    {
        string Name { get; }
        string SUID { get; }
        string GrowerSUID { get; }
        string GrowerName { get; }
        CNHV2Collection<ICNHV2Field> FieldCollection { get; }
    }

    public interface ICNHV2Field
    {
        string Name { get; }
        string SUID { get; }
        CNHV2Collection<ICNHV2Task> TaskCollection { get; }
    }

    public interface ICNHV2Task
    {
        string Name { get; }
        string SUID { get; }
        CNHV2OperationType OperationType { get; }
        string OperationName { get; }
        DateTime TaskStartTime { get; }
        double AreaSummary { get; }
        int CropID { get; }
        string TagName { get; }
        string OperatorName { get; }
        string ImplementName { get; }
        double InWorkDistance { get; }
        int InWorkSampleCount { get; }
        CNHV2Collection<ICNHV2Dataset> DatasetCollection { get; }
    }

    public interface ICNHV2Dataset
    {
        CNHV2DatasetType Type { get; }
        CNHV2PropertyCollection PropertyCollection { get; }
        CNHV2Collection<ICNHV2DatasetSample> DatasetSampleCollection { get; }
        void FreeSampleCollection();
    }

    public interface ICNHV2DatasetSample
    {
        int ID { get; }
        DateTime Timestamp { get; }
        double Longitude { get; }
        double Latitude { get; }
        double Heading { get; }
        double Elevation { get; }
        double Distance { get; }
        double Width { get; }
        double SamplingInterval { get; }
        CNHV2WorkStatusType WorkStatus { get; }
        CNHV2GPSFixStatus GPSFixStatus { get; }
        CNHV2AttributeCollection AttributeCollection { get; }
        CNHV2Collection<ICNHV2SampleSection> SampleSectionCollection { get; }
    }

    public interface ICNHV2SampleSection
    {
        CNHV2PropertyCollection PropertyCollection { get; }
        CNHV2Collection<ICNHV2SampleSubSection> SampleSubSectionCollection { get; }
    }

    public interface ICNHV2SampleSubSection
    {
        CNHV2PropertyCollection PropertyCollection { get; }
    }

    public interface ICNHV2Property
    {
        CNHV2PropertyType Type { get; }
        object Value { get; }
    }

    /// <summary>A card collection: enumerable, and indexed from 1 as the display's are.</summary>
    public class CNHV2Collection<T> : IEnumerable
    {
        private readonly List<T> _items;
        internal CNHV2Collection(IEnumerable<T> items) { _items = items.ToList(); }
        public int Count { get { return _items.Count; } }
        public T this[int index] { get { return _items[index - 1]; } }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }

        protected bool Find(Func<T, bool> match, ref T found)
        {
            foreach (T item in _items)
                if (match(item)) { found = item; return true; }
            return false;
        }
    }

    public class CNHV2GrowerCollection : CNHV2Collection<CNHV2Grower>
    {
        internal CNHV2GrowerCollection(IEnumerable<CNHV2Grower> items) : base(items) { }
        public bool IsGrowerInColl(ref string suid, ref CNHV2Grower grower)
        {
            string key = suid;
            return Find(g => g.SUID == key, ref grower);
        }
    }

    public class CNHV2ProductCollection : CNHV2Collection<CNHV2Product>
    {
        internal CNHV2ProductCollection(IEnumerable<CNHV2Product> items) : base(items) { }
        public bool IsProductInColl(ref string suid, ref CNHV2Product product)
        {
            string key = suid;
            return Find(p => p.SUID == key, ref product);
        }
    }

    public class CNHV2PropertyCollection : CNHV2Collection<CNHV2Property>
    {
        internal CNHV2PropertyCollection(XElement owner) : base(owner.Elements("Property").Select(x => new CNHV2Property(x))) { }
        public bool IsPropertyInColl(CNHV2PropertyType type, ref CNHV2Property property)
        {
            return Find(p => p.Type == type, ref property);
        }
    }

    public class CNHV2AttributeCollection : CNHV2Collection<CNHV2Attribute>
    {
        internal CNHV2AttributeCollection(XElement owner) : base(owner.Elements("Attribute").Select(x => new CNHV2Attribute(x))) { }
        public bool IsAttributeInColl(CNHV2AttributeType type, ref CNHV2Attribute attribute)
        {
            return Find(a => a.Type == type, ref attribute);
        }
    }

    public class CNHV2Grower
    {
        internal CNHV2Grower(XElement x) { Name = CNHV2Card.Text(x, "Name"); SUID = CNHV2Card.Text(x, "SUID"); }
        public string Name { get; private set; }
        public string SUID { get; private set; }
    }

    public class CNHV2Product
    {
        internal CNHV2Product(XElement x)
        {
            SUID = CNHV2Card.Text(x, "SUID");
            Name = CNHV2Card.Text(x, "Name");
            Form = CNHV2Card.Enum<CNHV2ProductForm>(x, "Form");
            Usage = CNHV2Card.Enum<CNHV2ProductUsage>(x, "Usage");
        }
        public string SUID { get; private set; }
        public string Name { get; private set; }
        public CNHV2ProductForm Form { get; private set; }
        public CNHV2ProductUsage Usage { get; private set; }
    }

    public class CNHV2Property : ICNHV2Property
    {
        internal CNHV2Property(XElement x)
        {
            Type = CNHV2Card.Enum<CNHV2PropertyType>(x, "Type");
            // Form, state, usage and work status codes are whole numbers.
            if (Type == CNHV2PropertyType.CNHV2_P_PRODUCT_STATE || Type == CNHV2PropertyType.CNHV2_P_PRODUCT_USAGE
                || Type == CNHV2PropertyType.CNHV2Property_SectionWorkStatus)
                Value = int.Parse(CNHV2Card.Text(x, "Value"), CultureInfo.InvariantCulture);
            else
                Value = CNHV2Card.Value(x);
        }
        public CNHV2PropertyType Type { get; private set; }
        public object Value { get; private set; }
    }

    public class CNHV2Attribute
    {
        internal CNHV2Attribute(XElement x)
        {
            Type = CNHV2Card.Enum<CNHV2AttributeType>(x, "Type");
            Value = CNHV2Card.Value(x);
        }
        public CNHV2AttributeType Type { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>The card of one folder, read from its card.xml by OpenCard.</summary>
    public class CNHV2Card : ICNHV2Card
    {
        public const string FileName = "card.xml";
        private XElement _root = new XElement("Card");

        public void OpenCard(string path)
        {
            _root = XDocument.Load(Path.Combine(path, FileName)).Root;
        }

        public CNHV2Collection<ICNHV2Farm> FarmCollection
        {
            get { return new CNHV2Collection<ICNHV2Farm>(_root.Elements("Farm").Select(x => (ICNHV2Farm)new Farm(x))); }
        }

        public CNHV2GrowerCollection GrowerCollection
        {
            get { return new CNHV2GrowerCollection(_root.Elements("Grower").Select(x => new CNHV2Grower(x))); }
        }

        public CNHV2ProductCollection ProductCollection
        {
            get { return new CNHV2ProductCollection(_root.Elements("Product").Select(x => new CNHV2Product(x))); }
        }

        internal static string Text(XElement x, string name)
        {
            XAttribute a = x.Attribute(name);
            return a == null ? "" : a.Value;
        }

        internal static double Number(XElement x, string name)
        {
            string text = Text(x, name);
            return text.Length == 0 ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>The Value attribute: a double where it is a number, else its text.</summary>
        internal static object Value(XElement x)
        {
            string text = Text(x, "Value");
            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            return text;
        }

        internal static T Enum<T>(XElement x, string name)
        {
            string text = Text(x, name);
            return text.Length == 0 ? default(T) : (T)System.Enum.Parse(typeof(T), text);
        }

        internal static CNHV2Collection<T> Children<T>(XElement x, string name, Func<XElement, T> make)
        {
            return new CNHV2Collection<T>(x.Elements(name).Select(make));
        }
    }

    class Farm : ICNHV2Farm
    {
        private readonly XElement _x;
        internal Farm(XElement x) { _x = x; }
        public string Name { get { return CNHV2Card.Text(_x, "Name"); } }
        public string SUID { get { return CNHV2Card.Text(_x, "SUID"); } }
        public string GrowerSUID { get { return CNHV2Card.Text(_x, "GrowerSUID"); } }
        public string GrowerName { get { return CNHV2Card.Text(_x, "GrowerName"); } }
        public CNHV2Collection<ICNHV2Field> FieldCollection
        {
            get { return CNHV2Card.Children<ICNHV2Field>(_x, "Field", x => new Field(x)); }
        }
    }

    class Field : ICNHV2Field
    {
        private readonly XElement _x;
        internal Field(XElement x) { _x = x; }
        public string Name { get { return CNHV2Card.Text(_x, "Name"); } }
        public string SUID { get { return CNHV2Card.Text(_x, "SUID"); } }
        public CNHV2Collection<ICNHV2Task> TaskCollection
        {
            get { return CNHV2Card.Children<ICNHV2Task>(_x, "Task", x => new Task(x)); }
        }
    }

    class Task : ICNHV2Task
    {
        private readonly XElement _x;
        private CNHV2Collection<ICNHV2Dataset> _datasets;
        internal Task(XElement x) { _x = x; }
        public string Name { get { return CNHV2Card.Text(_x, "Name"); } }
        public string SUID { get { return CNHV2Card.Text(_x, "SUID"); } }
        public CNHV2OperationType OperationType { get { return CNHV2Card.Enum<CNHV2OperationType>(_x, "OperationType"); } }
        public string OperationName { get { return CNHV2Card.Text(_x, "OperationName"); } }
        public DateTime TaskStartTime { get { return DateTime.Parse(CNHV2Card.Text(_x, "TaskStartTime"), CultureInfo.InvariantCulture); } }
        // The area worked, in hectares.
        public double AreaSummary { get { return CNHV2Card.Number(_x, "AreaSummary"); } }
        public int CropID { get { return (int)CNHV2Card.Number(_x, "CropID"); } }
        public string TagName { get { return CNHV2Card.Text(_x, "TagName"); } }
        public string OperatorName { get { return CNHV2Card.Text(_x, "OperatorName"); } }
        public string ImplementName { get { return CNHV2Card.Text(_x, "ImplementName"); } }
        public double InWorkDistance { get { return CNHV2Card.Number(_x, "InWorkDistance"); } }
        public int InWorkSampleCount { get { return (int)CNHV2Card.Number(_x, "InWorkSampleCount"); } }
        public CNHV2Collection<ICNHV2Dataset> DatasetCollection
        {
            get { return _datasets ?? (_datasets = CNHV2Card.Children<ICNHV2Dataset>(_x, "Dataset", x => new Dataset(x))); }
        }
    }

    class Dataset : ICNHV2Dataset
    {
        private readonly XElement _x;
        private CNHV2Collection<ICNHV2DatasetSample> _samples;
        internal Dataset(XElement x) { _x = x; PropertyCollection = new CNHV2PropertyCollection(x); }
        public CNHV2DatasetType Type { get { return CNHV2Card.Enum<CNHV2DatasetType>(_x, "Type"); } }
        public CNHV2PropertyCollection PropertyCollection { get; private set; }
        // Samples are read when first asked for, and again after FreeSampleCollection.
        public CNHV2Collection<ICNHV2DatasetSample> DatasetSampleCollection
        {
            get { return _samples ?? (_samples = CNHV2Card.Children<ICNHV2DatasetSample>(_x, "Sample", x => new DatasetSample(x))); }
        }
        public void FreeSampleCollection() { _samples = null; }
    }

    class DatasetSample : ICNHV2DatasetSample
    {
        internal DatasetSample(XElement x)
        {
            ID = (int)CNHV2Card.Number(x, "ID");
            Timestamp = DateTime.Parse(CNHV2Card.Text(x, "Timestamp"), CultureInfo.InvariantCulture);
            Longitude = CNHV2Card.Number(x, "Longitude");
            Latitude = CNHV2Card.Number(x, "Latitude");
            Heading = CNHV2Card.Number(x, "Heading");
            Elevation = CNHV2Card.Number(x, "Elevation");
            Distance = CNHV2Card.Number(x, "Distance");
            Width = CNHV2Card.Number(x, "Width");
            SamplingInterval = CNHV2Card.Number(x, "SamplingInterval");
            WorkStatus = CNHV2Card.Enum<CNHV2WorkStatusType>(x, "WorkStatus");
            GPSFixStatus = CNHV2Card.Enum<CNHV2GPSFixStatus>(x, "GPSFixStatus");
            AttributeCollection = new CNHV2AttributeCollection(x);
            SampleSectionCollection = CNHV2Card.Children<ICNHV2SampleSection>(x, "Section", s => new SampleSection(s));
        }
        public int ID { get; private set; }
        public DateTime Timestamp { get; private set; }
        public double Longitude { get; private set; }
        public double Latitude { get; private set; }
        public double Heading { get; private set; }
        public double Elevation { get; private set; }
        public double Distance { get; private set; }
        public double Width { get; private set; }
        public double SamplingInterval { get; private set; }
        public CNHV2WorkStatusType WorkStatus { get; private set; }
        public CNHV2GPSFixStatus GPSFixStatus { get; private set; }
        public CNHV2AttributeCollection AttributeCollection { get; private set; }
        public CNHV2Collection<ICNHV2SampleSection> SampleSectionCollection { get; private set; }
    }

    class SampleSection : ICNHV2SampleSection
    {
        internal SampleSection(XElement x)
        {
            PropertyCollection = new CNHV2PropertyCollection(x);
            SampleSubSectionCollection = CNHV2Card.Children<ICNHV2SampleSubSection>(x, "SubSection", s => new SampleSubSection(s));
        }
        public CNHV2PropertyCollection PropertyCollection { get; private set; }
        public CNHV2Collection<ICNHV2SampleSubSection> SampleSubSectionCollection { get; private set; }
    }

    class SampleSubSection : ICNHV2SampleSubSection
    {
        internal SampleSubSection(XElement x) { PropertyCollection = new CNHV2PropertyCollection(x); }
        public CNHV2PropertyCollection PropertyCollection { get; private set; }
    }
}
