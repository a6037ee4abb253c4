using BRABEREN.UnitSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BRABEREN.Core
{
    [Serializable]
    public struct QuantityInfo
    {
        public QuantitySource source;
        public bool isObservedQuantity;
        public bool isIsolated;
        public string objectClass;
        public string objectName;
        public string propertyClass;
        public string propertyName;
        /// <summary>
        /// Written to the name only when non-empty; Translate returns null when there is no tag
        /// field, so an empty list comes back as null.
        /// </summary>
        public List<string> additionalTags;

        //Not recorded in quantity fullname
        public MeasureEnum measure;
        public string userDefinedMeasureStr;
        public short importUnitId;
        public bool isInt;
        public bool isExtensiveQuantity;
        public bool isCumsumQuantity;
        public string externalTag;

        public const int SourceStrLength = 4;
        public const char ObjectClassWildCard = '¿';
        public const char ObjectNameWildCard = '¡';

        /// <summary>
        /// Example: MeshDynamic, observed, not isolated, with parts WELL, P 1, RATE and OIL gives
        /// MDHA:WELL:P•1:RATE:OIL, the space becoming its substitute. A source outside the four
        /// listed writes no code, which leaves a two-letter prefix that Translate rejects.
        /// </summary>
        public string fullname
        {
            get
            {
                var sb = new StringBuilder(256);
                switch (source)
                {
                    case QuantitySource.MeshStatic:
                        sb.Append("MS");
                        break;
                    case QuantitySource.MeshDynamic:
                        sb.Append("MD");
                        break;
                    case QuantitySource.SummStatic:
                        sb.Append("SS");
                        break;
                    case QuantitySource.SummDynamic:
                        sb.Append("SD");
                        break;
                    default:
                        break;
                }
                if (isObservedQuantity)
                    sb.Append("H");
                else
                    sb.Append("C");

                if (isIsolated)
                {
                    sb.Append("I");
                }
                else
                { 
                    sb.Append("A");
                }
                
                sb.Append(':');
                sb.Append(objectClass);
                sb.Append(':');
                sb.Append(objectName);
                sb.Append(':');
                sb.Append(propertyClass);
                sb.Append(':');
                sb.Append(propertyName);
                if (additionalTags != null && additionalTags.Count != 0)
                {
                    string s = string.Join("|", additionalTags);
                    sb.Append(':');
                    sb.Append(s);
                }
                // Reserved characters are swapped for substitutes after the separators are placed.
                // ':' and '|' are not reserved, so a part containing either splits wrongly in
                // Translate.
                for (int i = 0; i < ReservedCharacters.Length; i++)
                    sb.Replace(ReservedCharacters[i], ReservedCharacterAvatars[i]);

                return sb.ToString();
            }
        }

        public static QuantityInfo Translate(string fullname)
        {
            if (fullname == null) throw new Exception("Empty fullname");
            // Substitutes are turned back before splitting, so a name that already held a
            // substitute character comes back with the reserved one.
            for (int i = 0; i < ReservedCharacters.Length; i++)
                fullname = fullname.Replace(ReservedCharacterAvatars[i], ReservedCharacters[i]);

            // Fewer than five fields throws; fields after the sixth are ignored.
            var mparse = fullname.Split(':');
            if (mparse == null || mparse.Length < 5)
                throw new Exception("Incorrect fullname of " + fullname);
            var quantityInfo = new QuantityInfo()
            {
                externalTag = "",
                measure = MeasureEnum.PUREFLOAT,
                importUnitId = 0,
                isInt = false,
                isExtensiveQuantity = false,
                isCumsumQuantity = false,
            };

            // The first field needs at least four characters, or the Substring or indexing below
            // throws.
            switch (mparse[0].Substring(0, 2))
            {
                case "MS":
                    quantityInfo.source = QuantitySource.MeshStatic;
                    break;
                case "MD":
                    quantityInfo.source = QuantitySource.MeshDynamic;
                    break;
                case "SS":
                    quantityInfo.source = QuantitySource.SummStatic;
                    break;
                case "SD":
                    quantityInfo.source = QuantitySource.SummDynamic;
                    break;
                default:
                    throw new Exception("Incorrect fullname of " + fullname);
            }
            quantityInfo.isObservedQuantity = mparse[0][2] == 'H';
            quantityInfo.isIsolated = mparse[0][3] == 'I';
            quantityInfo.objectClass = mparse[1];
            quantityInfo.objectName = mparse[2];
            quantityInfo.propertyClass = mparse[3];
            quantityInfo.propertyName = mparse[4];
            quantityInfo.additionalTags = mparse.Length >= 6 ? mparse[5].Split('|').ToList() : null;

            return quantityInfo;
        }

        /// <summary>
        /// Matched by position with ReservedCharacterAvatars: the nth reserved character is written
        /// as the nth substitute, so both strings must keep the same length and order.
        /// </summary>
        private static readonly char[] ReservedCharacters = "+-*/(),$ ".ToArray();
        private static readonly char[] ReservedCharacterAvatars = "†‡×÷{}^¶•".ToArray();
    }
}
