/*
 * Holds a fixed, in-memory table of Crop records and looks them up by numeric ID. The constructor
 * fills the list once, in ID order, and the indexer reads it by list position, so each record's ID
 * and its position must stay equal. Any ID past the end of the table falls back to the last
 * record, which is the "None" entry.
 */
using System.Collections.Generic;

namespace TorraNor.FODDs.vyg2FOD
{
    class Crops
    {
        /// <summary>
        /// Filled only in the constructor and not changed afterwards; the indexer treats a record's
        /// position in this list as its ID.
        /// </summary>
        private List<Crop> _crops = new List<Crop>();
        /// <summary>
        /// Adds 55 records with IDs 0 to 54, one per position. A new crop must go at the position
        /// given as its first argument, and "None" must stay last, because the indexer returns the
        /// final element for unknown IDs.
        /// </summary>
        public Crops()
        {
            _crops.Add(new Crop(0, "Beans-Soybeans", "Beans", "Low", 13.0, 60.0));
            _crops.Add(new Crop(1, "Corn", "Corn", "High", 15.5, 56.0));
            _crops.Add(new Crop(2, "Wheat", "Cereal", "Low", 13.5, 60.0));
            _crops.Add(new Crop(3, "Oats", "Cereal", "Low", 14.0, 32.0));
            _crops.Add(new Crop(4, "Rye-Winter", "Cereal", "Low", 14.0, 56.0));
            _crops.Add(new Crop(5, "Barley-Winter", "Cereal", "Low", 14.5, 48.0));
            _crops.Add(new Crop(6, "Sorghum", "Cereal", "Low", 15.5, 56.0));
            _crops.Add(new Crop(7, "Popcorn", "Corn", "Low", 15.5, 100.0));
            _crops.Add(new Crop(8, "Beans-Edible", "Beans", "Low", 13.0, 60.0));
            _crops.Add(new Crop(9, "Corn2", "Corn", "High", 15.5, 56.0));
            _crops.Add(new Crop(10, "Canola", "Cereal", "Low", 8.5, 50.0));
            _crops.Add(new Crop(11, "Rice", "Cereal", "Low", 14.0, 45.0));
            _crops.Add(new Crop(12, "Sunflowers", "Cereal", "Low", 10.0, 100.0));
            _crops.Add(new Crop(13, "Maize CCM", "Corn", "High", 15.5, 56.0));
            _crops.Add(new Crop(14, "Maize", "Corn", "High", 15.5, 56.0));
            _crops.Add(new Crop(15, "Grains-Other", "Other", "Low", 14.0, 40.0));
            _crops.Add(new Crop(16, "Alfalfa", "Grass", "Low", 14.0, 60.0));
            _crops.Add(new Crop(17, "Barley-Fall", "Cereal", "Low", 14.5, 48.0));
            _crops.Add(new Crop(18, "Barley-Spring", "Cereal", "Low", 14.5, 48.0));
            _crops.Add(new Crop(19, "Beans-Adzuki", "Beans", "Low", 13.0, 60.0));
            _crops.Add(new Crop(20, "Beans-Faber", "Cereal", "Low", 13.0, 60.0));
            _crops.Add(new Crop(21, "Beans-Field", "Beans", "Low", 13.0, 60.0));
            _crops.Add(new Crop(22, "Buckwhea", "Cereal", "Low", 13.0, 44.0));
            _crops.Add(new Crop(23, "Borage", "Grass", "Low", 14.0, 60.0));
            _crops.Add(new Crop(24, "Clover-Crimson", "Grass", "Low", 14.0, 60.0));
            _crops.Add(new Crop(25, "Clover-White", "Grass", "Low", 14.0, 60.0));
            _crops.Add(new Crop(26, "Flax \tOil", "Cereal", "Low", 10.0, 60.0));
            _crops.Add(new Crop(27, "Grass-Bent", "Grass", "Low", 14.0, 14.0));
            _crops.Add(new Crop(28, "Grass-Blue", "Grass", "Low", 14.0, 14.0));
            _crops.Add(new Crop(29, "Grass-Red Fescue", "Grass", "Low", 14.0, 14.0));
            _crops.Add(new Crop(30, "Grass-Orchard", "Grass", "Low", 14.0, 14.0));
            _crops.Add(new Crop(31, "Lentils", "Beans", "Low", 14.0, 60.0));
            _crops.Add(new Crop(32, "Grass", "Grass", "Low", 14.0, 14.0));
            _crops.Add(new Crop(33, "Ryegrass-Annual", "Grass", "Low", 14.0, 56.0));
            _crops.Add(new Crop(34, "Lupins", "Beans", "Low", 13.0, 60.0));
            _crops.Add(new Crop(35, "Meadowfoam", "Grass", "Low", 12.0, 60.0));
            _crops.Add(new Crop(36, "Millet", "Cereal", "Low", 13.0, 50.0));
            _crops.Add(new Crop(37, "Mustard", "Cereal", "Low", 10.0, 55.0));
            _crops.Add(new Crop(38, "Peanuts", "Cereal", "Low", 10.0, 45.0));
            _crops.Add(new Crop(39, "Peas-Chick", "Beans", "Low", 13.0, 60.0));
            _crops.Add(new Crop(40, "Peas-Field", "Beans", "Low", 13.0, 60.0));
            _crops.Add(new Crop(41, "Rape Seed", "Cereal", "Low", 8.5, 60.0));
            _crops.Add(new Crop(42, "Rice-Wild", "Cereal", "Low", 14.0, 45.0));
            _crops.Add(new Crop(43, "Ryegrass-Per", "Grass", "Low", 14.0, 56.0));
            _crops.Add(new Crop(44, "Rye-Spring", "Cereal", "Low", 14.0, 56.0));
            _crops.Add(new Crop(45, "Safflower", "Cereal", "Low", 8.0, 38.0));
            _crops.Add(new Crop(46, "Triticale", "Cereal", "Low", 14.0, 50.0));
            _crops.Add(new Crop(47, "Wheat-Durum", "Cereal", "Low", 13.5, 60.0));
            _crops.Add(new Crop(48, "Wheat-Spring", "Cereal", "Low", 13.5, 60.0));
            _crops.Add(new Crop(49, "Wheat-Winter", "Cereal", "Low", 13.5, 60.0));
            // The four Cotton entries carry identical values and differ only in ID and name, so
            // each ID still resolves to its own record.
            _crops.Add(new Crop(50, "Cotton", "Cotton", "Low", 33.0, 500.0));
            _crops.Add(new Crop(51, "Cotton 2", "Cotton", "Low", 33.0, 500.0));
            _crops.Add(new Crop(52, "Cotton 3", "Cotton", "Low", 33.0, 500.0));
            _crops.Add(new Crop(53, "Cotton 4", "Cotton", "Low", 33.0, 500.0));
            // Kept last as the fallback record: the indexer returns it for any ID of 55 or more.
            _crops.Add(new Crop(54, "None", "None", "Low", 1.0, 1.0));
        }

        /// <summary>
        /// Lookup is by list position, not by searching for the ID passed to Crop, so it depends on
        /// the constructor adding records in ID order.
        /// </summary>
        public Crop this[int cropID]
        {
            get
            {
                // For example, 14 returns the Maize entry, while 99 is not below Count (55) and
                // returns the entry at position 54, "None". A negative ID is not clamped, so the
                // list indexer throws ArgumentOutOfRangeException.
                return cropID < _crops.Count ? _crops[cropID] : _crops[_crops.Count - 1];
            }
        }
    }
}
