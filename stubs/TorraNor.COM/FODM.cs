// Stand-in for the host's plug-in type library (TorraNor.COM.FODM), which cannot be had here: the
// interfaces and enums that vyg2FOD implements or calls, with the members it uses. Host.cs beside
// this file holds the in-memory classes that do the host's part.
using System;
using System.Collections;
using TorraNor.COM.UOM;

namespace TorraNor.COM.FODM
{
    public enum FODM_ColumnAlignments { fodmLeftJustify }
    public enum FODM_ProgressTypes { fodmSequentialProgress }
    public enum FODM_DomainTypes { kFODMDomainField = 64, kFODMDomainFarm = 128, kFODMDomainGrower = 256 }
    public enum FODM_MappableStates { FODM_MS_GOOD, FODM_MS_BAD_DISENGAGED, FODM_MS_BAD_AREA_TOO_SMALL, FODM_MS_UNDEFINED_DATASOURCE_PROBLEM }
    public enum FODM_ProductForms { kFODMProductForm_Dry, FODM_PF_MASS, FODM_PF_VOLUMETRIC, FODM_PF_COUNTABLE }
    public enum FODM_ProductTypes
    {
        FODM_PT_NULL, FODM_PT_CROP, FODM_PT_FERTILIZER, FODM_PT_CHEMICAL, FODM_PT_SOIL_AMENDMENT,
        FODM_PT_IRRIGATION, FODM_PT_LIQUID, kFODMProductMachineSeed
    }
    public enum FODM_SourceModes { kFODMHeaderInline, kFODMHeaderPseudo, kFODMHeaderHarvest }
    public enum FODM_RxTypes { }
    public enum FODM_PublishFlags { }
    public enum FODM_PublishMasks { }

    public interface IfoCallBack
    {
        void StartProgress(FODM_ProgressTypes type, int min, int max);
        bool Progress(long value);
        void EndProgress();
    }

    public interface IfoProperty : IfoKeyed
    {
        object Value { get; set; }
    }

    public interface IfoProperties : IEnumerable
    {
        int Count { get; }
        IfoProperty this[string key] { get; }
        IfoProperty Create(string key, string name, object value);
    }

    public interface IfoFile : IfoKeyed
    {
        bool Cartesian { get; }
        string Extension { get; }
        string Folder { get; }
        string FullPath { get; }
        string ProjectionCode { get; }
        IfoProperties Properties { get; }
        bool Selected { get; set; }
        object Tag { get; set; }
    }

    public interface IfoFiles : IEnumerable
    {
        int Count { get; }
        void Add(IfoFile file);
    }

    public interface IfoDevice
    {
        IfoFiles Files { get; }
    }

    public interface IfoDeviceLoader
    {
        IfoDevice Device { get; }
        void AddDeviceProperty(string key, string name, string value);
        void AddFilesProperty(string key, string name, int width, FODM_ColumnAlignments alignment, bool visible);
    }

    public interface IfoFODD
    {
        bool CanAdvanced { get; }
        bool CanSelectProducts { get; }
        bool CanSetSensors { get; }
        bool CanSummarize { get; }
        string Context { get; set; }
        string Language { get; set; }
        bool MultiSelect { get; }
        string Name { get; }
        string SyncName { get; }
        string Version { get; }
        bool LoadDeviceProperties(IfoDeviceLoader loader);
        bool ReadFiles(IfoSummaryLoader sl, IfoFiles files, IfoCallBack callBack);
        bool ShowAdvanced();
        bool ShowSummary();
        bool ValidateFolder(IfoDeviceLoader oDeviceLoader, string sFolder, IfoCallBack oCallBack);
    }

    public interface IfoSyncFactory { }

    public interface IfoSyncFODD
    {
        IfoSyncFactory SyncFactory { get; set; }
    }

    public interface IfoPublisher
    {
        IfoProperty AvailableChannels { get; }
        IfoCallBack CallBack { get; set; }
        string Context { get; set; }
        IfoProperty FilenameTemplate { get; }
        ImpsUOMValue GridSize { get; set; }
        string Language { get; set; }
        string Name { get; }
        string OutputPath { get; set; }
        IfoProperties Properties { get; }
        string ResultXML { get; }
        string Version { get; }
        string BuildRxFilename(IfoSummary3 oSummary, string sDomainKey, string sTaskKey, FODM_RxTypes eRxType, string sResourceKey);
        bool PreviewRxs(IfoSummary3 oSummary, FODM_PublishFlags eFlags);
        bool Publish(IfoSummary3 oSummary, FODM_PublishMasks eMask, FODM_PublishFlags eFlags);
        bool PublishResources(IfoSummary3 oResources, FODM_PublishFlags eFlags);
        bool PublishRxs(IfoSummary3 oSummary, FODM_PublishFlags eFlags);
        bool ValidateRxFilename(string sFileName);
    }

