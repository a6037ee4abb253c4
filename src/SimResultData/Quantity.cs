/*
 * Defines the shared base of simulation result quantities. It reads descriptive properties from
 * the quantity info, gives each instance a new serial number and registers it in the caching
 * system under that number. The measure is resolved at construction unless the info marks it
 * undetermined or user defined; in that case it stays null for a subclass to set later.
 * QuantityFinder resolves variable names used by arithmetic expressions to measurements in a
 * simulation case's input or output, and picks the source by the first four characters of the
 * name.
 */
using System;
using System.Collections.Generic;
using UnitSystem = BRABEREN.UnitSystem;
using Management = BRABEREN.Management;
using Core = BRABEREN.Core;
using CommandSystem = BRABEREN.CommandSystem;
using KnotSystem = BRABEREN.KnotSystem;

namespace BRABEREN.SimResultData
{
    [Serializable]
    public abstract class Quantity : Management.IIdentity
    {
        public Quantity(Core.QuantityInfo quantityInfo)
        {
            this.qi = quantityInfo;
            // Undetermined and user-defined measures are not converted here, so
            // measureCanPostponed then stays null until a subclass supplies it.
            if (qi.measure != UnitSystem.MeasureEnum.UNDETERMINED && qi.measure != UnitSystem.MeasureEnum.USER_DEFINED)
                this.measureCanPostponed = UnitSystem.Measure.Convert(this.qi.measure);
            SerialNumber = Core.SerialNumberGenerator.GetNew();
            Modified = true;
            // Registration happens before the derived constructor body runs, so the cache holds
            // the instance before subclass fields are set.
            Core.CachingSystem.Add(SerialNumber, this);
        }
        //------------------------------公有属性------------------------------
        /// <summary>
        /// 允许覆盖的属性会同步到所有的子类中
        /// </summary>
        public abstract UnitSystem.Measurement MaxValue { get; set; }
        public abstract UnitSystem.Measurement MinValue { get; set; }
        public Core.QuantitySource Source { get => qi.source; }
        public bool IsInt { get => qi.isInt; }
        public string ObjectClass { get => qi.objectClass; }
        public string ObjectName { get => qi.objectName; }
        public string PropertyClass { get => qi.propertyClass; }
        public string PropertyName { get => qi.propertyName; }
        public string FullName { get => qi.fullname; }
        public bool IsExtensiveQuantity { get => qi.isExtensiveQuantity; }
        public bool IsCumsumQuantity { get => qi.isCumsumQuantity; }
        public bool IsObservedQuantity { get => qi.isObservedQuantity; }
        /// <summary>
        /// Each read returns a new list, so changing it does not alter the quantity info.
        /// </summary>
        public List<string> AdditionalTags { get => new List<string>(qi.additionalTags); }
        public string ExternalTag { get => qi.externalTag; }
        public Core.QuantityInfo QuantityInfo { get => qi; }
        public virtual bool Modified { get; set; } = true;
        //-------------公共方法-------------
        public abstract void Append(double[] dataSegment);
        internal abstract void Clear();
        public abstract int Count { get; }
        public long SerialNumber { get; private set; }
        public abstract List<object> GetInnerReplacement(Management.Initiator purpose = Management.Initiator.Inner);
        /// <summary>
        /// Passes the database information to every inner object that implements IReplacement. A
        /// null list, which several subclasses return, means there is nothing to do.
        /// </summary>
        public virtual void DataBaseInformationDistribute(object dbInfo)
        {
            List<object> objects = GetInnerReplacement();
            if (objects == null) return;
            foreach (var item in objects)
            {
                Core.IReplacement replacement = item as Core.IReplacement;
                if (replacement is null)
                    continue;
                replacement.SetDataBaseInformation(dbInfo);
            }
        }
        public bool IsSection
        {
            get
            {
               return false; 
            }
        }
        protected readonly Core.QuantityInfo qi;
        /// <summary>
        /// May be null until a subclass determines the measure from an evaluated result.
        /// </summary>
        protected UnitSystem.Measure measureCanPostponed { get; set; }
    }
    internal class QuantityFinder : CommandSystem.IMeasurementInquirer
    {
        /// <summary>
        /// Stays zero when the two-argument constructor is used.
        /// </summary>
        private int stepNumber;
        /// <summary>
        /// Looks the case up in the deck and keeps its input and the output of the given subcase.
        /// </summary>
        internal QuantityFinder(long caseSn, int subCaseNumber)
        {
            KnotSystem.NumericalSimulationCase Case = Core.Deck.Instance.GetSingleCase(caseSn);
            this.inputContext = Case.Input;
            this.outputContext = Case.Output(subCaseNumber);
        }
        internal QuantityFinder(long caseSn, int subCaseNumber, int stepNumber)
        {
            KnotSystem.NumericalSimulationCase Case = Core.Deck.Instance.GetSingleCase(caseSn);
            this.inputContext = Case.Input;
            this.outputContext = Case.Output(subCaseNumber);
            this.stepNumber=stepNumber;
        }
        /// <summary>
        /// Leaves the output context unset; only names starting with SDHA read from the input.
        /// </summary>
        internal QuantityFinder(KnotSystem.InputDataWarehouse input)
        {
            inputContext = input;
        }
        private KnotSystem.InputDataWarehouse inputContext { get; set; }
        private KnotSystem.OutputDataWarehouse outputContext { get; set; }
        /// <summary>
        /// The first four characters select the source: SDCA reads output statistics, MDCA reads an
        /// output grid quantity at stepNumber, SDHA reads observed statistics from the input, and
        /// any other prefix throws. The full name is passed on. A name shorter than four characters
        /// makes Substring throw.
        /// </summary>
        public UnitSystem.Measurement Locate(string variableStr)
        {
            string head = variableStr.Substring(0, 4);
            switch (head)
            {
                case "SDCA":
                    return outputContext.Locate2StatisticsQuantityMeasurement(variableStr);
                case "MDCA":
                    return outputContext.Locate2GridBasedQuantityMeasurement(variableStr, stepNumber);
                case "SDHA":
                    return inputContext.Locate2ObservedStatisticsQuantityMeasurement(variableStr);
                default:
                    throw new Exception("Incorrect Quantity type: " + head);
            }
        }
    }
}
