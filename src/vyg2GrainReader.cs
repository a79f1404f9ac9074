/*
 * Finds grain-transfer tasks on Voyager 2 card folders and reads the selected ones through
 * ReadAsHarvest, as a COM-visible FODM reader. Folder validation opens a .cn1 or Repository folder
 * as one card, or else scans that folder's direct children for such names. It then adds one
 * vyg2File per grain-transfer task to the device loader, with a Grower taken from the card or the
 * farm. ReadFiles reads the selected files in order with 100 progress units each and stops after
 * the first failed read.
 */
using System;
using FODM = TorraNor.COM.FODM;
using System.Runtime.InteropServices;
using System.Diagnostics;
using IO = System.IO;
using CNH = CNHVoyager2;
namespace TorraNor.FODDs.vyg2FOD {
    [Guid("aef0ba42-6bc3-49c8-85bd-9732d53cfd67")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId("vyg2FOD.vyg2GrainReader")]
    [Serializable]
    public class vyg2GrainReader : FODM.IfoFODD, _vyg2GrainReader {
        #region members
        /// <summary>
        /// The capability flags are fixed here and exposed read-only; MultiSelect alone is true.
        /// With _canAdvanced false, ShowAdvanced and ShowSummary never reach their throw and return
        /// true.
        /// </summary>
        private bool _canAdvanced = false;
        private bool _canSelectProducts = false;
        private bool _canSetSensors = false;
        private bool _canSummarize = false;
        private bool _multiSelect = true;
        private string _context = "";
        private string _language = "EN";
        private string _name = "vyg2GrainReader";
        private string _syncName = "";
        private string _version = "";
        #endregion
        public vyg2GrainReader() {
        }

        #region IfoFODD Members

        public bool CanAdvanced {
            get { return _canAdvanced; }
        }

        public bool CanSelectProducts {
            get { return _canSelectProducts; }
        }

        public bool CanSetSensors {
            get { return _canSetSensors; }
        }

        public bool CanSummarize {
            get { return _canSummarize; }
        }

        public string Context {
            get { return _context; }
            set { _context = value; }
        }

        public string Language {
            get { return _language; }
            set { _language = value; }
        }

        public bool MultiSelect {
            get { return _multiSelect; }
        }

        public string Name {
            get { return _name; }
        }

        public string SyncName {
            get { return _syncName; }
        }

        public string Version {
            get { return _version; }
        }

