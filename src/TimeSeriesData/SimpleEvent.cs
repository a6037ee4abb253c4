/*
 * Holds one timestamped value of any value type and serves as an event whose identity is a serial
 * number taken when it is built. Equality, hashing and the == and != operators all depend only on
 * Value, so two events at different times with equal values compare equal. The timestamp and value
 * can both be changed later, but Id never changes.
 */
using BRABEREN.Core;
using System;

namespace BRABEREN.TimeSeriesData
{
    [Serializable]
    public class SimpleEvent<T> : ISimbaEvent, IEquatable<SimpleEvent<T>> where T : struct
    {
        private T value;
        private DateTime timeStamp;
        /// <summary>
        /// Assigned once in the constructor from SerialNumberGenerator, so each instance keeps its
        /// own number even when Value or TimeStamp change.
        /// </summary>
        private readonly long id;
        public SimpleEvent(DateTime timeStamp, T value)
        {
            this.timeStamp = timeStamp;
            this.value = value;
            this.id = SerialNumberGenerator.GetNew();
        }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
        public DateTime TimeStamp { get => timeStamp; set => timeStamp = value; }

        public override string ToString()
        {
            // The "G" format gives the general date with long time, using the current culture.
            return string.Format("{0} -> {1}", this.TimeStamp.ToString("G"), this.Value);
        }

        /// <summary>
        /// Only Value is compared; TimeStamp and Id play no part in equality.
        /// </summary>
        public bool Equals(SimpleEvent<T> other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (!this.Value.Equals(other.Value))
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact runtime type match, so an instance of a subclass never equals a
            // base instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((SimpleEvent<T>)obj);
        }

        /// <summary>
        /// Hashes Value alone, which matches Equals, so equal events land in the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public static bool operator ==(SimpleEvent<T> left, SimpleEvent<T> right)
        {
            // object.Equals treats two nulls as equal and one null as unequal, then calls the
            // overridden Equals.
            return object.Equals(left, right);
        }

        public static bool operator !=(SimpleEvent<T> left, SimpleEvent<T> right)
        {
            return !object.Equals(left, right);
        }

        public string ObjectName => null;

        public string EventName => null;

        public long Id => id;
    }
}
