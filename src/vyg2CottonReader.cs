/*
 * Finds cotton-harvesting tasks on Voyager 2 card folders and reads the ones the user selects, as
 * a COM-visible FODM reader. ValidateFolder treats a folder ending in .cn1 or named Repository as
 * one card. For any other folder it opens each direct child folder that matches one of those two
 * names. Each opened card is walked farm by farm, field by field and task by task, and every
 * cotton-harvesting task becomes a vyg2File with a resolved Grower, added to the device loader's
 * file list. ReadFiles later reads the selected files through ReadAsCotton in list order, stopping
 * at the first failure.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FODM = TorraNor.COM.FODM;
using UOM = TorraNor.COM.UOM;
using IO = System.IO;
using CNH = CNHVoyager2;

namespace TorraNor.FODDs.vyg2FOD {

    [ProgId("vyg2FOD.vyg2CottonReader")]
    [Guid("E239A37D-C267-4852-8117-D5D731FF2573")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Serializable]
    public class vyg2CottonReader : FODM.IfoFODD, _vyg2CottonReader
    {
        #region members
        /// <summary>
        /// These capability flags are set only here and are read only through getters. Because
        /// _canAdvanced stays false, ShowAdvanced and ShowSummary return true instead of throwing.
        /// </summary>
        private bool _canAdvanced = false;
        private bool _canSelectProducts = false;
        private bool _canSetSensors = false;
        private bool _canSummarize = false;
        private bool _multiSelect = true;
        private string _context = "";
        private string _language = "EN";
        private string _name = "vyg2CottonReader";
        private string _syncName = "";
        private string _version = "";
        #endregion
        public vyg2CottonReader()
        {
        }

        #region IfoFODD Members

        public bool CanAdvanced
        {
            get { return _canAdvanced; }
        }

        public bool CanSelectProducts
        {
            get { return _canSelectProducts; }
        }

        public bool CanSetSensors
        {
            get { return _canSetSensors; }
        }

        public bool CanSummarize
        {
            get { return _canSummarize; }
        }

        public string Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public bool MultiSelect
        {
            get { return _multiSelect; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string SyncName
        {
            get { return _syncName; }
        }

        public string Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Registers ten device properties, each with a key, a caption and an empty default, and
        /// then nine left-justified file-list columns. The number in each column call is its width,
        /// so Field gets 120 and Grower and Farm get 100. It always returns true.
        /// </summary>
        public bool LoadDeviceProperties(FODM.IfoDeviceLoader loader)
        {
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

        public bool ReadFiles(FODM.IfoSummaryLoader sl, FODM.IfoFiles files, FODM.IfoCallBack callBack)
        {
            FODMCallbackForwarder cb = new FODMCallbackForwarder(callBack);
            bool ret = true;

            try
            {
                // The first pass counts only selected files to size the progress range. With 3
                // selected files the range is 0 to 300, and Offset is 0, 100 and 200 before each
                // read.
                int nNumFiles = 0;

                foreach (vyg2File file in files)
                {
                    if (file.Selected) nNumFiles++;
                }

                cb.StartProgress(FODM.FODM_ProgressTypes.fodmSequentialProgress, 0, nNumFiles * 100);

                // Each element is cast to vyg2File and the summary loader to IfoSummaryLoader3. A
                // failed cast throws, and the catch turns that into a false result.
                foreach (vyg2File file in files) {
                    if (file.Selected) {
                        ret = file.ReadAsCotton(cb, (FODM.IfoSummaryLoader3)sl);
                        cb.Offset += 100;
                    }
                    // Unselected files leave ret unchanged, so the loop breaks only right after a
                    // selected file whose read returned false, and later files are not read.
                    if (ret == false) break;
                }
            }
            catch (Exception e)
            {
                // Exceptions go to debug output, and the read is reported as failed.
                Debug.WriteLine(e.Message + "\r\n" + e.StackTrace);
                ret = false;
            }
            cb.EndProgress();
            return ret;
        }

        public bool ShowAdvanced()
        {
            if (_canAdvanced)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            return true;
        }

        public bool ShowSummary()
        {
            if (_canAdvanced)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            return true;
        }

        /// <summary>
        /// Returns true whenever the folder exists, even if no cotton task was found. Returns false
        /// when the folder is missing or when any step throws; an exception from one card stops the
        /// scan of the remaining folders, and files already added stay in the loader.
        /// </summary>
        public bool ValidateFolder(FODM.IfoDeviceLoader oDeviceLoader, string sFolder, FODM.IfoCallBack oCallBack)
        {
            FODMCallbackForwarder cb = new FODMCallbackForwarder(oCallBack);

            try
              {
                  IO.DirectoryInfo diDir = new IO.DirectoryInfo(sFolder);

                  if (diDir.Exists) {
                  
                      // Both tests ignore case, so a folder named Card.CN1 or repository is opened
                      // directly as a single card without a child scan.
                      if (diDir.Extension.Equals(".cn1", StringComparison.OrdinalIgnoreCase)) {
                        
                        ValidateOneFolder(diDir, oDeviceLoader, cb);
                        }
                      else {
                        if (diDir.Name.Equals("Repository", StringComparison.OrdinalIgnoreCase)) {
                            ValidateOneFolder(diDir, oDeviceLoader, cb);
                      }
                        else {
                            // The two scans run in order, .cn1 children first and then children
                            // named Repository. Each scan starts its own progress range from 0.
                            ValidateChildFolders(oDeviceLoader, cb, diDir, "*.cn1");
                            ValidateChildFolders(oDeviceLoader, cb, diDir, "Repository");
                        }
                    }

                    return true;
                  }


                  return false;

              }
            catch (Exception e)
              {
                  Debug.WriteLine(e.Message);
                  cb.EndProgress();
                  return false;
              }
        }
        #endregion

        /// <summary>
        /// Looks only at direct children, not deeper levels. With no match the range is 0 to 0 and
        /// is ended at once.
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
            // A new card object is opened by full path for each folder. Every vyg2File made from
            // this folder keeps this same card.
            CNH.ICNHV2Card card = COMInterop.Utils.CreateCardObject();
            card.OpenCard(cardFolder.FullName);
            foreach (CNH.ICNHV2Farm farm in card.FarmCollection) {
                string id = farm.GrowerSUID;
                CNH.CNHV2Grower grower = null;
                Grower g = null;
                
                // On a true result, the grower filled in through the ref argument supplies the
                // name and SUID. Otherwise the farm's grower name is paired with id, which is also
                // passed by ref.
                if (card.GrowerCollection.IsGrowerInColl(ref id, ref grower))
                {
                
                    g = new Grower(grower.Name, grower.SUID);
                }
                else
                {
                    g = new Grower(farm.GrowerName, id);

                }
                foreach(CNH.ICNHV2Field field in farm.FieldCollection) {
                    foreach (CNH.ICNHV2Task task in field.TaskCollection) {
                        // Only cotton-harvesting tasks are kept. All tasks of one farm share a
                        // single Grower instance, and a farm with no such task adds nothing.
                        if (task.OperationType == CNH.CNHV2OperationType.cnhV2OperationTypeCottonHarvesting) {
                            Debug.WriteLine(task.Name + "\t" + task.SUID);
                            vyg2File file = new vyg2File(cardFolder, card, g, farm, field, task);
                            oDeviceLoader.Device.Files.Add(file);
                        
                        }
                    
                    }
                } 
                
            }
        }
    }
    /// <summary>
    /// Holds a grower's name and SUID, which are read-only after construction. The name is passed
    /// through Globals.ReplaceBadCharacters, while the SUID is stored as given.
    /// </summary>
    class Grower {
        private string _name;
        private string _suid;
        internal Grower(string name, string SUID){
            _name = Globals.ReplaceBadCharacters(name);
            _suid = SUID;
        }
        public string Name{
            get{return _name;}
        }
        public string SUID{
            get{return _suid;}
        }
    }
}
