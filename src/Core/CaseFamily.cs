/*
 * Records, by serial number, every version of one family's base case, its derived cases, and which
 * base version is active. Evolution appends a new base version and activates it. The
 * ActivatedBaseCaseSn setter accepts only numbers already in BaseCaseSnList.
 */
using BRABEREN.KnotSystem;
using System;
using System.Collections.Generic;

namespace BRABEREN.Core
{
    [Serializable]
    public class CaseFamily
    {
        private readonly long identifyNumber;
        private long activatedBaseCaseSn;
        public List<long> BaseCaseSnList { get; private set; } = new List<long>();
        public List<long> DerivativeCaseSnList { get; private set; } = new List<long>();

        internal CaseFamily(NumericalSimulationCase baseCase)
        {
            identifyNumber = baseCase.CaseFamilyIdentifyNumber;
            BaseCaseSnList.Add(baseCase.SerialNumber);
            // Goes through the setter, so the Add above must come first or the membership check
            // would throw.
            ActivatedBaseCaseSn = baseCase.SerialNumber;
        }

        public long IdentifyNumber
        {
            get { return identifyNumber; }
        }

        public long ActivatedBaseCaseSn
        {
            get
            {
                return activatedBaseCaseSn;
            }
            set
            {
                if (!BaseCaseSnList.Contains(value))
                {
                    throw new Exception("Non-existent BaseCase version.");
                }
                activatedBaseCaseSn = value;
            }
        }

        /// <summary>
        /// Any category other than BaseCase is accepted, and only the serial number is stored; the
        /// list does not check for repeats.
        /// </summary>
        internal void AddDerivativeCase(NumericalSimulationCase nsc) 
        {
            if (nsc.Category == CaseType.BaseCase)
            {
                throw new Exception("Only derived case can be added.");
            }
            DerivativeCaseSnList.Add(nsc.SerialNumber);
        }

        internal void Evolution(NumericalSimulationCase newBaseCase)
        {
            if (newBaseCase.Category != CaseType.BaseCase)
            {
                throw new Exception("Only base case can be evolution.");
            }
            // Older base versions stay in the list, so they can be activated again through
            // ActivatedBaseCaseSn.
            BaseCaseSnList.Add(newBaseCase.SerialNumber);
            ActivatedBaseCaseSn = newBaseCase.SerialNumber;
        }
    }
}
