/*
 * Defines templates for virtual quantities and the shared registry that holds them. Each template
 * turns a quantity full name into an anchored regex, with wildcard object class or name parts
 * becoming capture groups. TryCast substitutes the captured text into the template's expression.
 * SharedVirtualQuantityManager tries its templates in list order, and the first match builds a
 * statistics or grid-based virtual quantity from the requested name and that expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BRABEREN.Management;
using BRABEREN.Utils;

namespace BRABEREN.SimResultData
{
    [Serializable]
    public class VirtualQuantityTemplate
    {
        /// <summary>
        /// Flags, so a template can mark both the object class and the object name as wildcards at
        /// once.
        /// </summary>
        [Flags]
        public enum WildMatchingType
        {
            None = 0,
            ObjectClass = 1,
            ObjectName = 2
        }

        public readonly string Tag;
        /// <summary>
        /// 在模板中某些匹配会使用正则表达式的通配符
        /// 那么会使用下面的两个属性来标识是否使用正则替换
        /// 模板本身并不知道具体的对象
        /// 而是在真正的Quantity获取时
        /// </summary>
        public readonly WildMatchingType MatchType;
        public readonly Regex ObjectRegex;
        /// <summary>
        /// 命名中的¿表示objectClass的位置
        /// 命名中的¡表示objectName的位置
        /// </summary>
        public readonly string ExpressionTemplate;
        public readonly Core.QuantityInfo Qi;
        public const string PropertyClass = "CUSTOM";

        /// <summary>
        /// The fullname must have at least three ':' separators: the split reads parts 1 and 2, and
        /// the IndexOf loop needs a third colon for Substring.
        /// </summary>
        internal VirtualQuantityTemplate(Core.QuantityInfo qi, string tag, string expressionTemplate)
        {
            qi.propertyClass = PropertyClass;
            // Each construction draws a new serial number, so a template rebuilt through Reset
            // gets a different property name.
            qi.propertyName = GetName();
            qi.isIsolated = true;

            var fullname = qi.fullname;
            //e.g. "S:HJKLL:PJX:SP01L:1".split(':')|=>["S","HJKLL","PJX","SP01L","1"]
            string objClass, objName;
            var splited = fullname.Split(':');
            if(splited[1].Length == 1 && splited[1][0] == Core.QuantityInfo.ObjectClassWildCard)
            {
                MatchType |= VirtualQuantityTemplate.WildMatchingType.ObjectClass;
                objClass = "(.*)";
            }
            else
            { 
                objClass = splited[1];                
            }
            if(splited[2].Length == 1 && splited[2][0] == Core.QuantityInfo.ObjectNameWildCard)
            {
                MatchType |= VirtualQuantityTemplate.WildMatchingType.ObjectName;
                objName = "(.*)";
            }
            else
            {
                objName = splited[2];
            }

            // index of Nth appearance of ":"
            int pos = -1;
            for (int i = 0; i < 3; i++)
                pos = fullname.IndexOf(':', pos + 1);            
            // For the existing example, pos ends at the third ':', end is ":SP01L:1", and the
            // pattern becomes "^...I:HJKLL:PJX:SP01L:1$". That pattern matches only names whose
            // fourth character is 'I' and whose remaining parts equal the template's.
            string end = fullname.Substring(pos);
            string pattern = $"^...I:{objClass}:{objName}{end}$";

            ObjectRegex = new Regex(pattern, RegexOptions.Singleline);
            Qi = qi;
            Tag = tag;
            ExpressionTemplate = expressionTemplate;
        }

        internal bool TryCast(string fullname, out string expression)
        {
            // On a failed match expression still holds the template text, but false is returned.
            expression = ExpressionTemplate;
            var match = ObjectRegex.Match(fullname);
            if (match.Success)
            {
                // Capture groups are numbered in pattern order, so the object class group, when
                // present, is group 1 and the object name group comes after it.
                int index = 1;
                if (MatchType.HasFlag(WildMatchingType.ObjectClass) && match.Groups.Count > index)
                {
                    var beRepl = match.Groups[index].Value;
                    expression = expression.Replace(Core.QuantityInfo.ObjectClassWildCard.ToString(), beRepl);
                    index++;
                }

                if (MatchType.HasFlag(WildMatchingType.ObjectName) && match.Groups.Count > index)
                {
                    var beRepl = match.Groups[index].Value;
                    expression = expression.Replace(Core.QuantityInfo.ObjectNameWildCard.ToString(), beRepl);
                    index++;
                }
                return true;
            }
            return false;
        }

        private string GetName()
        {
            return Core.SerialNumberGenerator.GetNew().ToString();
        }
    }

    [Serializable]
    public class SharedVirtualQuantityManager : IIdentity
    {
        public const long Id = Core.SerialNumberGenerator.SharedVirtualManagerSN;
        private List<VirtualQuantityTemplate> virtualQuantities = new List<VirtualQuantityTemplate>();

        public int Count { get => virtualQuantities.Count; }
        public VirtualQuantityTemplate this[int i] => virtualQuantities[i];

        public (string, string)[] PropertySelect(Core.QuantitySource source)
        {
            // Returns the property name and tag of each template whose source matches.
            return virtualQuantities.Where(qt => qt.Qi.source == source).Select(qt => (qt.Qi.propertyName, qt.Tag)).ToArray();
        }

        public bool Add(Core.QuantityInfo qi, string tag, string expressionTemplate)
        {
            virtualQuantities.Add(new VirtualQuantityTemplate(qi, tag, expressionTemplate));
            return true;
        }

        public bool Remove(int i)
        {
            // Throws ArgumentOutOfRangeException for an index outside the list, as the indexer
            // does.
            return virtualQuantities.Remove(virtualQuantities[i]);
        }

        public bool Reset(int i, Core.QuantityInfo qi, string tag, string expressionTemplate)
        {
            virtualQuantities[i] = new VirtualQuantityTemplate(qi, tag, expressionTemplate);
            return true;
        }

        public bool FindQuantity(string fullname, out Quantity quantity)
        {
            quantity = null;
            if (fullname is null)
            {
                return false;
            }             

            // Templates are tried in list order and the first match ends the search, even when
            // building its quantity fails.
            foreach (var template in virtualQuantities)
            {
                if (template.TryCast(fullname, out string expression))
                {
                    // A failed construction yields a null quantity, and the method returns false.
                    quantity = CreateVirtualQuantity(fullname, template.Qi, expression);
                    return quantity != null;
                }
            }            
            return false;
        }

        private Quantity CreateVirtualQuantity(string fullname, Core.QuantityInfo QiCopy, string expression)
        {
            // The new info is built from the requested fullname, so the quantity keeps the name it
            // was asked for; only the measure and the three flags come from the template.
            var info = Core.QuantityInfo.Translate(fullname);

            //! infor.fullname 一定要转换，否则无法找到对应量
            info.measure = QiCopy.measure;
            info.isInt = QiCopy.isInt;
            info.isExtensiveQuantity = QiCopy.isExtensiveQuantity;
            info.isCumsumQuantity = QiCopy.isCumsumQuantity;
            info.importUnitId = 0;
            info.externalTag = "";

            try
            {
                // A leading 'S' builds a statistics quantity; any other first character builds a
                // grid-based one.
                var q = fullname[0] == 'S' ?
                    new StatisticsQuantityVirtual(info, expression) as Quantity :
                    new GridBasedQuantityVirtual(info, expression);

                return q;
            }
            catch (Exception)
            {
                // Any exception from the constructors is turned into a null result, which
                // FindQuantity reports as false.
                return null;
            }
        }

        #region 单例模式
        private static SharedVirtualQuantityManager sharedVirtualQuantityManager;

        private SharedVirtualQuantityManager() { }

        /// <summary>
        /// The getter creates the instance lazily on first use. The setter replaces the shared
        /// instance that every later SimResult.GetQuantity lookup goes through.
        /// </summary>
        public static SharedVirtualQuantityManager Instance
        {
            get
            {
                if (sharedVirtualQuantityManager == null)
                {
                    sharedVirtualQuantityManager = new SharedVirtualQuantityManager();
                }
                return sharedVirtualQuantityManager;
            }
            set
            {
                sharedVirtualQuantityManager = value;
            }
        }
        #endregion

        #region Implementation of Interface

        public long SerialNumber => Id;

        /// <summary>
        /// Always reports modified and ignores assignments.
        /// </summary>
        public bool Modified { get => true; set { } } // A exterior Manager should not effect this manager

        public bool IsSection => false;

        public List<object> GetInnerReplacement(Initiator purpose = Initiator.INNEROP)
        {
            return null;
        }

        public void DataBaseInformationDistribute(object dbInfo)
        {
        }

        #endregion
    }
}
