using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using COMLOAD= TorraNor.COM.FODM;
using COMMON= TorraNor.COM;
using CNHVoyager2;
using System.Diagnostics;

// Log  vyg source-card based log file format

namespace TorraNor.FODDs.vyg2FOD
{
    [Serializable]
    [Guid("50fd90a8-f773-4d0b-b1c5-8102f4435561")]
    [ProgId("vyg2FOD.vyg2File")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class vyg2File : COMLOAD.IfoFile, _vyg2File
    {
        private DirectoryInfo _file = null;
        private ICNHV2Card _card = null;
        private Grower _grower = null;
        private ICNHV2Farm _farm = null;
        private ICNHV2Field _field = null;
        private ICNHV2Task _task = null;
        private Crop _crop = null;
        private Boolean _cartesian = false;
        private Boolean _selected = true;
        private String _projectionCode = "";
        private COMLOAD.IfoProperties _properties = null;
        private Object _tag = null;


        //------------------------------------------------------------
        internal vyg2File(DirectoryInfo file, ICNHV2Card card, Grower grower, ICNHV2Farm farm, ICNHV2Field field, ICNHV2Task task)
        {
            LoadData(file, card, grower, farm, field, task);
        }

        //------------------------------------------------------------
        internal void LoadData(DirectoryInfo file, ICNHV2Card card, Grower grower, ICNHV2Farm farm, ICNHV2Field field, ICNHV2Task task)
        {
            _properties = Globals.Instance.CreateObject("FODM.foProperties") as COMLOAD.IfoProperties;
            
            File = file;
            Card = card;
            Grower = grower;
            Farm = farm;
            Field = field;
            Task = task;
        }

        //------------------------------------------------------------
        internal DirectoryInfo File
        {
            get { return _file; }
            set { _file = value; }
        }

        //------------------------------------------------------------
        internal ICNHV2Card Card
        {
            get { return _card; }
            set { _card = value; }
        }

        //------------------------------------------------------------
        internal Grower Grower
        {
            get { return _grower; }
            set
            {
                _grower = value;
                if (_grower != null)
                    AddPropertyValue("Grower", _grower.Name);
                else
                    AddPropertyValue("Grower", "Undefined Grower");
            }
        }

        //------------------------------------------------------------
        internal ICNHV2Farm Farm
        {
            get { return _farm; }
            set
            {
                _farm = value;
                AddPropertyValue("Farm", _farm.Name);
            }
        }

        //------------------------------------------------------------
        internal ICNHV2Field Field
        {
            get { return _field; }
            set
            {
                _field = value;
                AddPropertyValue("Field", _field.Name);
            }
        }

        //------------------------------------------------------------
        internal ICNHV2Task Task
        {
            get { return _task; }
            set
            {
                _task = value;
                AddPropertyValue("Task", _task.OperationName);
                AddPropertyValue("StartTime", _task.TaskStartTime.ToString());
                AddPropertyValue("Acres", Globals.Instance.UOM.Convert(Task.AreaSummary, Globals.Instance.UOM.GetUOM2(COMMON.UOM.MPS_UOM_Units.UNITS_HECTARES), Globals.Instance.UOM.GetUOM2(COMMON.UOM.MPS_UOM_Units.UNITS_ACREAGE)).ToString("n2"));

                Crop = Globals.Instance.Crops[_task.CropID];
                AddPropertyValue("LogName", LogName);
                AddPropertyValue("Season", _task.TaskStartTime.Year.ToString());
            }
        }

        internal String LogName
        {
            get { return Name + "_" + _task.SUID; }
        }

        //------------------------------------------------------------
        internal Crop Crop
        {
            get { return _crop; }
            set
            {
                _crop = value;
                if (_crop != null)
                    AddPropertyValue("Crop", _crop.Name);
                else
                    AddPropertyValue("Crop", "");
            }
        }

        //------------------------------------------------------------
        internal Boolean IsValid
        {
            get { return _file != null; }
        }

        //------------------------------------------------------------
        private void AddPropertyValue(String key, String value)
        {
            COMLOAD.IfoProperty property = _properties[key];
            if (property == null)
                _properties.Create(key, key, value);
            else
                property.Value = value;
        }

        //------------------------------------------------------------
        #region IfoFile Members
        public Boolean Cartesian
        {
            get { return _cartesian; }
        }

        //------------------------------------------------------------
        public String Extension
        {
            get { return _file != null ? _file.Extension : ""; }
        }

        //------------------------------------------------------------
        public String Folder
        {
            get { return _file != null ? _file.Parent.Name : ""; }
        }

        //------------------------------------------------------------
        public String FullPath
        {
            get { return _file != null ? _file.FullName : ""; }
        }

        //------------------------------------------------------------
        public String Key
        {
            get { return LogName; }
        }

        //------------------------------------------------------------
        public String Name
        {
            get { return _file != null ? _file.Name.Substring(0, _file.Name.Length - 4) : ""; }
        }

        //------------------------------------------------------------
        public String ProjectionCode
        {
            get { return _projectionCode; }
        }

        //------------------------------------------------------------
        public COMLOAD.IfoProperties Properties
        {
            get { return _properties; }
        }

        //------------------------------------------------------------
        public Boolean Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        //------------------------------------------------------------
        public Object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
        #endregion


        //------------------------------------------------------------
        internal Boolean ReadAsHarvest(FODMCallbackForwarder cb, COMLOAD.IfoSummaryLoader3 sl)
        {
            COMMON.UOM.ImpsUOMValue mAccum = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mDist = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mWidth = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mElev = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DEGREES, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mFlow = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_TONS, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND);
            COMMON.UOM.ImpsUOMValue mMoisture = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_PERCENT, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

            Boolean cont = true;
            long lcount = 0;
            DateTime baseDateTime = new DateTime(1970,1,1);

            try
            {
                for (int i = 1; i <= _task.DatasetCollection.Count; i++)
                {
                    ICNHV2Dataset dataset = _task.DatasetCollection[i];
                    if (dataset.Type == CNHV2DatasetType.CNHV2_DS_GPS_PER_DEVICE)
                    {
                        COMLOAD.IfoDomain domain = Factory.GetDomain(sl, this.Grower, this.Farm, this.Field);
                        COMLOAD.IfoMachine cbmachine = Factory.GetHarvester(sl);
                        COMLOAD.IfoProduct product = Factory.GetGrain(sl, this.Crop);

                        sl.UpdateDeviceProperty("Grower", this.Grower.Name);
                        sl.UpdateDeviceProperty("Task", Globals.ReplaceBadCharacters(this.Task.OperationName));
                        sl.UpdateDeviceProperty("Commodity", Globals.ReplaceBadCharacters(this.Crop.Name));
                        sl.UpdateDeviceProperty("Farm", Globals.ReplaceBadCharacters(this.Farm.Name));
                        sl.UpdateDeviceProperty("Field", Globals.ReplaceBadCharacters(this.Field.Name));
                        sl.UpdateDeviceProperty("Load", Globals.ReplaceBadCharacters(this.Task.TagName.Length > 0 ? this.Task.TagName : this.Task.Name));
                        sl.UpdateDeviceProperty("Operator", Globals.ReplaceBadCharacters(this.Task.OperatorName));
                        sl.UpdateDeviceProperty("DataSet", Globals.ReplaceBadCharacters(this.Task.Name));
                        sl.UpdateDeviceProperty("Tag", Globals.ReplaceBadCharacters(this.Task.TagName));

                        foreach (ICNHV2Property property in dataset.PropertyCollection)
                        {
                            if (property.Type == CNHV2PropertyType.CNHV2_P_DEVICE_SERIAL_NUMBER)
                                sl.UpdateDeviceProperty("SerialNumber", property.Value.ToString());
                        }

                        CNHV2Property vpProduct = null;
                        if (dataset.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2_P_PRODUCT_ID, ref vpProduct))
                        {
                            String productID = vpProduct.Value.ToString();

                            CNHV2Product cbVoyagerProduct = null;
                            _card.ProductCollection.IsProductInColl(ref productID, ref cbVoyagerProduct);

                            if (cbVoyagerProduct != null)
                                sl.UpdateDeviceProperty("Variety", Globals.ReplaceBadCharacters(cbVoyagerProduct.Name));
                        }

                        COMLOAD.IfoRegionLoader region = sl.GetRegion(this.LogName, 0, domain, this.Task.OperationName);
                        if (region.Region.MachineUses.Count == 0)
                        {
                            region.AddMachineUse(cbmachine, null, "", true);
                            COMLOAD.IfoProductUse grainUse = region.AddProductUse(product);
                            COMLOAD.IfoContainerUse container = region.Region.ContainerUses[1];
                            region.LinkProductToContainer(grainUse, container, 1.0);
                        }

                        mFlow = (COMMON.UOM.ImpsUOMValue)region.Region.SensorUses["VYG2Combine/GrainFlow"].Value;
                        mMoisture = (COMMON.UOM.ImpsUOMValue)region.Region.SensorUses["VYG2Combine/GrainMoisture"].Value;

                        // Note: some logs hold samples which are out of bounds (i.e., Longitude around -120.5 and Latitude around 25.5)
                        int countProblem = 0, countMappable = 0, countBadWidth = 0, countDisengaged = 0;
                        foreach (ICNHV2DatasetSample sample in dataset.DatasetSampleCollection)
                        {
                            lcount++;
                            if (lcount % 1000 == 0)
                            {
                                cont = cb.Progress(lcount * 100 / dataset.DatasetSampleCollection.Count);
                                if (!cont) break;
                            }
                            if (sample.Longitude < -120.4 && sample.Longitude > -120.6 && sample.Latitude > 25.5 && sample.Latitude < 25.6)
                                continue;

                            double grainFlow = 0, grainMoisture = 0;
                            CNHV2Attribute attrib = null;
                            if (sample.AttributeCollection.IsAttributeInColl(CNHV2AttributeType.CNHV2_A_MASS_PER_TIME, ref attrib))
                                grainFlow = (Double)attrib.Value;
                            if (sample.AttributeCollection.IsAttributeInColl(CNHV2AttributeType.CNHV2_A_MOISTURE, ref attrib))
                                grainMoisture = (Double)attrib.Value;
                            mAccum.LoadValue(sample.SamplingInterval, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mDist.LoadValue(sample.Distance, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mWidth.LoadValue(sample.Width, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mElev.LoadValue(sample.Elevation, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mFlow.LoadValue(grainFlow, COMMON.UOM.MPS_UOM_Units.UNITS_MASS, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND);
                            mMoisture.LoadValue(grainMoisture, COMMON.UOM.MPS_UOM_Units.UNITS_PERCENT, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

                            bool IsEngaged = sample.WorkStatus == CNHV2WorkStatusType.CNHV2_WS_PROCESS_AREA;
                            COMMON.FODM.FODM_MappableStates mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                            if (!IsEngaged)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_DISENGAGED;
                                countDisengaged++;
                            }
                            else if (sample.GPSFixStatus == CNHV2GPSFixStatus.CNHV2_GPS_NO_FIX)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_UNDEFINED_DATASOURCE_PROBLEM;
                                countProblem++;
                            }
                            else if (mDist.Value < 12.0 || mWidth.Value < 12.0)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_AREA_TOO_SMALL;
                                countBadWidth++;
                            }
                            else
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                                countMappable++;
                            }
                            TimeSpan ts = sample.Timestamp.Subtract(baseDateTime);
                            Double timestamp = ts.TotalSeconds;
                            region.AddFCDSite(sample.Longitude, sample.Latitude, timestamp, mappableState, IsEngaged, sample.Heading, mAccum, mDist, mWidth, mElev);
                            region.Update();
                        }

#if DEBUG
                        System.Diagnostics.Debug.WriteLine("");
                        System.Diagnostics.Debug.WriteLine("Field: " + this.Field.Name);
                        System.Diagnostics.Debug.WriteLine(" Load: " + this.Task.TagName);
                        System.Diagnostics.Debug.WriteLine("   Problem Count: " + countProblem.ToString());
                        System.Diagnostics.Debug.WriteLine("  Mappable Count: " + countMappable.ToString());
                        System.Diagnostics.Debug.WriteLine("DisEngaged Count: " + countDisengaged.ToString());
                        System.Diagnostics.Debug.WriteLine(" SmallArea Count: " + countBadWidth.ToString());
                        System.Diagnostics.Debug.WriteLine("                  ==================");
                        System.Diagnostics.Debug.WriteLine("     Total Count: " + dataset.DatasetSampleCollection.Count.ToString());
#endif
                    }
                    dataset.FreeSampleCollection();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message + "\r\n" + ex.StackTrace);
                cont = false;
            }

            return cont;
        }

        //------------------------------------------------------------
        internal Boolean ReadAsApplied(FODMCallbackForwarder cb, COMLOAD.IfoSummaryLoader3 sl)
        {
            COMMON.UOM.ImpsUOMValue mAccum = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mDist = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mWidth = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mElev = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DEGREES, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

            Boolean cont = true;
            long lcount = 0;
            DateTime baseDateTime = new DateTime(1970, 1, 1);

            try
            {
                ChannelSet channelSet = new ChannelSet(this.Task);
                channelSet.LoadProducts(this.Card);
                COMLOAD.IfoDomain domain = Factory.GetDomain(sl, this.Grower, this.Farm, this.Field);
                COMLOAD.IfoMachine cbmachine = Factory.GetMachine(sl, channelSet);

                sl.UpdateDeviceProperty("Grower", this.Grower.Name);
                sl.UpdateDeviceProperty("Task", this.Task.OperationName);
                sl.UpdateDeviceProperty("Commodity", this.Crop.Name);
                sl.UpdateDeviceProperty("Farm", this.Farm.Name);
                sl.UpdateDeviceProperty("Field", this.Field.Name);
                sl.UpdateDeviceProperty("Load", this.Task.TagName.Length > 0 ? this.Task.TagName : this.Task.Name);
                sl.UpdateDeviceProperty("Operator", Globals.ReplaceBadCharacters(this.Task.OperatorName));
                sl.UpdateDeviceProperty("DataSet", Globals.ReplaceBadCharacters(this.Task.Name));
                sl.UpdateDeviceProperty("Tag", Globals.ReplaceBadCharacters(this.Task.TagName));

                COMLOAD.IfoRegionLoader region = sl.GetRegion(this.LogName, 0, domain, this.Task.OperationName);

                long cntGood = 0;
                if (region.Region.MachineUses.Count == 0)
                {
                    region.AddMachineUse(cbmachine, null, "", true);
                    foreach (COMLOAD.IfoContainerUse containerUse in region.Region.ContainerUses)
                    {
                        COMLOAD.IfoContainer cbcontainer = containerUse.Container;
                        XRef xRef = cbcontainer.XREF as XRef;
                        if (xRef != null)
                        {
                            COMLOAD.IfoProduct cbProd = null;
                            if (xRef.Silo.Product != null)
                                cbProd = sl.Summary.Products[xRef.Silo.Product.SUID];
                            if (cbProd == null)
                            {
                                CNHV2ProductForm form = CNHV2ProductForm.CNHV2_PF_UNKNOWN;
                                CNHV2ProductUsage usage = CNHV2ProductUsage.CNHV2_PU_UNKNOWN;
                                String name = "Unknown Product";
                                String sUID = Guid.NewGuid().ToString();

                                if (xRef.Silo.Product != null)
                                {
                                    form = xRef.Silo.Product.Form;
                                    name = xRef.Silo.Product.Name;
                                    usage = xRef.Silo.Product.Usage;
                                    sUID = xRef.Silo.Product.SUID;
                                }
                                else
                                {
                                    CNHV2Property property = null;
                                    if (xRef.Silo.DataSet.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2_P_PRODUCT_STATE, ref property))
                                    {
                                        int p = (Int32)property.Value;
                                        if (p == 5)
                                            form = CNHV2ProductForm.CNHV2_PF_LIQUID;
                                        else if (p == 1)
                                            form = CNHV2ProductForm.CNHV2_PF_DRY_POWDER;
                                        else if (p == 2)
                                            form = CNHV2ProductForm.CNHV2_PF_PELLET;
                                        else if (p == 0)
                                            form = CNHV2ProductForm.CNHV2_PF_GRANULES;
                                        else if (p == 3)
                                            form = CNHV2ProductForm.CNHV2_PF_SLURRY;
                                        else if (p == 4)
                                            form = CNHV2ProductForm.CNHV2_PF_SOLID;
                                        else if (p == 65535)
                                            form = CNHV2ProductForm.CNHV2_PF_UNKNOWN;
                                    }
                                    if (xRef.Silo.DataSet.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2_P_PRODUCT_USAGE, ref property))
                                    {
                                        int u = (Int32)property.Value;
                                        if (u == 1)
                                            usage = CNHV2ProductUsage.CNHV2_PU_FERTILIZER;
                                        else if (u == 2)
                                            usage = CNHV2ProductUsage.CNHV2_PU_CHEMICAL;
                                        else if (u == 4)
                                            usage = CNHV2ProductUsage.CNHV2_PU_SEED;
                                        else if (u == 0)
                                            usage = CNHV2ProductUsage.CNHV2_PU_UNDEFINED;
                                        else if (u == 3)
                                            usage = CNHV2ProductUsage.CNHV2_PU_INOCULANT;
                                        else if (u == 5)
                                            usage = CNHV2ProductUsage.CNHV2_PU_IRRIGATION;
                                        else if (u == 6)
                                            usage = CNHV2ProductUsage.CNHV2_PU_FERTILIZER_AMENDMENT;
                                        else if (u == 7)
                                            usage = CNHV2ProductUsage.CNHV2_PU_CHEMICAL_ADJUVANT;
                                        else if (u == 65535)
                                            usage = CNHV2ProductUsage.CNHV2_PU_UNKNOWN;
                                    }
                                    if (xRef.Silo.DataSet.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2_P_PRODUCT_NAME, ref property))
                                    {
                                        name = property.Value.ToString();
                                    }
                                }
                                if (form == CNHV2ProductForm.CNHV2_PF_LIQUID   ||
                                    form == CNHV2ProductForm.CNHV2_PF_SLURRY   ||
                                    form == CNHV2ProductForm.CNHV2_PF_SOLID)
                                {
                                    cbProd = sl.AddProduct(sUID,
                                                           name,
                                                           "",
                                                           Globals.Instance.UOM.GetUOM2(COMMON.UOM.MPS_UOM_Units.UNITS_VOLUME));
                                    cbProd.ProductForm = COMMON.FODM.FODM_ProductForms.FODM_PF_VOLUMETRIC;
                                    cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_LIQUID;
                                    
                                }
                                else if (form == CNHV2ProductForm.CNHV2_PF_DRY_POWDER ||
                                         form == CNHV2ProductForm.CNHV2_PF_GRANULES)
                                {
                                    cbProd = sl.AddProduct(sUID,
                                                           name,
                                                           "",
                                                           Globals.Instance.UOM.GetUOM2(COMMON.UOM.MPS_UOM_Units.UNITS_MASS));
                                    cbProd.ProductForm = COMMON.FODM.FODM_ProductForms.FODM_PF_MASS;
                                    if (usage == CNHV2ProductUsage.CNHV2_PU_INOCULANT)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_SOIL_AMENDMENT;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_FERTILIZER)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_FERTILIZER;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_CHEMICAL)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_CHEMICAL;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_SEED)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_CROP;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_IRRIGATION)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_IRRIGATION;
                                    else
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_NULL;
                                }
                                else if (form == CNHV2ProductForm.CNHV2_PF_PELLET)
                                {
                                    cbProd = sl.AddProduct(sUID,
                                                           name,
                                                           "",
                                                           Globals.Instance.UOM.GetUOM2(COMMON.UOM.MPS_UOM_Units.UNITS_COUNT));
                                    cbProd.ProductForm = COMMON.FODM.FODM_ProductForms.FODM_PF_COUNTABLE;
                                    if (usage == CNHV2ProductUsage.CNHV2_PU_INOCULANT)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_SOIL_AMENDMENT;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_FERTILIZER)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_FERTILIZER;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_CHEMICAL)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_CHEMICAL;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_SEED)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_CROP;
                                    else if (usage == CNHV2ProductUsage.CNHV2_PU_IRRIGATION)
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_IRRIGATION;
                                    else
                                        cbProd.ProductType = COMMON.FODM.FODM_ProductTypes.FODM_PT_NULL;
                                }
                            }
                            if (cbProd != null)
                            {
                                COMLOAD.IfoProductUse use = region.Region.ProductUses[cbProd.Key];
                                if (use == null)
                                {
                                    use = region.AddProductUse(cbProd);
                                }
                                region.LinkProductToContainer(use, containerUse, 1);
                            }
                        }
                    }
                }

                lcount = 0;
                while (channelSet.Increment() > 0)
                {
                    lcount++;
                    if (lcount % 1000 == 0)
                    {
                        cont = cb.Progress(lcount * 100 / channelSet.RecordCount);
                        if (!cont) break;
                    }
                    foreach (COMLOAD.IfoComponentUse use in region.Region.ComponentUses)
                    {
                        COMLOAD.IfoComponent component = use.Component;
                        XRef xRef = component.XREF as XRef;
                        if (xRef != null)
                            region.SetComponentUseEngaged(use.Key, xRef.Engaged);
                    }

                    foreach (COMLOAD.IfoSensorUse use in region.Region.SensorUses)
                    {
                        COMLOAD.IfoSensor sensor = use.Sensor;
                        XRef xRef = sensor.XREF as XRef;
                        if (xRef != null)
                        {
                            try
                            {
                                use.Value.Value = xRef.AppRate;
                            }
                            catch
                            {     // if its a number parser exception, then just use the sensor use's default value, don't worry
                                use.Value.Value = use.Sensor.DefaultValue.Value;
                            }
                        }
                    }

                    mAccum.LoadValue(channelSet.Seconds, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                    mDist.LoadValue(channelSet.Distance, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                    mWidth.LoadValue(channelSet.Width, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                    mElev.LoadValue(channelSet.Elevation, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

                    Boolean IsEngaged = channelSet.Engaged;
                    COMMON.FODM.FODM_MappableStates mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                    if (!IsEngaged)
                    {
                        mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_DISENGAGED;
                    }
                    else if (channelSet[0].Sample == null || channelSet[0].Sample.GPSFixStatus == CNHV2GPSFixStatus.CNHV2_GPS_NO_FIX)
                    {
                        mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_UNDEFINED_DATASOURCE_PROBLEM;
                    }
                    else if (mDist.Value < 12.0 || mWidth.Value < (cbmachine.MaxWidth.Value / 4.0))
                    {
                        mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_AREA_TOO_SMALL;
                    }
                    else
                    {
                        mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                    }

                    TimeSpan ts = channelSet[0].Sample != null ? channelSet[0].Sample.Timestamp.Subtract(baseDateTime) : TimeSpan.Zero;
                    Double timestamp = ts.TotalSeconds;
                    if (mappableState == COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD)
                        cntGood++;
                    region.AddFCDSite(channelSet.Longitude, channelSet.Latitude, timestamp, mappableState, IsEngaged, channelSet.Heading, mAccum, mDist, mWidth, mElev);
                    region.Update();
                }
                System.Diagnostics.Debug.WriteLine("Record Count:  " + cntGood);

                //clean up
                for (int i = 1; i <= _task.DatasetCollection.Count; i++)
                {
                    ICNHV2Dataset dataset = _task.DatasetCollection[i];
                    dataset.FreeSampleCollection();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message + "\r\n" + ex.StackTrace);
                cont = false;
            }

            return cont;
        }

        //------------------------------------------------------------
        internal Boolean ReadAsCotton(FODMCallbackForwarder cb, COMLOAD.IfoSummaryLoader3 sl)
        {
            COMMON.UOM.ImpsUOMValue mAccum = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mDist = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mWidth = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mElev = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DEGREES, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mFlow = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_TONS, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND);
            COMMON.UOM.ImpsUOMValue mTurnout = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_PERCENT, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

            Boolean cont = true;
            long lcount = 0;
            DateTime baseDateTime = new DateTime(1970, 1, 1);

            try
            {
                for (int i = 1; i <= _task.DatasetCollection.Count; i++)
                {
                    ICNHV2Dataset dataset = _task.DatasetCollection[i];
                    if (dataset.Type == CNHV2DatasetType.CNHV2_DS_PICKER_PER_DEVICE)
                    {
                        COMLOAD.IfoDomain domain = Factory.GetDomain(sl, this.Grower, this.Farm, this.Field);
                        COMLOAD.IfoMachine cbmachine = Factory.GetPicker(sl);
                        COMMON.UOM.ImpsUOMValue mYield = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.kImpsUOMMassLb, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                        foreach (ICNHV2Property property in dataset.PropertyCollection)
                        {
                            if (property.Type == CNHV2PropertyType.CNHV2_P_YIELD)
                                mYield.LoadValue((Double)property.Value, COMMON.UOM.MPS_UOM_Units.UNITS_MASS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                        }

                        COMLOAD.IfoProduct product = Factory.GetCotton(sl, this.Crop, mYield);

                        sl.UpdateDeviceProperty("Grower", this.Grower.Name);
                        sl.UpdateDeviceProperty("Task", Globals.ReplaceBadCharacters(this.Task.OperationName));
                        sl.UpdateDeviceProperty("Commodity", Globals.ReplaceBadCharacters(this.Crop.Name));
                        sl.UpdateDeviceProperty("Farm", Globals.ReplaceBadCharacters(this.Farm.Name));
                        sl.UpdateDeviceProperty("Field", Globals.ReplaceBadCharacters(this.Field.Name));
                        sl.UpdateDeviceProperty("Load", Globals.ReplaceBadCharacters(this.Task.TagName.Length > 0 ? this.Task.TagName : this.Task.Name));
                        sl.UpdateDeviceProperty("Operator", Globals.ReplaceBadCharacters(this.Task.OperatorName));
                        sl.UpdateDeviceProperty("DataSet", Globals.ReplaceBadCharacters(this.Task.Name));
                        sl.UpdateDeviceProperty("Tag", Globals.ReplaceBadCharacters(this.Task.TagName));

                        foreach (ICNHV2Property property in dataset.PropertyCollection)
                        {
                            if (property.Type == CNHV2PropertyType.CNHV2_P_DEVICE_SERIAL_NUMBER)
                                sl.UpdateDeviceProperty("SerialNumber", property.Value.ToString());
                        }

                        COMLOAD.IfoRegionLoader region = sl.GetRegion(this.LogName, 0, domain, this.Task.OperationName);
                        if (region.Region.MachineUses.Count == 0)
                        {
                            region.AddMachineUse(cbmachine, null, "", true);
                            COMLOAD.IfoProductUse cottonUse = region.AddProductUse(product);
                            COMLOAD.IfoContainerUse container = region.Region.ContainerUses[1];
                            region.LinkProductToContainer(cottonUse, container, 1.0);
                        }

                        mFlow = (COMMON.UOM.ImpsUOMValue)region.Region.SensorUses["VYG2Picker/CottonFlow"].Value;
                        mTurnout = (COMMON.UOM.ImpsUOMValue)region.Region.SensorUses["VYG2Picker/Turnout"].Value;

                        // Note: some logs hold samples which are out of bounds (i.e., Longitude around -120.5 and Latitude around 25.5)
                        int countProblem = 0, countMappable = 0, countBadWidth = 0, countDisengaged = 0;
                        foreach (ICNHV2DatasetSample sample in dataset.DatasetSampleCollection)
                        {
                            lcount++;
                            if (lcount % 1000 == 0)
                            {
                                cont = cb.Progress(lcount * 100 / dataset.DatasetSampleCollection.Count);
                                if (!cont) break;
                            }
                            if (sample.Longitude < -120.4 && sample.Longitude > -120.6 && sample.Latitude > 25.5 && sample.Latitude < 25.6)
                                continue;

                            double flow = 0, turnout = 0;
                            CNHV2Attribute attrib = null;
                            if (sample.AttributeCollection.IsAttributeInColl(CNHV2AttributeType.CNHV2_A_WEIGHT, ref attrib))
                                flow = (Double)attrib.Value;
                            foreach (ICNHV2Property property in dataset.PropertyCollection)
                            {
                                if (property.Type == CNHV2PropertyType.CNHV2_P_TURNOUT_NO_BURR_REMOVER)
                                    turnout = (Double)property.Value;
                            }

                            mAccum.LoadValue(sample.SamplingInterval, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mDist.LoadValue(sample.Distance, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mWidth.LoadValue(sample.Width, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mElev.LoadValue(sample.Elevation, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mFlow.LoadValue(flow, COMMON.UOM.MPS_UOM_Units.UNITS_MASS, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND);
                            mTurnout.LoadValue(turnout, COMMON.UOM.MPS_UOM_Units.UNITS_PERCENT, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

                            bool IsEngaged = sample.WorkStatus == CNHV2WorkStatusType.CNHV2_WS_PROCESS_AREA;
                            COMMON.FODM.FODM_MappableStates mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                            if (!IsEngaged)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_DISENGAGED;
                                countDisengaged++;
                            }
                            else if (sample.GPSFixStatus == CNHV2GPSFixStatus.CNHV2_GPS_NO_FIX)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_UNDEFINED_DATASOURCE_PROBLEM;
                                countProblem++;
                            }
                            else if (mDist.Value < 12.0 || mWidth.Value < 12.0)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_AREA_TOO_SMALL;
                                countBadWidth++;
                            }
                            else
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                                countMappable++;
                            }

                            TimeSpan ts = sample.Timestamp.Subtract(baseDateTime);
                            Double timestamp = ts.TotalSeconds;
                            region.AddFCDSite(sample.Longitude, sample.Latitude, timestamp, mappableState, IsEngaged, sample.Heading, mAccum, mDist, mWidth, mElev);
                            region.Update();
                        }

#if DEBUG
                        System.Diagnostics.Debug.WriteLine("");
                        System.Diagnostics.Debug.WriteLine("Field: " + this.Field.Name);
                        System.Diagnostics.Debug.WriteLine(" Load: " + this.Task.TagName);
                        System.Diagnostics.Debug.WriteLine("   Problem Count: " + countProblem.ToString());
                        System.Diagnostics.Debug.WriteLine("  Mappable Count: " + countMappable.ToString());
                        System.Diagnostics.Debug.WriteLine("DisEngaged Count: " + countDisengaged.ToString());
                        System.Diagnostics.Debug.WriteLine(" SmallArea Count: " + countBadWidth.ToString());
                        System.Diagnostics.Debug.WriteLine("                  ==================");
                        System.Diagnostics.Debug.WriteLine("     Total Count: " + dataset.DatasetSampleCollection.Count.ToString());
#endif
                    }
                    dataset.FreeSampleCollection();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message + "\r\n" + ex.StackTrace);
                cont = false;
            }

            return cont;
        }

        //------------------------------------------------------------
        internal Boolean ReadAsForage(FODMCallbackForwarder cb, COMLOAD.IfoSummaryLoader3 sl)
        {
            COMMON.UOM.ImpsUOMValue mAccum = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mDist = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mWidth = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DISTANCE, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mElev = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_DEGREES, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
            COMMON.UOM.ImpsUOMValue mFlow = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_TONS, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND);
            COMMON.UOM.ImpsUOMValue mMoisture = (COMMON.UOM.ImpsUOMValue)Globals.Instance.UOM.GetUOMValue(COMMON.UOM.MPS_UOM_Units.UNITS_PERCENT, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

            Boolean cont = true;
            long lcount = 0;
            DateTime baseDateTime = new DateTime(1970, 1, 1);

            try
            {
                for (int i = 1; i <= _task.DatasetCollection.Count; i++)
                {
                    ICNHV2Dataset dataset = _task.DatasetCollection[i];
                    System.Diagnostics.Debug.WriteLine(dataset.Type.ToString());
                    if (dataset.Type == CNHV2DatasetType.CNHV2_DS_FORAGE_HARVESTER_PER_DEVICE)
                    {
                        COMLOAD.IfoDomain domain = Factory.GetDomain(sl, this.Grower, this.Farm, this.Field);
                        COMLOAD.IfoMachine cbmachine = Factory.GetForageHarvester(sl);
                        COMLOAD.IfoProduct product = Factory.GetForage(sl, this.Crop);

                        sl.UpdateDeviceProperty("Grower", this.Grower.Name);
                        sl.UpdateDeviceProperty("Task", Globals.ReplaceBadCharacters(this.Task.OperationName));
                        sl.UpdateDeviceProperty("Commodity", Globals.ReplaceBadCharacters(this.Crop.Name));
                        sl.UpdateDeviceProperty("Farm", Globals.ReplaceBadCharacters(this.Farm.Name));
                        sl.UpdateDeviceProperty("Field", Globals.ReplaceBadCharacters(this.Field.Name));
                        sl.UpdateDeviceProperty("Load", Globals.ReplaceBadCharacters(this.Task.TagName.Length > 0 ? this.Task.TagName : this.Task.Name));
                        sl.UpdateDeviceProperty("Operator", Globals.ReplaceBadCharacters(this.Task.OperatorName));
                        sl.UpdateDeviceProperty("DataSet", Globals.ReplaceBadCharacters(this.Task.Name));
                        sl.UpdateDeviceProperty("Tag", Globals.ReplaceBadCharacters(this.Task.TagName));

                        foreach (ICNHV2Property property in dataset.PropertyCollection)
                        {
                            if (property.Type == CNHV2PropertyType.CNHV2_P_DEVICE_SERIAL_NUMBER)
                                sl.UpdateDeviceProperty("SerialNumber", property.Value.ToString());
                        }

                        COMLOAD.IfoRegionLoader region = sl.GetRegion(this.LogName, 0, domain, this.Task.OperationName);
                        if (region.Region.MachineUses.Count == 0)
                        {
                            region.AddMachineUse(cbmachine, null, "", true);
                            COMLOAD.IfoProductUse forageUse = region.AddProductUse(product);
                            COMLOAD.IfoContainerUse container = region.Region.ContainerUses[1];
                            region.LinkProductToContainer(forageUse, container, 1.0);
                        }

                        mFlow = (COMMON.UOM.ImpsUOMValue)region.Region.SensorUses["VYG2ForageHarvester/CropFlow"].Value;
                        mMoisture = (COMMON.UOM.ImpsUOMValue)region.Region.SensorUses["VYG2ForageHarvester/Moisture"].Value;

                        // Note: some logs hold samples which are out of bounds (i.e., Longitude around -120.5 and Latitude around 25.5)
                        int countProblem = 0, countMappable = 0, countBadWidth = 0, countDisengaged = 0;
                        foreach (ICNHV2DatasetSample sample in dataset.DatasetSampleCollection)
                        {
                            lcount++;
                            if (lcount % 1000 == 0)
                            {
                                cont = cb.Progress(lcount * 100 / dataset.DatasetSampleCollection.Count);
                                if (!cont) break;
                            }
                            if (sample.Longitude < -120.4 && sample.Longitude > -120.6 && sample.Latitude > 25.5 && sample.Latitude < 25.6)
                                continue;

                            double cropFlow = 0, moisture = 0;
                            CNHV2Attribute attrib = null;
                            int i2 = 1;
                            for (; i2 <= sample.AttributeCollection.Count; i2++)
                            {
                                attrib = sample.AttributeCollection[i2];
                                String value = attrib.Value.ToString();
                            }
                            if (sample.AttributeCollection.IsAttributeInColl(CNHV2AttributeType.CNHV2_A_MASS_PER_TIME, ref attrib))
                                cropFlow = Globals.Instance.UOM.Convert((Double)attrib.Value,
                                                                         Globals.Instance.UOM.GetUOM2(COMMON.UOM.MPS_UOM_Units.UNITS_MASS),
                                                                         Globals.Instance.UOM.GetUOM2(COMMON.UOM.MPS_UOM_Units.UNITS_TONS));
                            if (sample.AttributeCollection.IsAttributeInColl(CNHV2AttributeType.CNHV2_A_MOISTURE, ref attrib))
                                moisture = (Double)attrib.Value;

                            mAccum.LoadValue(sample.SamplingInterval, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mDist.LoadValue(sample.Distance, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mWidth.LoadValue(sample.Width, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mElev.LoadValue(sample.Elevation, COMMON.UOM.MPS_UOM_Units.UNITS_METERS, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);
                            mFlow.LoadValue(cropFlow, COMMON.UOM.MPS_UOM_Units.UNITS_TONS, COMMON.UOM.MPS_UOM_Units.UNITS_TIME_SECOND);
                            mMoisture.LoadValue(moisture, COMMON.UOM.MPS_UOM_Units.UNITS_PERCENT, COMMON.UOM.MPS_UOM_Units.UNITS_MISC);

                            bool IsEngaged = sample.WorkStatus == CNHV2WorkStatusType.CNHV2_WS_PROCESS_AREA;
                            COMMON.FODM.FODM_MappableStates mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                            if (!IsEngaged)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_DISENGAGED;
                                countDisengaged++;
                            }
                            else if (sample.GPSFixStatus == CNHV2GPSFixStatus.CNHV2_GPS_NO_FIX)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_UNDEFINED_DATASOURCE_PROBLEM;
                                countProblem++;
                            }
                            else if (mDist.Value < 12.0 || mWidth.Value < 12.0)
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_BAD_AREA_TOO_SMALL;
                                countBadWidth++;
                            }
                            else
                            {
                                mappableState = COMMON.FODM.FODM_MappableStates.FODM_MS_GOOD;
                                countMappable++;
                            }

                            TimeSpan ts = sample.Timestamp.Subtract(baseDateTime);
                            Double timestamp = ts.TotalSeconds;
                            region.AddFCDSite(sample.Longitude, sample.Latitude, timestamp, mappableState, IsEngaged, sample.Heading, mAccum, mDist, mWidth, mElev);
                            region.Update();
                        }
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("");
                        System.Diagnostics.Debug.WriteLine("Field: " + this.Field.Name);
                        System.Diagnostics.Debug.WriteLine(" Load: " + this.Task.TagName);
                        System.Diagnostics.Debug.WriteLine("   Problem Count: " + countProblem.ToString());
                        System.Diagnostics.Debug.WriteLine("  Mappable Count: " + countMappable.ToString());
                        System.Diagnostics.Debug.WriteLine("DisEngaged Count: " + countDisengaged.ToString());
                        System.Diagnostics.Debug.WriteLine(" SmallArea Count: " + countBadWidth.ToString());
                        System.Diagnostics.Debug.WriteLine("                  ==================");
                        System.Diagnostics.Debug.WriteLine("     Total Count: " + dataset.DatasetSampleCollection.Count.ToString());
#endif
                    }
                    dataset.FreeSampleCollection();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message + "\r\n" + ex.StackTrace);
                cont = false;
            }

            return cont;
        }
    }
}
