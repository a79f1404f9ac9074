// Stand-in for the host's unit engine (ProgId mpsUOMEngine.mpsUOMFactory), which cannot be had here.
// It converts for real between the units vyg2FOD names. The host's display units are:
// UNITS_DISTANCE inches, UNITS_MASS pounds, UNITS_VOLUME US gallons.
// Where two units measure different things, a conversion keeps the number as it is.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TorraNor.COM.UOM
{
    public enum MPS_UOM_Units
    {
        mpsUOMUnitsNone = 0, kImpsUOMValue = 0, UNITS_MISC = 0,
        kImpsUOMWidthIn = 1, kImpsUOMWidthInch = 1, UNITS_DISTANCE = 1,
        kImpsUOMWidthFt = 2,
        mpsUOMUnitsMeterExact = 3, UNITS_METERS = 3,
        UNITS_ACREAGE = 4, kImpsUOMMassAcre = 4, kImpsUOMVolumeAcre = 4,
        UNITS_HECTARES = 5,
        kImpsUOMMassLb = 6, UNITS_MASS = 6,
        kImpsUOMMassOz = 7,
        kImpsUOMMassCwt = 8,
        kImpsUOMMassKg = 9,
        UNITS_TONS = 10,
        kImpsUOMVolumeUSGal = 11, UNITS_VOLUME = 11,
        kImpsUOMVolumeBu = 12,
        kImpsUOMVolumeBu2 = 13,
        UNITS_TIME_SECOND = 14,
        UNITS_DEGREES = 15,
        UNITS_PERCENT = 16, kImpsUOMRatio = 16,
        UNITS_COUNT = 17
    }

    public interface ImpsUOM
    {
        MPS_UOM_Units Unit { get; }
        MPS_UOM_Units Unit2 { get; }
    }

    public interface ImpsUOMValue : ImpsUOM
    {
        double Value { get; set; }
        void LoadValue(double value, MPS_UOM_Units unit, MPS_UOM_Units unit2);
    }

    public interface ImpsCommodityUOM : ImpsUOM
    {
        double Factor { get; }
        double TargetMC { get; }
        bool AdjustMoisture { get; }
        bool CalcAsTurnout { get; set; }
    }

    public interface ImpsUOMFactory
    {
        ImpsUOM GetUOM(MPS_UOM_Units unit, MPS_UOM_Units unit2);
        ImpsUOM GetUOM2(MPS_UOM_Units unit);
        ImpsUOMValue GetUOMValue(MPS_UOM_Units unit, MPS_UOM_Units unit2);
        ImpsUOMValue GetUOMValue2(MPS_UOM_Units unit);
        ImpsUOMValue GetUOMValueEx(MPS_UOM_Units unit, MPS_UOM_Units unit2, double value);
        ImpsCommodityUOM GetCommodityUOM(MPS_UOM_Units unit, MPS_UOM_Units unit2, double factor, double targetMC, bool adjustMoisture);
        double Convert(double value, ImpsUOM from, ImpsUOM to);
    }

    [ProgId("mpsUOMEngine.mpsUOMFactory")]
    public class mpsUOMFactory : ImpsUOMFactory
    {
        // Each unit's kind and its size in the kind's base unit (metre, square metre, kilogram, litre).
        private static readonly Dictionary<MPS_UOM_Units, KeyValuePair<string, double>> Units = new Dictionary<MPS_UOM_Units, KeyValuePair<string, double>>
        {
            { MPS_UOM_Units.mpsUOMUnitsNone, Unit("none", 1) },
            { MPS_UOM_Units.kImpsUOMWidthIn, Unit("length", 0.0254) },
            { MPS_UOM_Units.kImpsUOMWidthFt, Unit("length", 0.3048) },
            { MPS_UOM_Units.mpsUOMUnitsMeterExact, Unit("length", 1) },
            { MPS_UOM_Units.UNITS_ACREAGE, Unit("area", 4046.8564224) },
            { MPS_UOM_Units.UNITS_HECTARES, Unit("area", 10000) },
            { MPS_UOM_Units.kImpsUOMMassLb, Unit("mass", 0.45359237) },
            { MPS_UOM_Units.kImpsUOMMassOz, Unit("mass", 0.028349523125) },
            { MPS_UOM_Units.kImpsUOMMassCwt, Unit("mass", 45.359237) },
            { MPS_UOM_Units.kImpsUOMMassKg, Unit("mass", 1) },
            { MPS_UOM_Units.UNITS_TONS, Unit("mass", 907.18474) },
            { MPS_UOM_Units.kImpsUOMVolumeUSGal, Unit("volume", 3.785411784) },
            { MPS_UOM_Units.kImpsUOMVolumeBu, Unit("volume", 35.23907016688) },
            { MPS_UOM_Units.kImpsUOMVolumeBu2, Unit("volume", 35.23907016688) },
            { MPS_UOM_Units.UNITS_TIME_SECOND, Unit("time", 1) },
            { MPS_UOM_Units.UNITS_DEGREES, Unit("angle", 1) },
            { MPS_UOM_Units.UNITS_PERCENT, Unit("percent", 1) },
            { MPS_UOM_Units.UNITS_COUNT, Unit("count", 1) },
        };

        private static KeyValuePair<string, double> Unit(string kind, double size)
        {
            return new KeyValuePair<string, double>(kind, size);
        }

        /// <summary>How many of unit 'to' one 'from' makes; 1 where the two measure different things.</summary>
        internal static double Factor(MPS_UOM_Units from, MPS_UOM_Units to)
        {
            KeyValuePair<string, double> f = Units[from], t = Units[to];
            return f.Key == t.Key ? f.Value / t.Value : 1;
        }

        public ImpsUOM GetUOM(MPS_UOM_Units unit, MPS_UOM_Units unit2) { return new mpsUOMValue(unit, unit2, 0); }
        public ImpsUOM GetUOM2(MPS_UOM_Units unit) { return new mpsUOMValue(unit, MPS_UOM_Units.mpsUOMUnitsNone, 0); }
        public ImpsUOMValue GetUOMValue(MPS_UOM_Units unit, MPS_UOM_Units unit2) { return new mpsUOMValue(unit, unit2, 0); }
        public ImpsUOMValue GetUOMValue2(MPS_UOM_Units unit) { return new mpsUOMValue(unit, MPS_UOM_Units.mpsUOMUnitsNone, 0); }
        public ImpsUOMValue GetUOMValueEx(MPS_UOM_Units unit, MPS_UOM_Units unit2, double value) { return new mpsUOMValue(unit, unit2, value); }

        public ImpsCommodityUOM GetCommodityUOM(MPS_UOM_Units unit, MPS_UOM_Units unit2, double factor, double targetMC, bool adjustMoisture)
        {
            return new mpsCommodityUOM(unit, unit2, factor, targetMC, adjustMoisture);
        }

        public double Convert(double value, ImpsUOM from, ImpsUOM to)
        {
            return value * Factor(from.Unit, to.Unit) / Factor(from.Unit2, to.Unit2);
        }
    }

    public class mpsUOMValue : ImpsUOMValue
    {
        internal mpsUOMValue(MPS_UOM_Units unit, MPS_UOM_Units unit2, double value)
        {
            Unit = unit;
            Unit2 = unit2;
            Value = value;
        }
        public MPS_UOM_Units Unit { get; private set; }
        public MPS_UOM_Units Unit2 { get; private set; }
        public double Value { get; set; }

        /// <summary>Loads a value given in unit per unit2, converted into this value's own units.</summary>
        public void LoadValue(double value, MPS_UOM_Units unit, MPS_UOM_Units unit2)
        {
            Value = value * mpsUOMFactory.Factor(unit, Unit) / mpsUOMFactory.Factor(unit2, Unit2);
        }
    }

    public class mpsCommodityUOM : ImpsCommodityUOM
    {
        internal mpsCommodityUOM(MPS_UOM_Units unit, MPS_UOM_Units unit2, double factor, double targetMC, bool adjustMoisture)
        {
            Unit = unit;
            Unit2 = unit2;
            Factor = factor;
            TargetMC = targetMC;
            AdjustMoisture = adjustMoisture;
        }
        public MPS_UOM_Units Unit { get; private set; }
        public MPS_UOM_Units Unit2 { get; private set; }
        public double Factor { get; private set; }
        public double TargetMC { get; private set; }
        public bool AdjustMoisture { get; private set; }
        public bool CalcAsTurnout { get; set; }
    }
}
