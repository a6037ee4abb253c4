/*
 * Holds one shared set of simulation cases. Families are keyed by family identify number, and
 * every case, base or derived, is wrapped in a Replacement keyed by case serial number. The insert
 * methods write both dictionaries. DataBaseInformationDistribute pushes database information to
 * every stored Replacement and caches it, and each later insert passes that cache on to the new
 * Replacement. Through IIdentity the deck reports its cases as inner replacements.
 */
using BRABEREN.Management;
using BRABEREN.KnotSystem;
using System;
using System.Collections.Generic;
using BRABEREN.Management.Software;

namespace BRABEREN.Core
{
    [Serializable]
    public class Deck : IIdentity
    {
        /// <summary>
        /// Fixed serial number of the deck; SerialNumberGenerator exposes the same value as DeckSN.
        /// </summary>
        public const long Id = 1L;

        private static Deck deck;
        private Dictionary<long, CaseFamily> familyDict = new Dictionary<long, CaseFamily>();
        private Dictionary<long, Replacement<NumericalSimulationCase>> modelDict = new Dictionary<long, Replacement<NumericalSimulationCase>>(); //caseSN to nsc.

        // Prevents a default instance of the Deck class from being created.
        private Deck() { }

        #region IIdentity
        public long SerialNumber => Id;
        /// <summary>
        /// Always reports modified and ignores writes, so a Modified check never treats the deck as
        /// unchanged.
        /// </summary>
        public bool Modified { get => true; set { } }
        public bool IsSection => false;
        #endregion

        #region IIdentity Methods
        public void DataBaseInformationDistribute(object dbInfo)
        {
            // Each entry is a Replacement<NumericalSimulationCase>, so the IReplacement test
            // matches every one.
            var innerReplacements = GetInnerReplacement();
            if (innerReplacements != null)
            {
                foreach (var data in innerReplacements)
                {
                    var replacement = data as IReplacement;
                    if (replacement != null)
                    {
                        replacement.SetDataBaseInformation(dbInfo);
                    }
                }
            }
            DbInfoCache = dbInfo;
        }

        /// <summary>
        /// The purpose argument is ignored; every stored case wrapper is returned in dictionary
        /// enumeration order.
        /// </summary>
        public List<object> GetInnerReplacement(Initiator purpose = Initiator.OriginalTemporary)
        {
            var list = new List<object>();
            foreach (var nsc in modelDict.Values)
            {
                list.Add(nsc);
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Created lazily on first read. The setter replaces the shared instance outright, and
        /// setting null makes the next read create a fresh, empty deck.
        /// </summary>
        public static Deck Instance
        {
            get
            {
                if (deck == null)
                {
                    deck = new Deck();
                }
                return deck;
            }
            set
            {
                deck = value;
            }
        }

        /// <summary>
        /// NonSerialized, so after deserialization it is null until DataBaseInformationDistribute
        /// runs again.
        /// </summary>
        [field: NonSerialized]
        private object DbInfoCache { get; set; }

        /// <summary>
        /// Counts families only; derived cases and older base versions are not included.
        /// </summary>
        public int Count
        {
            get
            {
                return familyDict.Count;
            }
        }

        public List<long> GetFamilySerialNumbers()
        {
            var list = new List<long>();
            foreach (var sn in familyDict.Keys)
            {
                list.Add(sn);
            }
            return list;
        }

        public List<long> GetSingleCaseSerialNumbers()
        {
            List<long> list = new List<long>();
            foreach (var sn in modelDict.Keys)
            {
                list.Add(sn);
            }
            return list;
        }

        public CaseFamily GetCaseFamily(long sn)
        {
            // An unknown serial number throws KeyNotFoundException, as in GetSingleCase.
            return familyDict[sn];
        }

        public NumericalSimulationCase GetSingleCase(long sn)
        {
            // Reading Value reloads the case by key if its in-memory copy was discarded.
            return modelDict[sn].Value;
        }

        public CaseFamily InsertBaseCase(NumericalSimulationCase nsc)
        {
            // Dictionary.Add throws on a family number or case serial number that is already
            // present.
            familyDict.Add(nsc.CaseFamilyIdentifyNumber, new CaseFamily(nsc));
            modelDict.Add(nsc.SerialNumber, new Replacement<NumericalSimulationCase>(nsc));
            modelDict[nsc.SerialNumber].SetDataBaseInformation(DbInfoCache);
            return GetCaseFamily(nsc.CaseFamilyIdentifyNumber);
        }

        public void InsertDerivativeCase(long FamilySN, NumericalSimulationCase nsc)
        {
            familyDict[FamilySN].AddDerivativeCase(nsc);
            modelDict.Add(nsc.SerialNumber, new Replacement<NumericalSimulationCase>(nsc));
            modelDict[nsc.SerialNumber].SetDataBaseInformation(DbInfoCache);
        }

        /// <summary>
        /// Drops the in-memory data of the previously active base case before the family switches
        /// to the new version. Its Replacement stays in modelDict with its key, so GetSingleCase
        /// can still reach it through a reload.
        /// </summary>
        internal void BaseCaseEvolution(long FamilySN, NumericalSimulationCase nsc)
        {
            // Read before Evolution, which changes the active number.
            long activatedBaseCaseSn = familyDict[FamilySN].ActivatedBaseCaseSn;
            modelDict[activatedBaseCaseSn].Discard();
            familyDict[FamilySN].Evolution(nsc);
            modelDict.Add(nsc.SerialNumber, new Replacement<NumericalSimulationCase>(nsc));
            modelDict[nsc.SerialNumber].SetDataBaseInformation(DbInfoCache);
        }

        public bool DumpSingleCaseInOrder(long sn, Initiator Initiator = Initiator.InsituTemporaryRULELESS)
        {
            // Only Fail counts as failure; Add, Modify and Skip all lead to the connection reset
            // and a true result.
            if (modelDict[sn].DumpOut(Initiator, DataPersistenceState.Formal, DbInfoCache) != DataInsertMode.Fail)
            {
                DbService.ResetConnection(sn, DbInfoCache);
                return true;
            }
            return false;
        }
    }
}
