/*
 * Wraps one IIdentity value with a storage key and a persistence state, so the value can sit in
 * memory or be loaded on demand. Value loads by Key whenever the in-memory field is empty, using
 * Section, InputDataWarehouse, CachingSystem or DbService depending on T and State. Replace sets
 * the stored value aside so Restore can bring it back or DumpOut can disconnect it. DumpOut writes
 * inner replacements first, then picks this value's key and state and writes it. The value fields
 * are NonSerialized, so a serialized Replacement keeps only Key and State and reloads its value
 * later.
 */
using System;
using System.Collections.Generic;
using BRABEREN.Management;
using BRABEREN.Management.Software;
using BRABEREN.KnotSystem;
using BRABEREN.Utils;

namespace BRABEREN.Core
{
    [Serializable]
    public class Replacement<T> : IReplacement where T : IIdentity
    {
        #region Static Method

        /// <summary>
        /// On success the loaded object first receives the database information for its own inner
        /// replacements, then is cast to T, which throws if the stored object is another type. On
        /// failure value is default.
        /// </summary>
        public static bool LoadSingleObjectFromDb(long key, out T value, object dbInfo)
        {
            if (DbService.GetObject(key, out IIdentity dbData, dbInfo))
            {
                dbData.DataBaseInformationDistribute(dbInfo);
                value = (T)dbData;
                return true;
            }
            value = default;
            return false;
        }
        
        #endregion

        /// <summary>
        /// NonSerialized; after deserialization it stays null until SetDataBaseInformation is
        /// called, and loads run with that null.
        /// </summary>
        [field: NonSerialized]
        public object DbInfo { get; private set; }

        public Replacement()
        {
            Key = SerialNumberGenerator.EmptySN;
            State = DataPersistenceState.InMemoryOnly;
            data = default;
            originDataInDb = default;
        }

        /// <summary>
        /// Goes through the Value setter, which also takes Key from data.SerialNumber; a null
        /// argument fails there.
        /// </summary>
        public Replacement(T data)
        {
            Key = SerialNumberGenerator.EmptySN;
            State = DataPersistenceState.InMemoryOnly;
            Value = data;
        }

        /// <summary>
        /// While InMemoryOnly, the new value simply overwrites the old one, so a second Replace
        /// keeps the value set aside by the first. Otherwise State drops to InMemoryOnly, so the
        /// next DumpOut writes again.
        /// </summary>
        public void Replace(T newData)
        {
            if (State == DataPersistenceState.InMemoryOnly)
            {
                data = newData;
            }
            else
            {
                State = DataPersistenceState.InMemoryOnly;
                // Read through Value, so a stored value not loaded yet is loaded and set aside.
                originDataInDb = Value;
                data = newData;
            }
        }

        /// <summary>
        /// Brings back the value that Replace set aside; without a pending replacement it changes
        /// nothing.
        /// </summary>
        public void Restore()
        {
            if (!IsReplaced()) return;
            // State stays InMemoryOnly after the restore.
            data = originDataInDb;
            originDataInDb = default;
        }

        /// <summary>
        /// data is the value in memory; originDataInDb is the stored value that Replace set aside.
        /// </summary>
        [NonSerialized]
        private T data;
        [NonSerialized]
        private T originDataInDb;

        public T Value
        {
            get
            {
                // Loads only when nothing is in memory and a key exists; with EmptySN there is
                // nothing to load from, so the empty value is returned.
                if (IsEmpty())
                {
                    if (Key != SerialNumberGenerator.EmptySN)
                    {
                        // Formal and InMemoryOnly states go through the type-specific loaders, and
                        // a Temporary key goes through LoadSingleObjectFromDb, which leaves data
                        // default on failure so the next read tries again. Whatever is loaded is
                        // cached in data.
                        if (State != DataPersistenceState.Temporary)
                        {
                            object value;
                            // T is matched by type name; types deriving directly from Section use
                            // the sealed-section loader.
                            if (typeof(T).BaseType.Name.Equals(typeof(Section).Name))
                            {
                                value = Section.GetSealedSectionWithSerialNumber(Key, DbInfo);
                            }
                            else if (typeof(T).Name == typeof(InputDataWarehouse).Name)
                            {
                                value = InputDataWarehouse.GetInputDataWithSerialNumber(Key, DbInfo);
                            }
                            else
                            {
                                value = CachingSystem.GetObjectWithSerialNumber<T>(Key, DbInfo);
                            }
                            data = (T)value;
                        }
                        else
                        {
                            LoadSingleObjectFromDb(Key, out data, DbInfo);
                        }
                        return data;
                    }
                }
                return data;
            }
            set
            {
                // Assignable only once, while the Replacement is empty and keyless. Replace,
                // Restore and DataClone write the field directly and skip this check.
                if (IsEmpty() && Key == SerialNumberGenerator.EmptySN)
                {
                    data = value;
                    Key = data.SerialNumber;
                }
                else 
                {
                    throw new Exception("Value has been assigned.");
                }
            }
        }

