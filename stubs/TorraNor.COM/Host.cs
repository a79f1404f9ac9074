// Stand-in for the farm-data host program, which cannot be had here: plain in-memory classes that do
// the host's part when it loads vyg2FOD. They keep the property lists, the listed files, the progress
// reported, and the summary a reader fills: domains, machines, products and, per region, the sites
// with each sensor's value and each component's engaged state at that site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TorraNor.COM.UOM;

namespace TorraNor.COM.FODM
{
    /// <summary>Enumerable in the order added; [i] counts from 1; [key] is null for a missing key.</summary>
    public class foCollection<T> : IEnumerable where T : class, IfoKeyed
    {
        private readonly List<T> _items = new List<T>();
        public int Count { get { return _items.Count; } }
        public T this[int index] { get { return _items[index - 1]; } }
        public T this[string key] { get { return _items.Find(i => i.Key == key); } }
        public void Add(T item) { _items.Add(item); }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class foProperty : IfoProperty
    {
        internal foProperty(string key, string name, object value) { Key = key; Name = name; Value = value; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public object Value { get; set; }
    }

    [ProgId("FODM.foProperties")]
    public class foProperties : foCollection<IfoProperty>, IfoProperties
    {
        public IfoProperty Create(string key, string name, object value)
        {
            IfoProperty property = new foProperty(key, name, value);
            Add(property);
            return property;
        }

        internal void Set(string key, object value)
        {
            IfoProperty property = this[key];
            if (property == null) Create(key, key, value);
            else property.Value = value;
        }
    }

    public class foFiles : foCollection<IfoFile>, IfoFiles { }

    public class foDevice : IfoDevice
    {
        private readonly foFiles _files = new foFiles();
        public IfoFiles Files { get { return _files; } }
    }

    public class foDeviceLoader : IfoDeviceLoader
    {
        private readonly foDevice _device = new foDevice();
        public readonly foProperties DeviceProperties = new foProperties();
        public readonly List<string> Columns = new List<string>();
        public IfoDevice Device { get { return _device; } }
        public void AddDeviceProperty(string key, string name, string value) { DeviceProperties.Create(key, name, value); }
        public void AddFilesProperty(string key, string name, int width, FODM_ColumnAlignments alignment, bool visible) { Columns.Add(key); }
    }

    /// <summary>Records the progress reported; Progress answers Answer, true unless a caller sets it.</summary>
    public class foCallBack : IfoCallBack
    {
        public bool Answer = true;
        public readonly List<long> Reported = new List<long>();
        public void StartProgress(FODM_ProgressTypes type, int min, int max) { }
        public bool Progress(long value) { Reported.Add(value); return Answer; }
        public void EndProgress() { }
    }

    public class foDomain : IfoDomain
    {
        internal foDomain(string key, string name, FODM_DomainTypes type, string parentKey)
        {
            Key = key; Name = name; DomainType = type; ParentKey = parentKey;
        }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public FODM_DomainTypes DomainType { get; private set; }
        public string ParentKey { get; private set; }
    }

    public class foProduct : IfoProduct
    {
        internal foProduct(string key, string name, ImpsUOM uom) { Key = key; Name = name; UOM = uom; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public ImpsUOM UOM { get; private set; }
        public FODM_ProductForms ProductForm { get; set; }
        public FODM_ProductTypes ProductType { get; set; }
    }

    /// <summary>A machine part; its key is the machine's key followed by the part's own key.</summary>
    public class foPart : IfoPart
    {
        internal foPart(foMachine machine, string key, string name, object parent)
        {
            Machine = machine ?? (foMachine)this;
            Key = machine == null ? key : machine.Key + key;
            Name = name;
            Parent = parent;
        }
        public foMachine Machine { get; private set; }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public object Parent { get; private set; }
        public object XREF { get; set; }
    }

    public class foOffset : IfoOffset
    {
        public MPS_UOM_Units Unit;
        public double Lateral, Inline, Vertical, Width;
        public void Initialize(MPS_UOM_Units unit, double lateral, double inline, double vertical, double width)
        {
            Unit = unit; Lateral = lateral; Inline = inline; Vertical = vertical; Width = width;
        }
    }

    public class foMachine : foPart, IfoMachine
    {
        private readonly ImpsUOMValue _maxWidth = new mpsUOMFactory().GetUOMValue2(MPS_UOM_Units.UNITS_DISTANCE);
        private readonly foOffset _offset = new foOffset();
        private readonly foCollection<IfoPart> _parts = new foCollection<IfoPart>();
        internal foMachine(string key, string name) : base(null, key, name, null) { }
        public ImpsUOMValue MaxWidth { get { return _maxWidth; } }
        public IfoOffset Offset { get { return _offset; } }
        public foCollection<IfoPart> Parts { get { return _parts; } }
    }

    public class foContainer : foPart, IfoContainer
    {
        internal foContainer(foMachine machine, string key, string name, object parent) : base(machine, key, name, parent) { }
    }

    public class foComponent : foPart, IfoComponent
    {
        internal foComponent(foMachine machine, string key, string name, object parent, ImpsUOM uom, double lateral, double width, double inline)
            : base(machine, key, name, parent)
        {
            UOM = uom; LateralOffset = lateral; Width = width; InlineOffset = inline;
        }
        public ImpsUOM UOM { get; private set; }
        public double LateralOffset { get; private set; }
        public double Width { get; private set; }
        public double InlineOffset { get; private set; }
    }

    public class foSensor : foPart, IfoSensor
    {
        internal foSensor(foMachine machine, string key, string name, object parent, ImpsUOMValue units, IfoSensor master, IfoContainer container)
            : base(machine, key, name, parent)
        {
            DefaultValue = units; Master = master; Container = container;
        }
        public ImpsUOMValue DefaultValue { get; private set; }
        public IfoSensor Master { get; private set; }
        public IfoContainer Container { get; private set; }
    }

    /// <summary>The use in one region of a machine, a container, a component, a sensor or a product.</summary>
    public class foUse : IfoMachineUse, IfoContainerUse, IfoComponentUse, IfoSensorUse, IfoProductUse
    {
        private readonly foCollection<IfoProductUse> _productUses = new foCollection<IfoProductUse>();
        internal foUse(IfoKeyed target)
        {
            Target = target;
            Engaged = true;
            IfoSensor sensor = target as IfoSensor;
            if (sensor != null)
                Value = new mpsUOMFactory().GetUOMValueEx(sensor.DefaultValue.Unit, sensor.DefaultValue.Unit2, sensor.DefaultValue.Value);
        }
        public IfoKeyed Target { get; private set; }
        public string Key { get { return Target.Key; } }
        public string Name { get { return Target.Name; } }
        public IfoMachine Machine { get { return Target as IfoMachine; } }
        public IfoContainer Container { get { return Target as IfoContainer; } }
        public IfoComponent Component { get { return Target as IfoComponent; } }
        public IfoSensor Sensor { get { return Target as IfoSensor; } }
        public IfoProduct Product { get { return Target as IfoProduct; } }
        public ImpsUOMValue Value { get; private set; }
        public bool Engaged { get; internal set; }
        public foCollection<IfoProductUse> ProductUses { get { return _productUses; } }
    }

    /// <summary>One site of a region, with what Update recorded against it.</summary>
    public class foSite
    {
        public double Longitude, Latitude, Timestamp, Heading, Interval, Distance, Width, Elevation;
        public FODM_MappableStates State;
        public bool Engaged;
        public readonly Dictionary<string, double> Values = new Dictionary<string, double>();
        public readonly Dictionary<string, bool> ComponentsEngaged = new Dictionary<string, bool>();
    }

    public class foRegion : IfoRegion, IfoRegionLoader
    {
        private readonly foCollection<IfoMachineUse> _machineUses = new foCollection<IfoMachineUse>();
        private readonly foCollection<IfoContainerUse> _containerUses = new foCollection<IfoContainerUse>();
        private readonly foCollection<IfoComponentUse> _componentUses = new foCollection<IfoComponentUse>();
        private readonly foCollection<IfoSensorUse> _sensorUses = new foCollection<IfoSensorUse>();
        private readonly foCollection<IfoProductUse> _productUses = new foCollection<IfoProductUse>();
        private readonly List<foSite> _sites = new List<foSite>();

        internal foRegion(string name, IfoDomain domain, string description)
        {
            Key = name; Name = name; Domain = domain; Description = description;
        }
        public string Key { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public IfoDomain Domain { get; private set; }
        public IfoRegion Region { get { return this; } }
        public foCollection<IfoMachineUse> MachineUses { get { return _machineUses; } }
        public foCollection<IfoContainerUse> ContainerUses { get { return _containerUses; } }
        public foCollection<IfoComponentUse> ComponentUses { get { return _componentUses; } }
        public foCollection<IfoSensorUse> SensorUses { get { return _sensorUses; } }
        public foCollection<IfoProductUse> ProductUses { get { return _productUses; } }
        public List<foSite> Sites { get { return _sites; } }

        public IfoMachineUse AddMachineUse(IfoMachine machine, object parent, string name, bool primary)
        {
            foUse use = new foUse(machine);
            _machineUses.Add(use);
            foreach (IfoPart part in machine.Parts)
            {
                if (part is IfoContainer) _containerUses.Add(new foUse(part));
                else if (part is IfoComponent) _componentUses.Add(new foUse(part));
                else if (part is IfoSensor) _sensorUses.Add(new foUse(part));
            }
            return use;
        }

        public IfoProductUse AddProductUse(IfoProduct product)
        {
            foUse use = new foUse(product);
            _productUses.Add(use);
            return use;
        }

        public void LinkProductToContainer(IfoProductUse productUse, IfoContainerUse containerUse, double ratio)
        {
            containerUse.ProductUses.Add(productUse);
        }

        public void SetComponentUseEngaged(string key, bool engaged)
        {
            ((foUse)_componentUses[key]).Engaged = engaged;
        }

        public void AddFCDSite(double longitude, double latitude, double timestamp, FODM_MappableStates state, bool engaged, double heading,
            ImpsUOMValue interval, ImpsUOMValue distance, ImpsUOMValue width, ImpsUOMValue elevation)
        {
            _sites.Add(new foSite
            {
                Longitude = longitude, Latitude = latitude, Timestamp = timestamp, State = state, Engaged = engaged, Heading = heading,
                Interval = interval.Value, Distance = distance.Value, Width = width.Value, Elevation = elevation.Value
            });
        }

        public void Update()
        {
            foSite site = _sites[_sites.Count - 1];
            foreach (IfoSensorUse use in _sensorUses) site.Values[use.Key] = use.Value.Value;
            foreach (IfoComponentUse use in _componentUses) site.ComponentsEngaged[use.Key] = use.Engaged;
        }
    }

    public class foSummary : IfoSummary3
    {
        private readonly foCollection<IfoDomain> _domains = new foCollection<IfoDomain>();
        private readonly foCollection<IfoMachine> _machines = new foCollection<IfoMachine>();
        private readonly foCollection<IfoProduct> _products = new foCollection<IfoProduct>();
        private readonly foCollection<IfoRegion> _regions = new foCollection<IfoRegion>();
        public foCollection<IfoDomain> Domains { get { return _domains; } }
        public foCollection<IfoMachine> Machines { get { return _machines; } }
        public foCollection<IfoProduct> Products { get { return _products; } }
        public foCollection<IfoRegion> Regions { get { return _regions; } }
    }

    public class foSummaryLoader : IfoSummaryLoader3
    {
        private readonly foSummary _summary = new foSummary();
        public readonly foProperties DeviceProperties = new foProperties();
        public IfoSummary3 Summary { get { return _summary; } }

        public void UpdateDeviceProperty(string key, string value) { DeviceProperties.Set(key, value); }

        public IfoDomain AddDomain(string key, string name, FODM_DomainTypes type, string parentKey, string description)
        {
            IfoDomain domain = new foDomain(key, name, type, parentKey);
            _summary.Domains.Add(domain);
            return domain;
        }

        /// <summary>Null when a machine of that key exists already.</summary>
        public IfoMachine AddMachine(string key, string name, string description, bool primary)
        {
            if (_summary.Machines[key] != null) return null;
            IfoMachine machine = new foMachine(key, name);
            _summary.Machines.Add(machine);
            return machine;
        }

        private static T AddPart<T>(IfoPart parent, T part) where T : foPart
        {
            ((foPart)parent).Machine.Parts.Add(part);
            return part;
        }

        public IfoContainer AddContainer(IfoPart parent, string key, string name, string description, ImpsUOMValue capacity)
        {
            return AddPart(parent, new foContainer(((foPart)parent).Machine, key, name, parent));
        }

        public IfoComponent AddComponent(IfoPart parent, string key, string name, string description, ImpsUOM uom,
            double lateralOffset, double width, double inlineOffset, double verticalOffset, FODM_SourceModes mode, FODM_SourceModes mode2)
        {
            return AddPart(parent, new foComponent(((foPart)parent).Machine, key, name, parent, uom, lateralOffset, width, inlineOffset));
        }

        public IfoSensor AddSensor(IfoComponent component, string key, string name, string description, string type, ImpsUOMValue units,
            bool isRate, bool isTotal, object source = null, IfoContainer container = null)
        {
            return AddPart(component, new foSensor(((foPart)component).Machine, key, name, component, units, null, container));
        }

        /// <summary>A slave sensor shares its master's units.</summary>
        public IfoSensor AddSlaveSensor(IfoComponent component, string key, string name, string description, IfoSensor master, IfoContainer container)
        {
            ImpsUOMValue units = new mpsUOMFactory().GetUOMValue(master.DefaultValue.Unit, master.DefaultValue.Unit2);
            return AddPart(component, new foSensor(((foPart)component).Machine, key, name, component, units, master, container));
        }

        public IfoProduct AddProduct(string key, string name, string description, ImpsUOM uom)
        {
            IfoProduct product = new foProduct(key, name, uom);
            _summary.Products.Add(product);
            return product;
        }

        public IfoProduct AddProductEx(string key, string name, string description, ImpsCommodityUOM uom, FODM_ProductTypes type, FODM_ProductForms form)
        {
            IfoProduct product = AddProduct(key, name, description, uom);
            product.ProductType = type;
            product.ProductForm = form;
            return product;
        }

        /// <summary>The region of that name, made the first time it is asked for.</summary>
        public IfoRegionLoader GetRegion(string name, int index, IfoDomain domain, string description)
        {
            foRegion region = (foRegion)_summary.Regions[name];
            if (region == null)
            {
                region = new foRegion(name, domain, description);
                _summary.Regions.Add(region);
            }
            return region;
        }
    }
}
