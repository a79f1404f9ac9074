using System;
using System.Collections;
using System.Collections.Generic;
using CNHVoyager2;

namespace TorraNor.FODDs.vyg2FOD
{
    /// <summary>
    /// The data sets of one task, one Channel each in the task's order, stepped through together.
    /// The position of a step comes from the first channel that still has a sample.
    /// </summary>
    class ChannelSet : IEnumerable
    {
        private ICNHV2Task _task = null;
        private List<Channel> _channels = new List<Channel>();

        public ChannelSet(ICNHV2Task task)
        {
            _task = task;
            for (int i = 1; i <= task.DatasetCollection.Count; i++)
                _channels.Add(new Channel(task.DatasetCollection[i]));
        }

        public ICNHV2Task Task
        {
            get { return _task; }
        }

        public int Count
        {
            get { return _channels.Count; }
        }

        public Channel this[int index]
        {
            get { return _channels[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _channels.GetEnumerator();
        }

        /// <summary>
        /// Gives each channel the card's product that its data set names by product ID.
        /// </summary>
        public void LoadProducts(ICNHV2Card card)
        {
            foreach (Channel channel in _channels)
            {
                CNHV2Property property = null;
                CNHV2Product product = null;
                if (channel.DataSet.PropertyCollection.IsPropertyInColl(CNHV2PropertyType.CNHV2_P_PRODUCT_ID, ref property))
                {
                    String productID = property.Value.ToString();
                    card.ProductCollection.IsProductInColl(ref productID, ref product);
                }
                channel.Product = product;
            }
        }

        /// <summary>
        /// Moves every channel to its next sample and returns how many still have one.
        /// </summary>
        public int Increment()
        {
            int count = 0;
            foreach (Channel channel in _channels)
            {
                if (channel.Increment())
                    count++;
            }
            return count;
        }

        /// <summary>
        /// The sample count of the longest data set.
        /// </summary>
        public int RecordCount
        {
            get
            {
                int count = 0;
                foreach (Channel channel in _channels)
                    count = Math.Max(count, channel.DataSet.DatasetSampleCollection.Count);
                return count;
            }
        }

        private ICNHV2DatasetSample Sample
        {
            get
            {
                foreach (Channel channel in _channels)
                {
                    if (channel.Sample != null)
                        return channel.Sample;
                }
                return null;
            }
        }

        public double Longitude
        {
            get { return Sample.Longitude; }
        }

        public double Latitude
        {
            get { return Sample.Latitude; }
        }

        public double Heading
        {
            get { return Sample.Heading; }
        }

        public double Elevation
        {
            get { return Sample.Elevation; }
        }

        public double Seconds
        {
            get { return Sample.SamplingInterval; }
        }

        public double Distance
        {
            get { return Sample.Distance; }
        }

        public double Width
        {
            get { return Sample.Width; }
        }

        /// <summary>
        /// True when any channel's current sample is working.
        /// </summary>
        public bool Engaged
        {
            get
            {
                foreach (Channel channel in _channels)
                {
                    if (channel.Sample != null && channel.Sample.WorkStatus == CNHV2WorkStatusType.CNHV2_WS_PROCESS_AREA)
                        return true;
                }
                return false;
            }
        }
    }
}
