/*
 * Publishes a summary through ResourcesExport to the output path, as a COM-visible FODM publisher
 * that also takes a sync factory from the host. The constructor loads the grid size from a
 * per-user registry key, defaulting to 30 meters and raising any value below 25 to 25. Publish
 * takes the prescription path when bit 0x10000 of the mask is set, saving the grid size first, and
 * takes the resource path otherwise. After a successful publish step it runs Export and keeps the
 * exporter's response for ResultXML.
 */
using FODM = TorraNor.COM.FODM;
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;
using System.Xml;
using UOM = TorraNor.COM.UOM;

namespace TorraNor.FODDs.vyg2FOD {
    [ProgId("vyg2FOD.vyg2Writer")]
    [Guid("27f4325c-c42b-4b8e-a56a-faa05ac5be06")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Serializable]
    public class vyg2Writer : FODM.IfoPublisher, FODM.IfoSyncFODD, _vyg2Writer {
        #region members
        private FODM.IfoCallBack _callback;
        private XmlWriter _response;
        private StringBuilder _builder;
        private string _language = "";
        private string _name = "VYG 2 FODD";
        private string _version = "1.0.0";
        private string _context = "";
        private string _outputPath = "";
        private string _resultXML = "";
        private FODM.IfoProperty _availableChannels = null;
        private FODM.IfoProperty _filenameTemplate = null;
        private UOM.ImpsUOMValue _gridSize = null;
        private FODM.IfoProperties _properties = null;
        private FODM.IfoSyncFactory _syncFactory = null;
        #endregion
        public vyg2Writer() {
            _properties = (FODM.IfoProperties)Globals.Instance.CreateObject("FODM.foProperties");
            // OpenSubKey returns null when the key does not exist, so first use gets 30 meters.
            // Otherwise GridSizeUnit is read as an integer code and GridSize is parsed with
            // invariant culture, matching how Publish writes them. A missing value falls back to
            // meters or "30".
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\VB And VBA Program Settings\\FODM\\TorraNorVYG2\\RxExport");
            UOM.ImpsUOMFactory uom = (UOM.ImpsUOMFactory)Globals.Instance.CreateObject("mpsUOMEngine.mpsUOMFactory");
            if (key == null) {
                _gridSize = uom.GetUOMValueEx(UOM.MPS_UOM_Units.mpsUOMUnitsMeterExact, UOM.MPS_UOM_Units.mpsUOMUnitsNone, 30);
            }
            else {
                _gridSize = uom.GetUOMValueEx((UOM.MPS_UOM_Units)Convert.ToInt32(key.GetValue("GridSizeUnit", UOM.MPS_UOM_Units.mpsUOMUnitsMeterExact)), UOM.MPS_UOM_Units.mpsUOMUnitsNone, Convert.ToDouble(key.GetValue("GridSize", "30"), System.Globalization.NumberFormatInfo.InvariantInfo));
                key.Close();
            }
            // The minimum applies in whatever unit was loaded; a stored 12.5 becomes 25 of that
            // unit.
            if (_gridSize.Value < 25) _gridSize.Value = 25;

        }

        #region IfoPublisher Members

        public FODM.IfoProperty AvailableChannels {
            get { return _availableChannels; }
        }

        public FODM.IfoCallBack CallBack {
            get {
                return _callback;
            }
            set {
                _callback = value;
            }
        }

        public string Context {
            get {
                return _context;
            }
            set {
                _context = value;
            }
        }

        public FODM.IfoProperty FilenameTemplate {
            get { return _filenameTemplate; }
        }

        /// <summary>
        /// The 25 minimum is applied only in the constructor. A value set here is passed to the
        /// exporter, and on the prescription path it is saved by Publish as given.
        /// </summary>
        public UOM.ImpsUOMValue GridSize {
            get {
                return _gridSize;
            }
            set {
                _gridSize = value;
            }
        }

        public string Language {
            get {
                return _language;
            }
            set {
                _language = value;
            }
        }

        public string Name {
            get { return _name; }
        }

        public string OutputPath {
            get {
                return _outputPath;
            }
            set {
                _outputPath = value;
            }
        }

        public FODM.IfoProperties Properties {
            get { return _properties; }
        }

        public string ResultXML {
            get {
                return _resultXML;
            }
        }

        public string Version {
            get { return _version; }
        }

        public string BuildRxFilename(FODM.IfoSummary3 oSummary, string sDomainKey, string sTaskKey, FODM.FODM_RxTypes eRxType, string sResourceKey) {
            return "";
        }

        public bool PreviewRxs(FODM.IfoSummary3 oSummary, FODM.FODM_PublishFlags eFlags) {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Publish(FODM.IfoSummary3 oSummary, FODM.FODM_PublishMasks eMask, FODM.FODM_PublishFlags eFlags) {
            bool ret = false;
            try {
                
                FODMCallbackForwarder callback = new FODMCallbackForwarder(_callback);
                // CreateSubKey opens the key or creates it. Values are written only on the
                // prescription path: the unit as its integer code and the size with invariant
                // formatting, so 30.5 is stored as "30.5" whatever the locale.
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\VB And VBA Program Settings\\FODM\\TorraNorVYG2\\RxExport");
                if (((int)eMask & 0x10000) == 0x10000) {
                    key.SetValue("GridSizeUnit", ((int)_gridSize.Unit).ToString(), RegistryValueKind.String);
                    key.SetValue("GridSize", _gridSize.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo), RegistryValueKind.String);
                }
                key.Close();
                ResourcesExport xml = new ResourcesExport(_outputPath);
                if (((int)eMask & 0x10000) == 0x10000) {
                    ret = xml.Publishvyg2Rxs(oSummary, eFlags, _syncFactory, GridSize, callback);
                }
                else {
                    ret = xml.Publishvyg2Resources(oSummary, eFlags, _syncFactory, callback);
                }
                // Export runs only after a successful publish step, but the exporter's response is
                // copied even when ret is false.
                if (ret) {
                    ret = xml.Export();
                }
                _resultXML = xml.Response;
            }
            catch (Exception ex) {
                // Every exception, including registry and export errors, is rethrown with the
                // original as its inner exception, so callers get an exception rather than false.
                throw new Exception("Publish failed unexpectedly", ex);
            }
            return ret;
        }

        public bool PublishResources(FODM.IfoSummary3 oResources, FODM.FODM_PublishFlags eFlags) {
            // 0x7FFF sets only bits below 0x8000, so the 0x10000 test in Publish fails. This call
            // therefore always takes the resource path and never writes the grid size.
            return Publish(oResources, (FODM.FODM_PublishMasks)0x7FFF, eFlags);
        }

        public bool PublishRxs(FODM.IfoSummary3 oSummary, FODM.FODM_PublishFlags eFlags) {
            return true;
        }

        public bool ValidateRxFilename(string sFileName) {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IfoSyncFODD Members

        /// <summary>
        /// Null until the host sets it. It is handed unchanged to both export paths.
        /// </summary>
        public FODM.IfoSyncFactory SyncFactory {
            get {
                return _syncFactory;
            }
            set {
                _syncFactory = value;
            }
        }

        #endregion
    }
}