        public void SetDataBaseInformation(object dbInfo)
        {
            this.DbInfo = dbInfo;
        }

        /// <summary>
        /// Writes this value and its inner replacements, returning Skip, Add, Modify or Fail.
        /// RootState is the parent's state. Under a parent that is not InMemoryOnly, a value not in
        /// memory is skipped without loading. Under an InMemoryOnly parent, Value is read, so a
        /// stored value is loaded and written again.
        /// </summary>
        public DataInsertMode DumpOut(Initiator initiator, DataPersistenceState RootState = DataPersistenceState.Formal, object dbinfo = null)
        {
            if (RootState != DataPersistenceState.InMemoryOnly)
            {
                if (IsEmpty()) 
                { 
                    return DataInsertMode.Skip; 
                }
            }
            else
            {
                if (EqualityComparer<T>.Default.Equals(Value, default))
                {
                    return DataInsertMode.Skip;
                }
            }

            // Decides whether an unchanged value can be skipped. An original section always
            // continues. A non-original section that is Temporary and unmodified moves to its own
            // serial number as Formal without a rewrite. Other values continue only when modified
            // or InMemoryOnly.
            if (data.IsSection)
            {
                if (data is Section sectionData)
                {
                    if (!sectionData.IsOriginal)
                    {
                        if (State == DataPersistenceState.Temporary && !sectionData.Modified)
                        {
                            DbService.CutConnection(Key, dbinfo);
                            Key = data.SerialNumber;
                            State = DataPersistenceState.Formal;
                            DbService.AddConnection(Key, dbinfo);
                            return DataInsertMode.Skip;
                        }
                        else if (!sectionData.Modified)
                        {
                            return DataInsertMode.Skip;
                        }
                    }
                }
            }
            else
            {
                if (!data.Modified)
                {
                    if (State != DataPersistenceState.InMemoryOnly)
                    {
                        return DataInsertMode.Skip;
                    }
                }
            }

            // Inner replacements receive this Replacement's current State as their RootState,
            // before State is updated below; the first Fail aborts the whole dump.
            var innerReplacements = data.GetInnerReplacement(initiator);
            if (innerReplacements != null)
            {
                foreach (var value in innerReplacements)
                {
                    if (value is IReplacement replacement)
                    {
                        var result = replacement.DumpOut(initiator, State, dbinfo);
                        if (result == DataInsertMode.Fail)
                        {
                            return DataInsertMode.Fail;
                        }
                        // A connection is added for a newly written inner value, or for every
                        // keyed inner value when this one is InMemoryOnly.
                        if (result == DataInsertMode.Add || State == DataPersistenceState.InMemoryOnly)
                        {
                            if (replacement.Key != SerialNumberGenerator.EmptySN)
                            {
                                DbService.AddConnection(replacement.Key, dbinfo);
                            }
                        }
                    }
                }
            }

            long key;
            // A section dumped by any initiator other than OriginalTemporary gets a fresh key when
            // its key is empty or equals its serial number, and otherwise keeps its existing
            // temporary key. Everything else is keyed by its own serial number and has Modified
            // cleared. Example: a modified non-original section with Key equal to its serial S
            // gets new key N, S is disconnected, and it is written under N as Temporary. A later
            // dump while it is unmodified moves it back to S as Formal.
            if (data.IsSection && initiator != Initiator.OriginalTemporary)
            {
                if (Key == data.SerialNumber || 
                    Key == SerialNumberGenerator.EmptySN)
                {
                    key = SerialNumberGenerator.GetNew();
                }
                else
                {
                    key = Key;
                }
            }
            else
            {
                data.Modified = false;
                key = data.SerialNumber;
            }

            if (Key != key) 
            {
                // When the key changes, the old one is released. If Replace kept a stored value,
                // that value is disconnected by its own serial number; otherwise the old key
                // itself is.
                if (Key != SerialNumberGenerator.EmptySN)
                {
                    if (IsReplaced())
                    {
                        Disconnect(originDataInDb.SerialNumber, originDataInDb, dbinfo);
                        originDataInDb = default;
                    }
                    else
                    {
                        Disconnect(Key, null, dbinfo);
                    }
                }
            }
            Key = key;

            // State follows the key: Formal when keyed by the value's serial number, Temporary for
            // a generated key.
            if (Key == data.SerialNumber)
            {
                State = DataPersistenceState.Formal;
            }
            else
            {
                State = DataPersistenceState.Temporary;
            }

            // AddObject returning true is reported as Add, false as Modify.
            if (DbService.AddObject(Key, data, dbinfo))
            {
                return DataInsertMode.Add;
            }
            else
            {
                return DataInsertMode.Modify;
            }
        }

