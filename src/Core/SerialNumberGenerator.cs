/*
 * Holds fixed serial numbers reserved for single shared objects, plus EmptySN, which Replacement
 * treats as having no key. GetNew draws every other serial number from one IdGen generator created
 * in the static constructor.
 */
using System;
using IdGen;

namespace BRABEREN.Core
{
    public static class SerialNumberGenerator
    {
        public const long DeckSN = Deck.Id;
        public const long ProjectInfoSN = 2L;
        public const long PanelDrawerSN = 3L;
        public const long SimLayoutCacheSN = 4L;
        public const long SimSettingsCacheSN = 5L;
        public const long SharedVirtualManagerSN = 6L;
        public const long EmptySN = 9L;
        public static long GetNew() { return IdGenService.Gen(); }
        static SerialNumberGenerator() {
            IdGenService = new SnowflakeIdGenService();
        }

        private static SnowflakeIdGenService IdGenService { get; }
    }

    class SnowflakeIdGenService
    {
        public SnowflakeIdGenService() {
            var epoch1 = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Each id is split into 37 timestamp bits, 6 generator-id bits and 20 sequence bits.
            // With generator 0 and Throw, asking for more ids in one tick than the sequence holds
            // raises an exception.
            var options = new IdGeneratorOptions(
                new IdStructure(37, 6, 20), 
                new DefaultTimeSource(epoch1), 
                SequenceOverflowStrategy.Throw);
            Generator = new IdGenerator(0, options);
        }

        public long Gen() { return Generator.CreateId(); }

        private IdGenerator Generator { get; }
    }
}
