/*
 * Checks small core utilities that need no registries: the round trip between a QuantityInfo and
 * its fullname string, rejection of malformed fullnames, the order of serial numbers, number
 * formatting and the multi-value dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRABEREN.Core;
using BRABEREN.UnitSystem;
using BRABEREN.Utils;
using Xunit;

namespace BRABEREN.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Fixes the class and property names, so each test varies only the object name and the
        /// tags.
        /// </summary>
        private static QuantityInfo Info(string objectName, List<string> tags) => new QuantityInfo
        {
            source = QuantitySource.SummDynamic,
            objectClass = "WELL",
            objectName = objectName,
            propertyClass = "RATE",
            propertyName = "OIL",
            additionalTags = tags,
        };

        [Fact]
        public void FullnameAndTranslateAreInverse()
        {
            var info = Info("P-1 (a)", new List<string> { "x", "y" });
            info.isObservedQuantity = true;
            info.isIsolated = true;
            // Special characters in the object name are rewritten in the fullname and tags are
            // joined by bars; Translate must restore both exactly.
            Assert.Equal("SDHI:WELL:P‡1•{a}:RATE:OIL:x|y", info.fullname);

            var back = QuantityInfo.Translate(info.fullname);
            Assert.Equal(QuantitySource.SummDynamic, back.source);
            Assert.True(back.isObservedQuantity);
            Assert.True(back.isIsolated);
            Assert.Equal("P-1 (a)", back.objectName);
            Assert.Equal(new List<string> { "x", "y" }, back.additionalTags);
            // The fullname does not carry the measure, so Translate gives PUREFLOAT.
            Assert.Equal(MeasureEnum.PUREFLOAT, back.measure);

            var plain = Info("P1", new List<string>());
            plain.source = QuantitySource.MeshStatic;
            Assert.Equal("MSCA:WELL:P1:RATE:OIL", plain.fullname);
            // With no tags the fullname has only five fields, and Translate leaves additionalTags
            // null rather than empty.
            Assert.Null(QuantityInfo.Translate(plain.fullname).additionalTags);
            Assert.False(QuantityInfo.Translate(plain.fullname).isIsolated);
        }

        [Fact]
        public void MalformedFullnamesAreRejected()
        {
            Assert.Throws<Exception>(() => QuantityInfo.Translate(null));
            // Null, four fields or an unknown source prefix all throw.
            Assert.Throws<Exception>(() => QuantityInfo.Translate("SDCA:WELL:P1:RATE"));
            Assert.Throws<Exception>(() => QuantityInfo.Translate("XXCA:WELL:P1:RATE:OIL"));
        }

        [Fact]
        public void SerialNumbersAreUniqueIncreasingAndAboveTheReserved()
        {
            // 5000 draws in a row must rise strictly and stay above EmptySN.
            var numbers = Enumerable.Range(0, 5000).Select(_ => SerialNumberGenerator.GetNew()).ToList();
            Assert.All(numbers, n => Assert.True(n > SerialNumberGenerator.EmptySN));
            for (int i = 1; i < numbers.Count; i++)
                Assert.True(numbers[i] > numbers[i - 1]);
        }

        [Fact]
        public void NumbersAreWrittenWithThreeDecimalsOrFiveDigits()
        {
            // Ordinary values keep three decimals, while very small or very large ones keep five
            // significant digits; whole numbers like 10000 and 42 print bare, and NaN prints the
            // placeholder given.
            Assert.Equal("12345.679", Method.Number2String(12345.6789));
            Assert.Equal("-12345.679", Method.Number2String(-12345.6789));
            Assert.Equal("10000", Method.Number2String(10000.0));
            Assert.Equal("0.00012346", Method.Number2String(0.000123456));
            Assert.Equal("1.2346E+10", Method.Number2String(12345678901.0));
            Assert.Equal("-", Method.Number2String(double.NaN, "-"));
            Assert.Equal("42", Method.Number2String(42));
            // Elements are joined by bars with NaN shown as the placeholder; an empty or null
            // array gives an empty string.
            Assert.Equal("1|-|2.5", Method.NumberArray2String(new[] { 1, double.NaN, 2.5 }, "-"));
            Assert.Equal("", Method.NumberArray2String(new double[0]));
            Assert.Equal("", Method.NumberArray2String(null));
        }

        [Fact]
        public void MultiValueDictionaryKeepsAListPerKey()
        {
            var d = new MultiValueDictionary<string, int>();
            d.Add("a", 1);
            d.Add("a", 2);
            d.Add("b", 3);
            Assert.Equal(new List<int> { 1, 2 }, d["a"]);
            // Removing a key's last value keeps the key with an empty list, and removing from an
            // absent key does nothing, so Count stays at 2 keys.
            d.Remove("a", 1);
            d.Remove("a", 2);
            d.Remove("c", 1);
            Assert.True(d.ContainsKey("a"));
            Assert.Empty(d["a"]);
            Assert.Equal(2, d.Count);
        }
    }
}
