using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using FODM = TorraNor.COM.FODM;
using UOM = TorraNor.COM.UOM;

namespace TorraNor.FODDs.vyg2FOD
{
    /// <summary>
    /// Publishes the host's resources, or prescription grids, as a card folder under the output
    /// path, in the format that the card library reads. Response tells what was written.
    /// </summary>
    class ResourcesExport
    {
        private const string CardName = "vyg2FOD.cn1";
        private const double MetresPerDegree = Math.PI * 6378137.0 / 180.0;
        private string _outputPath = "";
        private FODM.IfoSummary3 _summary = null;
        private List<FODM.IfoDomain> _growers = new List<FODM.IfoDomain>();
        private List<FODM.IfoDomain> _farms = new List<FODM.IfoDomain>();
        private List<FODM.IfoDomain> _fields = new List<FODM.IfoDomain>();
        private List<FODM.IfoProduct> _products = new List<FODM.IfoProduct>();
        private List<Grid> _grids = new List<Grid>();
        private StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// One prescription grid: square cells counted from the south-west corner of the sites.
        /// </summary>
        private class Grid
        {
            public string Name;
            public string Field;
            public string Rate;
            public double CellSize;
            public double West;
            public double South;
            public int Rows;
            public int Columns;
            // Keyed by row * Columns + column: the sum of the rates and the count of the sites.
            public SortedDictionary<int, double[]> Cells = new SortedDictionary<int, double[]>();
        }

        public ResourcesExport(string outputPath)
        {
            _outputPath = outputPath;
        }

        public string Response
        {
            get { return _builder.ToString(); }
        }

        /// <summary>
        /// Collects the summary's growers, farms, fields and products; false when it has none.
        /// </summary>
        public bool Publishvyg2Resources(FODM.IfoSummary3 summary, FODM.FODM_PublishFlags flags, FODM.IfoSyncFactory syncFactory, FODMCallbackForwarder callback)
        {
            _summary = summary;
            foreach (FODM.IfoDomain domain in summary.Domains)
            {
                if (domain.DomainType == FODM.FODM_DomainTypes.kFODMDomainGrower)
                    _growers.Add(domain);
                else if (domain.DomainType == FODM.FODM_DomainTypes.kFODMDomainFarm)
                    _farms.Add(domain);
                else if (domain.DomainType == FODM.FODM_DomainTypes.kFODMDomainField)
                    _fields.Add(domain);
            }
            foreach (FODM.IfoProduct product in summary.Products)
                _products.Add(product);
            return _growers.Count + _farms.Count + _fields.Count + _products.Count > 0;
        }

        /// <summary>
        /// Makes one grid for each region whose sensors carry application rates. A site's rate is
        /// the value of the region's first such sensor; a cell holds the mean rate of its sites.
        /// False when no region has rate data, or the host's callback stops the publish.
        /// </summary>
        public bool Publishvyg2Rxs(FODM.IfoSummary3 summary, FODM.FODM_PublishFlags flags, FODM.IfoSyncFactory syncFactory, UOM.ImpsUOMValue gridSize, FODMCallbackForwarder callback)
        {
            UOM.ImpsUOMFactory uom = Globals.Instance.UOM;
            double cellSize = uom.Convert(gridSize.Value, gridSize, uom.GetUOM2(UOM.MPS_UOM_Units.UNITS_METERS));
            bool cont = true;

            callback.StartProgress(FODM.FODM_ProgressTypes.fodmSequentialProgress, 0, summary.Regions.Count);
            for (int i = 1; i <= summary.Regions.Count && cont; i++)
            {
                FODM.IfoRegion region = summary.Regions[i];
                FODM.IfoSensorUse rate = null;
                foreach (FODM.IfoSensorUse use in region.SensorUses)
                {
                    if (rate == null && use.Sensor.XREF is XRef)
                        rate = use;
                }
                if (rate != null && region.Sites.Count > 0)
                    _grids.Add(MakeGrid(region, rate.Key, cellSize));
                cont = callback.Progress(i);
            }
            callback.EndProgress();
            return cont && _grids.Count > 0;
        }

