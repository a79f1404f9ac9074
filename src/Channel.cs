using CNHVoyager2;

namespace TorraNor.FODDs.vyg2FOD
{
    /// <summary>
    /// One data set of a task, stepped through sample by sample by its ChannelSet.
    /// </summary>
    class Channel
    {
        private ICNHV2Dataset _dataSet = null;
        private CNHV2Product _product = null;
        // 1-based index of the current sample; 0 before the first step.
        private int _index = 0;

        internal Channel(ICNHV2Dataset dataSet)
        {
            _dataSet = dataSet;
        }

        public ICNHV2Dataset DataSet
        {
            get { return _dataSet; }
        }

        /// <summary>
        /// The card's product named by the data set, or null when it names none.
        /// </summary>
        public CNHV2Product Product
        {
            get { return _product; }
            set { _product = value; }
        }

        /// <summary>
        /// The current sample, or null before the first step and once the data set has run out.
        /// </summary>
        public ICNHV2DatasetSample Sample
        {
            get
            {
                if (_index < 1 || _index > _dataSet.DatasetSampleCollection.Count)
                    return null;
                return _dataSet.DatasetSampleCollection[_index];
            }
        }

        /// <summary>
        /// Moves to the next sample; true while there is one.
        /// </summary>
        internal bool Increment()
        {
            _index++;
            return Sample != null;
        }
    }
}
