/*
 * Tests the database round trip of a Replacement that wraps a SimResult: dumping, discarding,
 * reading back on demand and swapping in another value. Each test opens its own DbFolder, disposed
 * at the end of its using scope, and passes that path to every DbService call. DumpOut reports Add
 * on the first write, Skip while nothing has changed and Modify after a change. The record is
 * keyed by the wrapped object's serial number. DbService also keeps a connection count for each
 * key and path.
 */
using System;
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.Management.Software;
using BRABEREN.SimResultData;
using BRABEREN.UnitSystem;
using Xunit;

namespace BRABEREN.Tests
{
    public class PersistenceTests
    {
        private static SimResult<Quantity> Result()
        {
            // Builds one quantity with two time steps one day apart and two values in import unit
            // 1.
            var result = new SimResult<Quantity>(new DateTime(2024, 1, 1), Measure.DayInTime, 0, 0);
            var info = new QuantityInfo
            {
                source = QuantitySource.SummDynamic, objectClass = "WELL", objectName = "P1",
                propertyClass = "RATE", propertyName = "OIL", measure = MeasureEnum.PRESSURE, importUnitId = 1,
            };
            result.AddQuantity(new StatisticsQuantityActual(info));
            result.AppendTime(new double[] { 0, 1 });
            // Values are appended under the quantity's full name, after the quantity has been
            // added.
            result.AppendQuantity(info.fullname, new double[] { 2, 3 });
            return result;
        }

        [Fact]
        public void AStoredObjectIsReadBackAfterItIsDiscarded()
        {
            using var db = new DbFolder();
            var result = Result();
            var stored = new Replacement<SimResult<Quantity>>(result);
            // SetDataBaseInformation tells the wrapper where to read its value once it has been
            // discarded.
            stored.SetDataBaseInformation(db.Path);

            // The first dump adds a record, clears Modified and sets Key to the result's serial
            // number.
            Assert.Equal(DataInsertMode.Add, stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path));
            Assert.False(result.Modified);
            Assert.Equal(result.SerialNumber, stored.Key);
            // Unchanged since the dump: nothing is written again.
            Assert.Equal(DataInsertMode.Skip, stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path));

            // Discard empties the wrapper. Reading Value then loads a new object that has the same
            // serial number and data but is not the same instance.
            stored.Discard();
            Assert.True(stored.IsEmpty());
            var loaded = stored.Value;
            Assert.NotSame(result, loaded);
            Assert.Equal(result.SerialNumber, loaded.SerialNumber);
            var name = result.GetRealQuantitiesFullname()[0];
            ((StatisticsQuantity)loaded.GetQuantity(name)).GetInUnit(out double[] values, 1);
            Assert.Equal(new double[] { 2, 3 }, values);
            // Time step 1 is one day after the start.
            loaded.GetTime().GetDates(out DateTime[] dates);
            Assert.Equal(new DateTime(2024, 1, 2), dates[1]);

            // Marking the loaded object modified makes the next dump a Modify.
            loaded.Modified = true;
            Assert.Equal(DataInsertMode.Modify, stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path));
        }

        [Fact]
        public void NothingIsReadWithoutARecord()
        {
            using var db = new DbFolder();
            // A key with no record returns false and a null object.
            Assert.False(DbService.GetObject(SerialNumberGenerator.GetNew(), out IIdentity obj, db.Path));
            Assert.Null(obj);
            // This wrapper is discarded without ever being dumped, so Value finds no record and is
            // null.
            var lost = new Replacement<SimResult<Quantity>>(Result());
            lost.SetDataBaseInformation(db.Path);
            lost.Discard();
            Assert.Null(lost.Value);
        }

        [Fact]
        public void ConnectionsAreCountedPerRecordAndOutliveTheCalls()
        {
            using var db = new DbFolder();
            long key = SerialNumberGenerator.GetNew();
            // Key gets two connections and key + 1 gets one. Each cut returns what remains and
            // stops at 0 instead of going negative.
            DbService.AddConnection(key, db.Path);
            DbService.AddConnection(key, db.Path);
            DbService.AddConnection(key + 1, db.Path);
            Assert.Equal(1, DbService.CutConnection(key, db.Path));
            Assert.Equal(0, DbService.CutConnection(key, db.Path));
            Assert.Equal(0, DbService.CutConnection(key, db.Path));
            Assert.Equal(0, DbService.CutConnection(key + 1, db.Path));

            DbService.AddConnection(key, db.Path);
            DbService.AddConnection(key, db.Path);
            // ResetConnection drops all of the key's connections at once.
            DbService.ResetConnection(key, db.Path);
            Assert.Equal(0, DbService.CutConnection(key, db.Path));
        }

        [Fact]
        public void AReplacedValueIsRestoredAndAStoredReplacementTakesItsOwnKey()
        {
            using var db = new DbFolder();
            var original = Result();
            var other = Result();
            var stored = new Replacement<SimResult<Quantity>>(original);
            // Restore with nothing replaced leaves the value as it was.
            stored.Restore();
            Assert.Same(original, stored.Value);
            stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path);

            // Replace puts other in front of the stored value until Restore brings the original
            // back; a second Restore changes nothing.
            stored.Replace(other);
            Assert.True(stored.IsReplaced());
            Assert.Same(other, stored.Value);
            stored.Restore();
            Assert.False(stored.IsReplaced());
            Assert.Same(original, stored.Value);
            stored.Restore();
            Assert.Same(original, stored.Value);

            // Dumping while a value is replaced commits the replacement: it is added under other's
            // own serial number, and the wrapper is no longer replaced.
            stored.Replace(other);
            Assert.Equal(DataInsertMode.Add, stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path));
            Assert.Equal(other.SerialNumber, stored.Key);
            Assert.False(stored.IsReplaced());
            // Assigning Value on this wrapper now throws a plain Exception.
            Assert.Throws<Exception>(() => stored.Value = original);

            // Replaced before the stored value is read back: the stored one is set aside.
            var kept = new Replacement<SimResult<Quantity>>(original);
            // The original is dumped and then discarded, so the value behind the replacement lives
            // only in the record. Restore reads back a copy with the original's serial number.
            kept.SetDataBaseInformation(db.Path);
            kept.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path);
            kept.Discard();
            kept.Replace(Result());
            Assert.True(kept.IsReplaced());
            kept.Restore();
            Assert.Equal(original.SerialNumber, kept.Value.SerialNumber);
        }

        [Fact]
        public void DisconnectStopsWhileOtherConnectionsRemain()
        {
            using var db = new DbFolder();
            var stored = new Replacement<SimResult<Quantity>>(Result());
            stored.SetDataBaseInformation(db.Path);
            stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path);
            // After two connections are added on the stored key, Disconnect returns true, and one
            // more cut brings the count to 0.
            DbService.AddConnection(stored.Key, db.Path);
            DbService.AddConnection(stored.Key, db.Path);

            Assert.True(stored.Disconnect());
            Assert.Equal(0, DbService.CutConnection(stored.Key, db.Path));
        }
    }
}
