// Stand-in for the IdGen NuGet package (not served here): snowflake ids with only the members
// that SerialNumberGenerator calls. An id packs, from the high bits down, the elapsed ticks of
// the time source, the generator id and a sequence number within the tick.
using System;

namespace IdGen
{
    public enum SequenceOverflowStrategy
    {
        /// <summary>Throw when one tick's sequence numbers are used up.</summary>
        Throw
    }

    public class IdStructure
    {
        public IdStructure(byte timestampBits, byte generatorIdBits, byte sequenceBits)
        {
            TimestampBits = timestampBits;
            GeneratorIdBits = generatorIdBits;
            SequenceBits = sequenceBits;
        }

        public byte TimestampBits { get; }
        public byte GeneratorIdBits { get; }
        public byte SequenceBits { get; }
    }

    /// <summary>Counts whole milliseconds since the epoch.</summary>
    public class DefaultTimeSource
    {
        public DefaultTimeSource(DateTime epoch)
        {
            Epoch = epoch.ToUniversalTime();
        }

        public DateTime Epoch { get; }

        public long GetTicks()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }
    }

    public class IdGeneratorOptions
    {
        public IdGeneratorOptions(IdStructure idStructure, DefaultTimeSource timeSource, SequenceOverflowStrategy sequenceOverflowStrategy)
        {
            IdStructure = idStructure;
            TimeSource = timeSource;
            SequenceOverflowStrategy = sequenceOverflowStrategy;
        }

        public IdStructure IdStructure { get; }
        public DefaultTimeSource TimeSource { get; }
        public SequenceOverflowStrategy SequenceOverflowStrategy { get; }
    }

    public class IdGenerator
    {
        private readonly object sync = new object();
        private readonly IdGeneratorOptions options;
        private readonly long generatorId;
        private long lastTick = -1;
        private long sequence;

        public IdGenerator(int generatorId, IdGeneratorOptions options)
        {
            this.generatorId = generatorId;
            this.options = options;
        }

        public long CreateId()
        {
            var s = options.IdStructure;
            lock (sync)
            {
                // The tick count is kept to its bits, so it wraps instead of overflowing the id.
                long tick = options.TimeSource.GetTicks() & ((1L << s.TimestampBits) - 1);
                if (tick < lastTick)
                    throw new InvalidOperationException("The clock moved backwards or the tick count wrapped.");
                if (tick == lastTick)
                {
                    if (sequence == (1L << s.SequenceBits) - 1)
                        throw new InvalidOperationException("Sequence overflow within one tick.");
                    sequence++;
                }
                else
                {
                    sequence = 0;
                    lastTick = tick;
                }
                return (tick << (s.GeneratorIdBits + s.SequenceBits)) | (generatorId << s.SequenceBits) | sequence;
            }
        }
    }
}
