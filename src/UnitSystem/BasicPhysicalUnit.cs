/*
 * Value type that stores a unit's tag with its SI factor and SI offset. The offset defaults to 0,
 * and BasicUnit builds its units as static instances.
 */
using System;

namespace BRABEREN.UnitSystem
{
    [Serializable]
    struct BasicPhysicalUnit
    {
        internal BasicPhysicalUnit(string tag, double SIfactor, double SIoffset = 0)
        {
            m_tag = tag;
            m_SIfactor = SIfactor;
            m_SIoffset = SIoffset;
        }

        internal string m_tag;
        internal double m_SIfactor;
        internal double m_SIoffset;


    }
}
