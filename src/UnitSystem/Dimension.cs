/*
 * Represents a compound physical unit as a list of basic units raised to integer powers, together
 * with a factor and offset that map its values to SI. A single-unit Dimension is built from one
 * UnitNode, and compound ones come from * and /. These operators clone the left operand, append
 * the right operand's nodes (negating powers for division) and combine the factors. Simplification
 * merges repeated units and orders them by power, and every change ends by rebuilding the display
 * name.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace BRABEREN.UnitSystem
{
    /// <summary>
    /// Value type pairing a basic unit with an integer exponent, so copies such as the one edited
    /// in operator / never alter the source node.
    /// </summary>
    [Serializable]
    struct UnitNode : ICloneable
    {
        public BasicPhysicalUnit m_basicUnit;
        public int m_power;
        public UnitNode(BasicPhysicalUnit basicUnit, int power = 1)
        {
            m_basicUnit = basicUnit;
            m_power = power;
        }
        public object Clone()
        {
            UnitNode node = new UnitNode(m_basicUnit, m_power);
            return node;
        }
    }

    [Serializable]
    class Dimension : ICloneable
    {
        string m_name;
        LinkedList<UnitNode> m_unit;
        /// <summary>
        /// Scale to SI, equal to the basic unit's factor raised to the node's power for a
        /// single-unit Dimension, and the product or quotient of the operands' factors for a
        /// compound one.
        /// </summary>
        double m_SIfactor;
        /// <summary>
        /// Offset subtracted before scaling; only a non-zero offset blocks * and /.
        /// </summary>
        double m_SIoffset;

        internal Dimension(UnitNode unit)
        {
            m_unit = new LinkedList<UnitNode>();
            m_unit.AddFirst(unit);
            // Example: a basic factor of 1000 with power 2 gives 1000000; the offset is taken
            // unchanged, not raised to the power.
            m_SIfactor = Math.Pow(unit.m_basicUnit.m_SIfactor, unit.m_power);
            m_SIoffset = unit.m_basicUnit.m_SIoffset;
            nameGenerator();
        }

        /// <summary>
        /// Combines nodes with the same tag by adding their powers, then sorts by power and returns
        /// the rebuilt name; the SI factor is left unchanged.
        /// </summary>
        internal string Simplification()
        {
            #region 归并
            // The old list is scanned and trimmed while merged nodes are written to a fresh list.
            LinkedList<UnitNode> temp = m_unit;
            m_unit = new LinkedList<UnitNode>();
            LinkedListNode<UnitNode> it;
            for (it = temp.First; it != null; it = it.Next)
            {
                UnitNode it_value = it.Value;
                for (LinkedListNode<UnitNode> p = it.Next; p != null; p = p.Next)
                {
                    if (p.Value.m_basicUnit.m_tag == it_value.m_basicUnit.m_tag)
                    {
                        it_value.m_power += p.Value.m_power;
                        // Step back before removing so p.Next stays valid for the loop; p.Previous
                        // always exists because the node at it precedes p. Example: m, s⁻¹, m
                        // becomes m² and s⁻¹.
                        p = p.Previous;
                        temp.Remove(p.Next);
                    }
                }
                // A merged power of zero is still kept in the list but is left out of the name.
                m_unit.AddLast(it_value);
            }
            #endregion
            #region 排序
            // orderby is stable, so equal powers keep their first-seen order.
            IOrderedEnumerable<UnitNode> re = from o in m_unit
                                              orderby o.m_power descending
                                              select o;
            m_unit = new LinkedList<UnitNode>(re);
            #endregion
            nameGenerator();
            return m_name;
        }

        internal double convertRawToSi(double rawValue)
        {
            // Example: offset 10 and factor 2 turn raw 15 into (15 − 10) × 2 = 10.
            return (rawValue - m_SIoffset) * m_SIfactor;
        }

        /// <summary>
        /// Converts in place, overwriting the caller's array.
        /// </summary>
        internal void convertRawToSi(double[] rawValueArray)
        {
            int size = rawValueArray.Length;
            for (int i = 0; i < size; i++)
            {
                rawValueArray[i] = (rawValueArray[i] - m_SIoffset) * m_SIfactor;
            }
        }

        internal double convertSiToRaw(double siValue)
        {
            // Inverse of convertRawToSi: SI 10 with factor 2 and offset 10 gives 10 / 2 + 10 = 15.
            return siValue / m_SIfactor + m_SIoffset;
        }

        internal void convertSiToRaw(double[] siValueArray)
        {

            // The reciprocal is computed once so each element costs a multiplication instead of a
            // division.
            double inverseFactor = 1 / m_SIfactor;
            int size = siValueArray.Length;
            for (int i = 0; i < size; i++)
            {
                siValueArray[i] = siValueArray[i] * inverseFactor + m_SIoffset;
            }
        }

        internal string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Throws a plain Exception naming the first operand, checked in argument order, whose
        /// offset is non-zero, since a shifted scale cannot be multiplied or divided.
        /// </summary>
        private static void CheckOffset(Dimension a, Dimension b)
        {
            if (a.m_SIoffset != 0)
            {
                throw new Exception(a.Name + " cannot be used for multiplication");
            }
            if (b.m_SIoffset != 0)
            {
                throw new Exception(b.Name + " cannot be used for multiplication");
            }
        }
        public static Dimension operator *(Dimension a, Dimension b)
        {
            CheckOffset(a, b);
            // Cloning gives a separate list, so appending b's nodes never changes a; the result
            // keeps a's offset, which CheckOffset has proved is zero.
            Dimension temp = (Dimension)a.Clone();
            foreach (UnitNode temp2 in b.m_unit)
            {
                temp.m_unit.AddLast(temp2);
            }
            temp.m_SIfactor = a.m_SIfactor * b.m_SIfactor;
            temp.nameGenerator();
            return temp;
        }
        /// <summary>
        /// Example: a factor of 1000 divided by 3600 gives about 0.2778; b's nodes are appended
        /// with negated powers.
        /// </summary>
        public static Dimension operator /(Dimension a, Dimension b)
        {
            CheckOffset(a, b);
            Dimension temp = (Dimension)a.Clone();
            // ToList snapshots b's nodes before anything is appended to the result.
            foreach (UnitNode temp2 in b.m_unit.ToList())
            {
                UnitNode tt = temp2;
                tt.m_power = -tt.m_power;
                temp.m_unit.AddLast(tt);
            }
            temp.m_SIfactor = a.m_SIfactor / b.m_SIfactor;
            temp.nameGenerator();
            return temp;
        }

        /// <summary>
        /// Builds the name from nodes in list order, joined by "·" with the power written in
        /// superscript digits, so m and s with power −2 give "m·s⁻²".
        /// </summary>
        private void nameGenerator()
        {
            m_name = "";
            foreach (UnitNode temp in m_unit)
            {
                UnitNode unitPair = temp;
                // Nodes whose power is zero or whose tag is empty are left out of the name.
                if (unitPair.m_power != 0 && unitPair.m_basicUnit.m_tag != "")
                {
                    if (m_name != "")
                    {
                        m_name += "·";
                    }
                    m_name += unitPair.m_basicUnit.m_tag;
                    if (unitPair.m_power != 1)
                    {
                        // The power is an int, so the text holds only digits and a leading '-',
                        // each of which the switch maps.
                        string temp2 = string.Format("{0:G}", unitPair.m_power);
                        for (int i = 0; i < temp2.Length; i++)
                        {
                            switch (temp2[i])
                            {
                                case '0':
                                    m_name += "⁰";
                                    break;
                                case '1':
                                    m_name += "¹";
                                    break;
                                case '2':
                                    m_name += "²";
                                    break;
                                case '3':
                                    m_name += "³";
                                    break;
                                case '4':
                                    m_name += "⁴";
                                    break;
                                case '5':
                                    m_name += "⁵";
                                    break;
                                case '6':
                                    m_name += "⁶";
                                    break;
                                case '7':
                                    m_name += "⁷";
                                    break;
                                case '8':
                                    m_name += "⁸";
                                    break;
                                case '9':
                                    m_name += "⁹";
                                    break;
                                case '-':
                                    m_name += "⁻";
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deep copy: each node is copied into a new list, so later edits to either Dimension do
        /// not affect the other.
        /// </summary>
        public object Clone()
        {
            Dimension copy = new Dimension();
            copy.m_name = m_name;
            copy.m_SIfactor = m_SIfactor;
            copy.m_SIoffset = m_SIoffset;
            copy.m_unit = new LinkedList<UnitNode>();
            foreach (var node in m_unit)
            {
                copy.m_unit.AddLast((UnitNode)(node.Clone()));
            }
            return copy;

        }

        /// <summary>
        /// Used only by Clone, which fills every field itself.
        /// </summary>
        private Dimension() { }
    }
}
