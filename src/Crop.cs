/*
 * Holds one crop's ID, name, type, flow, TargetMC and pounds-per-bushel values, set once through
 * the constructor and afterwards exposed only through read-only properties.
 */
using System;

namespace TorraNor.FODDs.vyg2FOD
{
    class Crop
    {
        /// <summary>
        /// These starting values never survive, because the only constructor overwrites every
        /// field.
        /// </summary>
        private Int32 _cropID = 0;
        private string _name = "";
        private string _type = "";
        private string _flow = "";
        private double _targetMC = 0;
        private double _lbsPerBu = 0;
        /// <summary>
        /// Each argument is stored exactly as given, with no checks, so a null name or a zero
        /// lbsPerBu passes straight through to the matching property.
        /// </summary>
        public Crop(Int32 cropID, string name, string type, string flow, double targetMC, double lbsPerBu)
        {
            _cropID = cropID;
            _name = name;
            _type = type;
            _flow = flow;
            _targetMC = targetMC;
            _lbsPerBu = lbsPerBu;
        }
        public Int32 CropID
        {
            get { return _cropID; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string Type
        {
            get { return _type; }
        }
        public string Flow
        {
            get { return _flow; }
        }
        /// <summary>
        /// This returns the constructor's targetMC unchanged; no unit or scale conversion happens
        /// here.
        /// </summary>
        public double TargetMC
        {
            get { return _targetMC; }
        }
        public double LbsPerBu
        {
            get { return _lbsPerBu; }
        }
    }
}