        /// <summary>
        /// Releases the current key, using the in-memory value for any walk into inner
        /// replacements.
        /// </summary>
        public bool Disconnect()
        {
            return Disconnect(Key, data, DbInfo);
        }

        /// <summary>
        /// An empty key has nothing to release, and a positive count from CutConnection ends the
        /// walk. Otherwise each inner replacement of the value is disconnected in turn, stopping
        /// with false at the first that fails. The value is loaded through Value if none was
        /// passed.
        /// </summary>
        private bool Disconnect(long key, IIdentity obj, object dbinfo)
        {
            if (key == SerialNumberGenerator.EmptySN) return true;
            if (DbService.CutConnection(key, dbinfo) > 0) return true;
            if (obj == null) obj = (IIdentity)Value;
            var innerReplacements = obj.GetInnerReplacement(Initiator.OriginalTemporary);
            if (innerReplacements != null)
            {
                foreach (var data in innerReplacements)
                {
                    if (data is IReplacement innerReplacement)
                    {
                        if (!innerReplacement.Disconnect())
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Key and State stay, so the next Value read reloads the object by key.
        /// </summary>
        public void Discard()
        {
            data = default;
            CachingSystem.Remove(Key);
        }

        /// <summary>
        /// For reference types default is null, so a null value counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return EqualityComparer<T>.Default.Equals(data, default);
        }

        public bool IsReplaced()
        {
            return !EqualityComparer<T>.Default.Equals(originDataInDb, default);
        }

        /// <summary>
        /// Replaces the in-memory value with a binary deep copy of the source's value. Key is kept
        /// unless State is Temporary, in which case it is reset to EmptySN. Reading the source's
        /// Value may load it. A null source value, or a source of another Replacement type, leaves
        /// this one unchanged.
        /// </summary>
        public void DataClone(IReplacement source, bool Connect2Source)
        {
            if (source is Replacement<T> replacement)
            {
                if (replacement.Value == null) return;
                data = replacement.Value.DeepCopyByBinary();
                if (State == DataPersistenceState.Temporary)
                    Key = SerialNumberGenerator.EmptySN;

                // With Connect2Source, each knot of a copied section points through SourceBuffer
                // to the matching knot of the source.
                if (Connect2Source)
                {
                    if (data.IsSection)
                    {
                        Section data_t = data as Section;
                        Section sd_t = replacement.Value as Section;
                        MakeConnection(data_t, sd_t);
                    }
                }
            }
        }

        /// <summary>
        /// Walks both child lists in step and stops at the end of the shorter one, or at once when
        /// the source has no children.
        /// </summary>
        private void MakeConnection(Knot dest, Knot source)
        {
            dest.SourceBuffer = source;
            if (source.Children == null) return;
            var e_src = source.Children.GetEnumerator();
            var e_dst = dest.Children.GetEnumerator();
            while (e_src.MoveNext() && e_dst.MoveNext())
            {
                MakeConnection(e_dst.Current, e_src.Current);
            }
        }

        /// <summary>
        /// Changed only inside this class: by the constructors, the Value setter, DumpOut and
        /// DataClone.
        /// </summary>
        public long Key {get; private set; }
        private DataPersistenceState State { get; set; }
    }
}
