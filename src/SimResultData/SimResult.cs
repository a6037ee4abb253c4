/*
 * Stores the time series of one case and sub-case: a Time axis plus result quantities keyed by
 * full name, with their QuantityInfo kept in a parallel dictionary. Real quantities must be
 * registered before any time is appended. Virtual quantities (IVirtual) can be added or replaced
 * at any time, and each AppendTime gives them a null append. GetQuantity resolves a name from the
 * real results, then from a non-serialized cache of virtual quantities, and finally by asking the
 * shared virtual quantity manager to build one. The constructor takes a new serial number and
 * registers the instance with CachingSystem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRABEREN.Core;
using BRABEREN.KnotSystem;
using BRABEREN.Management;
using BRABEREN.UnitSystem;
using BRABEREN.Utils;

namespace BRABEREN.SimResultData
{
    [Serializable]
    public class SimResult<Q> : IIdentity where Q : Quantity
    {
        protected Time time;
        /// <summary>
        /// Some volatile quantity maybe no need to save into database.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, Q> customized_results;
        /// <summary>
        /// Lazy creation matters because the NonSerialized field is null after deserialization;
        /// this property recreates it empty, so virtual quantities built earlier are rebuilt on
        /// demand.
        /// </summary>
        private Dictionary<string, Q> customizedResults
        { 
            get
            {
                if(customized_results is null)            
                    customized_results = new Dictionary<string, Q>();
                return customized_results;
            }
        }
        /// <summary>
        /// results and resultsInfo are kept in step: AddQuantity and RemoveQuantity always change
        /// both under the same full name.
        /// </summary>
        private readonly Dictionary<string, Q> results;
        private readonly Dictionary<string, Core.QuantityInfo> resultsInfo;
        private readonly short importTimeUnitId;
        private readonly long serialNumber;
        readonly long CaseSn;
        readonly int SubCaseId;
        /// <summary>
        /// Maps a real quantity's full name to the external id given in Initialize; Clear empties
        /// it.
        /// </summary>
        private Dictionary<string, int> name2index4External = new Dictionary<string, int>();
        /// <summary>
        /// Last external key count seen by IsRereadNeeded.
        /// </summary>
        private int externalKeysCount { get; set; }
        /// <summary>
        /// 全局与剩余索引的映射。
        /// 数组的长度为totalCellCount，
        /// 数组的值为uint.MaxValue 或 drawedCellIndex.Length之内的索引
        /// </summary>
        private uint[] global2RemainingIndex;

        public long SerialNumber => serialNumber;

        public bool Modified { get; set; }

        public bool IsSection => false;
        public void DataBaseInformationDistribute(object dbInfo)
        {
            var innerReplacement = GetInnerReplacement();
            if(!(innerReplacement is null))
            {
                foreach(var irp in innerReplacement)
                {
                    var repl = irp as Core.IReplacement;
                    repl?.SetDataBaseInformation(dbInfo);
                }
            }
        }

        /// <summary>
        /// Collects the inner replacements of the registered results only; the cached virtual
        /// quantities are not included.
        /// </summary>
        public List<object> GetInnerReplacement(Initiator purpose = Initiator.INNEROP)
        {
            var result = new List<object>();
            foreach(var val in results.Values)
            {
                var innerSubs = val.GetInnerReplacement(purpose);
                if (!(innerSubs is null))
                    result.AddRange(innerSubs);
            }
            return result;
        }


        /// <summary>
        /// Built from resultsInfo, so virtual quantities are included, unlike
        /// GetRealQuantitiesFullname.
        /// </summary>
        public string[] GetQuantitiesFullname()
        {
            return resultsInfo.Keys.ToArray();
        }

        public string[] GetRealQuantitiesFullname()
        {
            return results.Values.Where(obj => !(obj is Core.IVirtual)).Select(obj => obj.FullName).Distinct().ToArray();
        }

        /// <summary>
        /// 对外用的
        /// </summary>
        public string[] GetQuantitiesExternalTag()
        {
            return results.Values.Where(obj => !(obj is Core.IVirtual)).Select(obj => obj.ExternalTag).Distinct().ToArray();
        }

        /// <summary>
        /// The live dictionary is returned, so changes made by callers change this object's map.
        /// </summary>
        public Dictionary<string, int> GetRealQuantitiesPresented()
        {
            return name2index4External;
        }

        public string[] GetQuantitiesInObjectClass(string objClass)
        {
            return resultsInfo.Values.Where(obj => obj.objectClass == objClass).Select(obj => obj.fullname).Distinct().ToArray();
        }

        public string[] GetPropertyNameInPropertyClass(string propClass)
        {
            return resultsInfo.Values.Where(obj => obj.propertyClass == propClass).Select(obj => obj.propertyName).Distinct().ToArray();
        }

        public string[] GetQuantitiesObjectClass()
        {
            // Object classes equal to "Hidden" are left out of the list.
            return resultsInfo.Values.Where(obj => obj.objectClass != "Hidden").Select(obj => obj.objectClass).Distinct().ToArray();
        }

        public string[] GetQuantitiesObjectName()
        {
            return resultsInfo.Values.Select(obj => obj.objectName).Distinct().ToArray();
        }

        public string[] GetQuantitiesPropertyClass()
        {
            return resultsInfo.Values.Where(obj => obj.propertyClass != "HIDDEN").Select(obj => obj.propertyClass).Distinct().ToArray();
        }

        public string[] GetQuantitiesPropertyName()
        {
            return resultsInfo.Values.Select(obj => obj.propertyName).Distinct().ToArray();
        }


        public SimResult(DateTime startTime, short importTimeUnitId, long caseSn, int subCaseId)
        {
            serialNumber = SerialNumberGenerator.GetNew();
            Modified = true;
            results = new Dictionary<string, Q>();
            resultsInfo = new Dictionary<string, Core.QuantityInfo>();
            time = new Time(startTime);
            this.importTimeUnitId = importTimeUnitId;
            CaseSn = caseSn;
            SubCaseId = subCaseId;
            CachingSystem.Add(SerialNumber, this);
        }
        /// <summary>
        /// virtual quantities call this function to give structure information to construe it by a proper method which can get a non-index copy of involved quantity in different sub-case.
        /// </summary>
        public void CreatMapStructure(uint totalCellCount, uint[] mapIndex)
        {
            //  从求解域全局分布索引映射到存储数据索引的数组
            if (mapIndex == null)
            {
                global2RemainingIndex = null;
                return;
            }
            global2RemainingIndex = new uint[totalCellCount];
            for (uint localIdx = 0; localIdx < totalCellCount; localIdx++)
                global2RemainingIndex[localIdx] = uint.MaxValue;
            for (uint drawingIdx = 0; drawingIdx < mapIndex.Length; drawingIdx++)
                global2RemainingIndex[mapIndex[drawingIdx]] = drawingIdx;
        }

        public uint[] Global2RemainingIndex { get => global2RemainingIndex; }

        public int Count { get => time.Count; }

        /// <summary>
        /// Virtual quantities replace any quantity of the same name and are tied to this case and
        /// sub-case. Real quantities cannot be added once time holds data, and a duplicate real
        /// name keeps the first quantity and returns its name without adding.
        /// </summary>
        public string AddQuantity(Q quantity)
        {
            if (quantity is Core.IVirtual quan)
            {
                if (results.ContainsKey(quantity.FullName))
                {
                    results.Remove(quantity.FullName);
                    resultsInfo.Remove(quantity.FullName);
                }
                quan.CaseSnAttach(CaseSn);
                quan.SubCaseIdAttach(SubCaseId);
            }
            else
            {
                if (time.Count != 0)
                {
                    throw new Exception($"Data has been added, quantity cannot be appended.");
                }
                else if (results.ContainsKey(quantity.FullName))
                {
                    return quantity.FullName;
                }
            }

            results.Add(quantity.FullName, quantity);
            resultsInfo.Add(quantity.FullName, quantity.QuantityInfo);

            Modified = true;

            return quantity.FullName;
        }

        /// <summary>
        /// Only virtual quantities can be removed; an unknown name or a real quantity returns false
        /// and changes nothing.
        /// </summary>
        public bool RemoveQuantity(string fullname)
        {
            if(!results.TryGetValue(fullname, out Q quanResult))
            {
                return false;
            } 

            if(!(quanResult is Core.IVirtual))
            {
                return false;
            }
            
            results.Remove(fullname);
            resultsInfo.Remove(fullname);
            Modified = true;
            return true;
        }

        /// <summary>
        /// 从外面想知道当前数据的状态，从而对其做订制处理。
        /// </summary>
        public void Initialize(string realQuantityFullname, int externalId)
        {            
            // The external id is recorded before the length check, so it is kept even when the
            // quantity needs no padding.
            name2index4External[realQuantityFullname] = externalId;
            if (Count != 0)
            {
                //保证量的个数和时间的个数相同
                Quantity q = GetQuantity(realQuantityFullname);
                if (q.Count != Count)
                {
                    if(q is StatisticsQuantityActual qs)
                    {
                        // Only StatisticsQuantityActual is padded, through Fill(Count, 0), so that
                        // its length can match the time axis; other quantity types are left at
                        // their current length.
                        qs.Fill(Count, 0);
                    }
                }                                    
            }
        }

        /// <summary>
        /// 传进来的数据只可能是IM时间
        /// </summary>
        /// <param name="data"></param>
        public void AppendTime(double[] data)
        {
            // Values arrive in the unit given by importTimeUnitId and are converted by the Time
            // measurement. Real quantities are not extended here and need their own AppendQuantity
            // for the block.
            time.AppendInUnit(data, importTimeUnitId);
            Modified = true;
            foreach (var result in results.Values)
            {
                // Virtual quantities in both dictionaries get a null append for every time block.
                if (result is Core.IVirtual)
                    result.Append(null);
            }
            foreach (var result in customizedResults.Values)
            {
                if (result is Core.IVirtual)
                    result.Append(null);
            }
        }


        public void AppendTime(List<double> data)
        {
            AppendTime(data.ToArray());
        }

        /// <summary>
        /// Call AppendTime for the block first. The length check runs after q.Append, so on a
        /// mismatch the data has already been added when the exception is thrown; an unregistered
        /// name throws KeyNotFoundException from the dictionary.
        /// </summary>
        public void AppendQuantity(string fullname, double[] data)
        {          
            Q q = results[fullname];
            q.Append(data);
            if (time.Count != q.Count)
            {
                throw new Exception("Inconsistent data length.");
            }
        }

        /// <summary>
        /// Misible function.
        /// </summary>
        public void AppendQuantity(string fullname, List<double> data)
        {
            AppendQuantity(fullname, data.ToArray());
        }

        /// <summary>
        /// Function for Release/Reset.
        /// For example, 
        /// After reading multiple days brief data for the first time,
        /// all brief data collected will want to reset.
        /// </summary>
        public void Clear()
        {           
            // Quantities stay registered and only their values are dropped, so AddQuantity can
            // accept real quantities again because time.Count is back to zero.
            time.SetSI((double[])null);
            foreach (Q q in results.Values)           
                q.Clear();
            foreach (Q q in customizedResults.Values)
                q.Clear();

            name2index4External.Clear();
            // Resetting the count to zero makes the next IsRereadNeeded call with a non-zero count
            // return true.
            externalKeysCount = 0;

            Modified = true;
        }

        /// <summary>
        /// External tag is ready, echo queuing external tag and update to newest.
        /// For example:
        /// StatisExternalTag
        /// 下标是 0        
        /// idx 是 -1       
        /// 
        /// GridExternalTag
        /// 下标是 0    1    2    3            
        /// idx 是 3    2    1    0       
        /// </summary>
        public bool IsRereadNeeded(int ExternalKeysCount)
        {
            // Example: stored 0 and called with 3 returns true and stores 3; a second call with 3
            // returns false.
            if (externalKeysCount == ExternalKeysCount)
                return false;
            else
            {
                externalKeysCount = ExternalKeysCount;
                return true;
            }
        }

        public Time GetTime()
        {
            return time;
        }

        /// <summary>
        /// 这其实是一个通用引擎，虚拟量的获取也通过这个地方。
        /// 真实量只从真量中查询。
        /// 否则查询是否缓存了虚拟量。
        /// 如果没有缓存在虚拟量中查询。
        /// 如果都没有则返回null.
        /// </summary>
        /// <param name="fullname"></param>
        /// <returns></returns>
        public Q GetQuantity(string fullname)
        {
            // Names shorter than four characters return null because the check below reads the
            // fourth character.
            if (fullname is null || fullname.Length < 4)
                return null;

            //说明是真实量，从缓存中读取真量
            if (fullname[3] == 'A')
            {
                // A name whose fourth character is 'A' is looked up only among the registered
                // results and never falls through to the virtual path.
                return results.TryGetValue(fullname, out Q value) ? value : null;
            }

            if (customizedResults.TryGetValue(fullname, out Q cached))
            {
                return cached;
            }

            //说明不是真实量，应该从临时变量中读取变量信息
            if (SharedVirtualQuantityManager.Instance.FindQuantity(fullname, out Quantity quantity))
            {
                if (quantity is Core.IVirtual quan)
                {
                    quan.CaseSnAttach(CaseSn);
                    quan.SubCaseIdAttach(SubCaseId);
                }

                // The built quantity is cached for this result only, after being tied to this case
                // and sub-case; the cache is not serialized.
                customizedResults.Add(fullname, (Q)quantity);
                return (Q)quantity;
            }
            return null;
        }

        public Core.QuantityInfo GetQuantityInfo(string fullname)
        {
            if(resultsInfo.TryGetValue(fullname, out Core.QuantityInfo info))            
                return info;
            
            return default(Core.QuantityInfo);
        }
    }
}
