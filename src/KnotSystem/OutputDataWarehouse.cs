/*
 * An abstract holder for simulation results. Each instance takes a new serial number and registers
 * itself with CachingSystem as it is constructed. Subclasses supply the modification flag, their
 * inner replacements, and measurement lookups by variable name. DataBaseInformationDistribute
 * forwards database information to those replacements.
 */
using System;
using System.Collections.Generic;
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.UnitSystem;

namespace BRABEREN.KnotSystem
{
    /// <summary>
    /// Comprise of GridBasedQuantity and GlobalStatisticQuantity
    /// </summary>
    [Serializable]
    public abstract class OutputDataWarehouse : IIdentity
    {
        private readonly long serialNumber;
        public long SerialNumber { get { return serialNumber; } }

        public abstract bool Modified { get; set; }

        public bool IsSection { get { return false; } }

        public void DataBaseInformationDistribute(object dbInfo)
        {
            List<object> innerReps = GetInnerReplacement(Initiator.Database);
            if (innerReps != null)
            {
                foreach (object inRep in innerReps)
                {
                    IReplacement replacement = inRep as IReplacement;
                    if (replacement != null) replacement.SetDataBaseInformation(dbInfo);
                }
            }
        }

        public OutputDataWarehouse()
        {
            serialNumber = SerialNumberGenerator.GetNew();
            // Registration uses the serial number just issued, so each instance is cached under
            // its own unique key.
            CachingSystem.Add(SerialNumber, this);
        }

        public abstract List<object> GetInnerReplacement(Initiator purpose = Initiator.Database);

        public abstract Measurement Locate2StatisticsQuantityMeasurement(string variableStr);
        public abstract Measurement Locate2GridBasedQuantityMeasurement(string variableStr, int index);
    }
}
