using System;
using System.Globalization;
using CNHVoyager2;

namespace TorraNor.FODDs.vyg2FOD
{
    /// <summary>
    /// Ties a machine part to a channel, or to one section (and subsection) of the channel's
    /// samples, numbered from 1. Engaged and AppRate are read at the channel's current sample; a
    /// section or subsection without a value of its own takes the one above it.
    /// </summary>
    class XRef
    {
        private Channel _silo = null;
        private int _section = 0;
        private int _subSection = 0;

        public XRef(Channel silo)
            : this(silo, 0, 0)
        {
        }

        public XRef(Channel silo, int section)
            : this(silo, section, 0)
        {
        }

        public XRef(Channel silo, int section, int subSection)
        {
            _silo = silo;
            _section = section;
            _subSection = subSection;
        }

        public Channel Silo
        {
            get { return _silo; }
        }

        public bool Engaged
        {
            get
            {
                ICNHV2DatasetSample sample = _silo.Sample;
                if (sample == null)
                    return false;
                CNHV2Property property = FindProperty(sample, CNHV2PropertyType.CNHV2Property_SectionWorkStatus);
                if (property != null)
                    return (Int32)property.Value == (Int32)CNHV2WorkStatusType.CNHV2_WS_PROCESS_AREA;
                return sample.WorkStatus == CNHV2WorkStatusType.CNHV2_WS_PROCESS_AREA;
            }
        }

        /// <summary>
        /// The application rate at the current sample; throws where the card holds no number.
        /// </summary>
        public double AppRate
        {
            get
            {
                ICNHV2DatasetSample sample = _silo.Sample;
                if (sample == null)
                    return 0;
                CNHV2Property property = FindProperty(sample, CNHV2PropertyType.CNHV2Property_SectionAppRate);
                if (property != null)
                    return Convert.ToDouble(property.Value, CultureInfo.InvariantCulture);
                CNHV2Attribute attribute = null;
                if (sample.AttributeCollection.IsAttributeInColl(CNHV2AttributeType.CNHV2_A_APPLICATION_RATE, ref attribute))
                    return Convert.ToDouble(attribute.Value, CultureInfo.InvariantCulture);
                return 0;
            }
        }

        /// <summary>
        /// The subsection's property, else the section's; null at channel level or when neither has it.
        /// </summary>
        private CNHV2Property FindProperty(ICNHV2DatasetSample sample, CNHV2PropertyType type)
        {
            if (_section < 1 || _section > sample.SampleSectionCollection.Count)
                return null;
            ICNHV2SampleSection section = sample.SampleSectionCollection[_section];
            CNHV2Property property = null;
            if (_subSection >= 1 && _subSection <= section.SampleSubSectionCollection.Count
                && section.SampleSubSectionCollection[_subSection].PropertyCollection.IsPropertyInColl(type, ref property))
                return property;
            if (section.PropertyCollection.IsPropertyInColl(type, ref property))
                return property;
            return null;
        }
    }
}