        private static Grid MakeGrid(FODM.IfoRegion region, string rate, double cellSize)
        {
            Grid grid = new Grid();
            grid.Name = region.Name;
            grid.Field = Suid(region.Domain.Key);
            grid.Rate = rate;
            grid.CellSize = cellSize;
            grid.West = double.MaxValue;
            grid.South = double.MaxValue;
            double east = double.MinValue, north = double.MinValue;
            foreach (FODM.foSite site in region.Sites)
            {
                grid.West = Math.Min(grid.West, site.Longitude);
                grid.South = Math.Min(grid.South, site.Latitude);
                east = Math.Max(east, site.Longitude);
                north = Math.Max(north, site.Latitude);
            }
            // Degrees of longitude are shorter away from the equator.
            double eastScale = MetresPerDegree * Math.Cos((grid.South + north) / 2 * Math.PI / 180);
            grid.Columns = (int)((east - grid.West) * eastScale / cellSize) + 1;
            grid.Rows = (int)((north - grid.South) * MetresPerDegree / cellSize) + 1;
            foreach (FODM.foSite site in region.Sites)
            {
                int column = (int)((site.Longitude - grid.West) * eastScale / cellSize);
                int row = (int)((site.Latitude - grid.South) * MetresPerDegree / cellSize);
                double[] cell;
                if (!grid.Cells.TryGetValue(row * grid.Columns + column, out cell))
                    grid.Cells[row * grid.Columns + column] = cell = new double[2];
                cell[0] += site.Values[rate];
                cell[1]++;
            }
            return grid;
        }

        /// <summary>
        /// The card's own ID of a domain: its key without the "256:"-style type prefix.
        /// </summary>
        private static string Suid(string key)
        {
            return key.Substring(key.IndexOf(':') + 1);
        }

        private static string Text(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes what was collected as a card folder under the output path, which must exist.
        /// False when it cannot be written; then nothing is.
        /// </summary>
        public bool Export()
        {
            if (!Directory.Exists(_outputPath))
                return false;
            string folder = Path.Combine(_outputPath, CardName);
            StringBuilder card = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(card, settings))
            {
                writer.WriteStartElement("Card");
                foreach (FODM.IfoDomain grower in _growers)
                    WriteElement(writer, "Grower", true, "SUID", Suid(grower.Key), "Name", grower.Name);
                foreach (FODM.IfoProduct product in _products)
                    WriteElement(writer, "Product", true, "SUID", product.Key, "Name", product.Name);
                foreach (FODM.IfoDomain farm in _farms)
                {
                    FODM.IfoDomain grower = _summary.Domains[farm.ParentKey];
                    WriteElement(writer, "Farm", false, "SUID", Suid(farm.Key), "Name", farm.Name,
                        "GrowerSUID", Suid(farm.ParentKey), "GrowerName", grower == null ? "" : grower.Name);
                    foreach (FODM.IfoDomain field in _fields)
                    {
                        if (field.ParentKey == farm.Key)
                            WriteElement(writer, "Field", true, "SUID", Suid(field.Key), "Name", field.Name);
                    }
                    writer.WriteEndElement();
                }
                foreach (Grid grid in _grids)
                    WriteGrid(writer, grid);
                writer.WriteEndElement();
            }

            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, CNHVoyager2.CNHV2Card.FileName), card.ToString());
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return false;
            }

            using (XmlWriter writer = XmlWriter.Create(_builder, settings))
            {
                WriteElement(writer, "Result", false, "Card", folder, "Growers", _growers.Count.ToString(), "Farms", _farms.Count.ToString(),
                    "Fields", _fields.Count.ToString(), "Products", _products.Count.ToString(), "Prescriptions", _grids.Count.ToString());
                foreach (Grid grid in _grids)
                    WriteGrid(writer, grid);
                writer.WriteEndElement();
            }
            return true;
        }

        private static void WriteGrid(XmlWriter writer, Grid grid)
        {
            WriteElement(writer, "Prescription", false, "Name", grid.Name, "Field", grid.Field, "Rate", grid.Rate,
                "CellSize", Text(grid.CellSize), "West", Text(grid.West), "South", Text(grid.South),
                "Rows", grid.Rows.ToString(), "Columns", grid.Columns.ToString(), "Cells", grid.Cells.Count.ToString());
            foreach (KeyValuePair<int, double[]> cell in grid.Cells)
            {
                WriteElement(writer, "Cell", true, "Row", (cell.Key / grid.Columns).ToString(), "Column", (cell.Key % grid.Columns).ToString(),
                    "Rate", Text(cell.Value[0] / cell.Value[1]));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Starts an element with the given name and value pairs as attributes, and ends it too
        /// when asked.
        /// </summary>
        private static void WriteElement(XmlWriter writer, string name, bool end, params string[] attributes)
        {
            writer.WriteStartElement(name);
            for (int i = 0; i < attributes.Length; i += 2)
                writer.WriteAttributeString(attributes[i], attributes[i + 1]);
            if (end)
                writer.WriteEndElement();
        }
    }
}