        /// <summary>
        /// Registers eleven device properties, including Variety, each with an empty default. It
        /// then adds nine left-justified file columns, where the number is the width (Field 120,
        /// Grower and Farm 100, StartTime 80, the rest 70). The result is always true.
        /// </summary>
        public bool LoadDeviceProperties(FODM.IfoDeviceLoader loader) {
            loader.AddDeviceProperty("Grower", "Grower", "");
            loader.AddDeviceProperty("Task", "Task", "");
            loader.AddDeviceProperty("Commodity", "Commodity", "");
            loader.AddDeviceProperty("Farm", "Farm", "");
            loader.AddDeviceProperty("Field", "Field", "");
            loader.AddDeviceProperty("Load", "Load", "");
            loader.AddDeviceProperty("Operator", "Operator", "");
            loader.AddDeviceProperty("DataSet", "DataSet", "");
            loader.AddDeviceProperty("SerialNumber", "Serial Number", "");
            loader.AddDeviceProperty("Tag", "Tag", "");
            loader.AddDeviceProperty("Variety", "Variety", "");
            loader.AddFilesProperty("Grower", "Grower", 100, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("Task", "Task", 70, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("Farm", "Farm", 100, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("Field", "Field", 120, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("Crop", "Crop", 70, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("StartTime", "StartTime", 80, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("Acres", "Acres", 70, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("LogName", "LogName", 70, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            loader.AddFilesProperty("Season", "Season", 70, FODM.FODM_ColumnAlignments.fodmLeftJustify, true);
            return true;
        }

        public bool ReadFiles(FODM.IfoSummaryLoader sl, FODM.IfoFiles files, FODM.IfoCallBack callBack) {
            FODMCallbackForwarder cb = new FODMCallbackForwarder(callBack);
            bool ret = true;

            try {
                int nNumFiles = 0;

                // Only selected files count toward the range. For example, 2 selected out of 5
                // give a range of 0 to 200, and the unselected ones are skipped in both passes.
                foreach (vyg2File file in files) {
                    if (file.Selected) nNumFiles++;
                }

                cb.StartProgress(FODM.FODM_ProgressTypes.fodmSequentialProgress, 0, nNumFiles * 100);

                foreach (vyg2File file in files) {
                    if (file.Selected) {
                        // The summary loader must support IfoSummaryLoader3 and every list element
                        // must be a vyg2File. Otherwise the cast throws and the catch reports
                        // false.
                        ret = file.ReadAsHarvest(cb, (FODM.IfoSummaryLoader3)sl);
                        cb.Offset += 100;
                    }
                    // ret changes only on a selected file, so one failed read ends the loop and
                    // leaves the files after it unread.
                    if (ret == false) break;
                }
            }
            catch (Exception e) {
                // Exceptions are logged to debug output, and the read is reported as failed.
                Debug.WriteLine(e.Message + "\r\n" + e.StackTrace);
                ret = false;
            }
            // Runs after both the normal path and the exception path.
            cb.EndProgress();
            return ret;
        }

        public bool ShowAdvanced() {
            if (_canAdvanced) {
                throw new Exception("The method or operation is not implemented.");
            }

            return true;
        }

        public bool ShowSummary() {
            if (_canAdvanced) {
                throw new Exception("The method or operation is not implemented.");
            }

            return true;
        }

        /// <summary>
        /// A missing folder gives false without touching progress. An existing folder gives true
        /// even if no grain task was found, and any exception gives false after ending progress.
        /// </summary>
        public bool ValidateFolder(FODM.IfoDeviceLoader oDeviceLoader, string sFolder, FODM.IfoCallBack oCallBack) {
            FODMCallbackForwarder cb = new FODMCallbackForwarder(oCallBack);

            try {
                IO.DirectoryInfo diDir = new IO.DirectoryInfo(sFolder);

                if (diDir.Exists) {

                    // Matching ignores case; a .cn1 folder or one named Repository is opened as
                    // the card itself.
                    if (diDir.Extension.Equals(".cn1", StringComparison.OrdinalIgnoreCase)) {

                        ValidateOneFolder(diDir, oDeviceLoader, cb);
                    }
                    else {
                        if (diDir.Name.Equals("Repository", StringComparison.OrdinalIgnoreCase)) {
                            ValidateOneFolder(diDir, oDeviceLoader, cb);
                        }
                        else {
                            // The .cn1 children are scanned before the Repository children, and
                            // each scan has its own progress range that restarts at 0.
                            ValidateChildFolders(oDeviceLoader, cb, diDir, "*.cn1");
                            ValidateChildFolders(oDeviceLoader, cb, diDir, "Repository");
                        }
                    }

                    return true;
                }


                return false;

            }
            catch (Exception e) {
                // Files that were added before the exception remain in the loader's list.
                Debug.WriteLine(e.Message);
                cb.EndProgress();
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Only direct children matching pattern are opened; subfolders further down are not
        /// searched. Offset grows by 100 for each card folder.
        /// </summary>
        private void ValidateChildFolders(FODM.IfoDeviceLoader oDeviceLoader, FODMCallbackForwarder cb, IO.DirectoryInfo folder, string pattern) {
            IO.DirectoryInfo[] arrDir = folder.GetDirectories(pattern, IO.SearchOption.TopDirectoryOnly);
            cb.StartProgress(FODM.FODM_ProgressTypes.fodmSequentialProgress, 0, arrDir.Length * 100);
            foreach (IO.DirectoryInfo cardFolder in arrDir) {
                ValidateOneFolder(cardFolder, oDeviceLoader, cb);
                cb.Offset += 100;
            }
            cb.EndProgress();

        }
        private void ValidateOneFolder(IO.DirectoryInfo cardFolder, FODM.IfoDeviceLoader oDeviceLoader, FODM.IfoCallBack callback) {
            // Opens a fresh card object per folder by full path, and the files built below hold on
            // to it.
            CNH.ICNHV2Card card = COMInterop.Utils.CreateCardObject();
            card.OpenCard(cardFolder.FullName);
            foreach (CNH.ICNHV2Farm farm in card.FarmCollection) {
                string id = farm.GrowerSUID;
                CNH.CNHV2Grower grower = null;
                Grower g = null;
            
                // Prefers the card's grower record. Otherwise it falls back to the farm's stored
                // grower name with the farm's grower SUID.
                if (card.GrowerCollection.IsGrowerInColl(ref id, ref grower))
                {
                
                    g = new Grower(grower.Name, grower.SUID);
                }
                else
                {
                    g = new Grower(farm.GrowerName, id);

                }
                foreach (CNH.ICNHV2Field field in farm.FieldCollection) {
                    foreach (CNH.ICNHV2Task task in field.TaskCollection) {
                        // Only grain-transfer tasks become files. Tasks of every other operation
                        // type are skipped, and one Grower instance is shared by all files of a
                        // farm.
                        if (task.OperationType == CNH.CNHV2OperationType.cnhV2OperationTypeGrainTransfer) {
                            Debug.WriteLine(task.Name + "\t" + task.SUID);
                            vyg2File file = new vyg2File(cardFolder, card, g, farm, field, task);
                            oDeviceLoader.Device.Files.Add(file);

                        }

                    }
                }

            }
        }
    }
}