    /// <summary>Something the summary holds under a key.</summary>
    public interface IfoKeyed
    {
        string Key { get; }
        string Name { get; }
    }

    public interface IfoDomain : IfoKeyed
    {
        FODM_DomainTypes DomainType { get; }
        string ParentKey { get; }
    }

    public interface IfoProduct : IfoKeyed
    {
        ImpsUOM UOM { get; }
        FODM_ProductForms ProductForm { get; set; }
        FODM_ProductTypes ProductType { get; set; }
    }

    /// <summary>A part of a machine: the machine itself, a container, a component or a sensor.</summary>
    public interface IfoPart : IfoKeyed
    {
        object Parent { get; }
        object XREF { get; set; }
    }

    public interface IfoOffset
    {
        void Initialize(MPS_UOM_Units unit, double lateral, double inline, double vertical, double width);
    }

    public interface IfoMachine : IfoPart
    {
        ImpsUOMValue MaxWidth { get; }
        IfoOffset Offset { get; }
        foCollection<IfoPart> Parts { get; }
    }

    public interface IfoContainer : IfoPart { }

    public interface IfoComponent : IfoPart
    {
        ImpsUOM UOM { get; }
        double LateralOffset { get; }
        double Width { get; }
        double InlineOffset { get; }
    }

    public interface IfoSensor : IfoPart
    {
        ImpsUOMValue DefaultValue { get; }
        IfoContainer Container { get; }
        IfoSensor Master { get; }
    }

    public interface IfoMachineUse : IfoKeyed { IfoMachine Machine { get; } }
    public interface IfoProductUse : IfoKeyed { IfoProduct Product { get; } }
    public interface IfoContainerUse : IfoKeyed
    {
        IfoContainer Container { get; }
        foCollection<IfoProductUse> ProductUses { get; }
    }
    public interface IfoComponentUse : IfoKeyed
    {
        IfoComponent Component { get; }
        bool Engaged { get; }
    }
    public interface IfoSensorUse : IfoKeyed
    {
        IfoSensor Sensor { get; }
        ImpsUOMValue Value { get; }
    }

    public interface IfoRegion : IfoKeyed
    {
        IfoDomain Domain { get; }
        foCollection<IfoMachineUse> MachineUses { get; }
        foCollection<IfoContainerUse> ContainerUses { get; }
        foCollection<IfoComponentUse> ComponentUses { get; }
        foCollection<IfoSensorUse> SensorUses { get; }
        foCollection<IfoProductUse> ProductUses { get; }
        System.Collections.Generic.List<foSite> Sites { get; }
    }

    public interface IfoRegionLoader
    {
        IfoRegion Region { get; }
        IfoMachineUse AddMachineUse(IfoMachine machine, object parent, string name, bool primary);
        IfoProductUse AddProductUse(IfoProduct product);
        void LinkProductToContainer(IfoProductUse productUse, IfoContainerUse containerUse, double ratio);
        void SetComponentUseEngaged(string key, bool engaged);
        void AddFCDSite(double longitude, double latitude, double timestamp, FODM_MappableStates state, bool engaged, double heading,
            ImpsUOMValue interval, ImpsUOMValue distance, ImpsUOMValue width, ImpsUOMValue elevation);
        void Update();
    }

    public interface IfoSummary3
    {
        foCollection<IfoDomain> Domains { get; }
        foCollection<IfoMachine> Machines { get; }
        foCollection<IfoProduct> Products { get; }
        foCollection<IfoRegion> Regions { get; }
    }

    public interface IfoSummaryLoader
    {
        IfoSummary3 Summary { get; }
    }

    public interface IfoSummaryLoader3 : IfoSummaryLoader
    {
        void UpdateDeviceProperty(string key, string value);
        IfoDomain AddDomain(string key, string name, FODM_DomainTypes type, string parentKey, string description);
        IfoMachine AddMachine(string key, string name, string description, bool primary);
        IfoContainer AddContainer(IfoPart parent, string key, string name, string description, ImpsUOMValue capacity);
        IfoComponent AddComponent(IfoPart parent, string key, string name, string description, ImpsUOM uom,
            double lateralOffset, double width, double inlineOffset, double verticalOffset, FODM_SourceModes mode, FODM_SourceModes mode2);
        IfoSensor AddSensor(IfoComponent component, string key, string name, string description, string type, ImpsUOMValue units,
            bool isRate, bool isTotal, object source = null, IfoContainer container = null);
        IfoSensor AddSlaveSensor(IfoComponent component, string key, string name, string description, IfoSensor master, IfoContainer container);
        IfoProduct AddProduct(string key, string name, string description, ImpsUOM uom);
        IfoProduct AddProductEx(string key, string name, string description, ImpsCommodityUOM uom, FODM_ProductTypes type, FODM_ProductForms form);
        IfoRegionLoader GetRegion(string name, int index, IfoDomain domain, string description);
    }
}
