/*
 * Checks UF's numeric helpers and Record.RecordAvg against hand-worked values.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Delver.Tests
{
    /// <summary>
    /// The functions that model classes call (UF) and the averaging of records over scenarios.
    /// </summary>
    public class CalculationTests
    {
        [Fact]
        public void IRR()
        {
            // -100 then 110 gives 10%, and zeros padded at either end change nothing.
            Assert.Equal(0.1, UF.D__Utl__IRR(new[] { -100.0, 110 }), 10);
            Assert.Equal(0.1, UF.D__Utl__IRR(new[] { 0, -100.0, 110, 0 }), 10);
            // Flows all of one sign give fixed results: 100 when positive and -100 when negative,
            // a single flow included.
            Assert.Equal(100, UF.D__Utl__IRR(new[] { 100.0, 50 }));
            Assert.Equal(-100, UF.D__Utl__IRR(new[] { -100.0, -50 }));
            Assert.Equal(-100, UF.D__Utl__IRR(new[] { -100.0 }));
        }

        [Fact]
        public void PresentValueAndAnnualSums()
        {
            // Here pv[0] is 100 * 0.97 = 97, so this flow follows the third argument's factor
            // rather than the second's 0.95, and the final element is 0.
            var pv = UF.D__Utl__PV(new[] { 0, 100.0 }, new[] { 1, 0.95 }, new[] { 1, 0.97 });
            Assert.Equal(97, pv[0], 10);
            Assert.Equal(0, pv[1]);
            // pv[0] = 10*0.5 + 20*0.25 = 10 and pv[1] = 20*0.25/0.5 = 10, so each element values
            // the later flows at its own time.
            var pv3 = UF.D__Utl__PV(new[] { 0, 10.0, 20 }, new[] { 1, 0.5, 0.25 }, new[] { 1, 0.5, 0.25 });
            Assert.Equal(new[] { 10.0, 10, 0 }, pv3);

            // Element 0 is month 0 alone, then months 1-12 and 13-24 each sum to 12; months 25-29
            // are dropped.
            var months = new double[30];
            Array.Fill(months, 1.0);
            Assert.Equal(new[] { 1.0, 12, 12 }, UF.D__Utl__To_Annual(months, 2));
        }

        [Fact]
        public void RoundingClipAndDivision()
        {
            // Halves round away from zero in both signs.
            Assert.Equal(3, UF.D__Utl__Round0(2.5));
            Assert.Equal(-3, UF.D__Utl__Round0(-2.5));
            Assert.Equal(1.25, UF.D__Utl__Round(1.245, 2));
            Assert.Equal(5, UF.D__Utl__Clip_Double(7, 1, 5));
            Assert.Equal(1, UF.D__Utl__Clip_Int(-2, 1, 5));
            // Reversed bounds throw rather than clip, and DivDbl throws on zero where plain double
            // division would give infinity.
            Assert.Throws<ArgumentException>(() => UF.D__Utl__Clip_Double(3, 5, 1));
            Assert.Throws<ArgumentException>(() => UF.D__Utl__Clip_Int(3, 5, 1));
            Assert.Throws<DivideByZeroException>(() => UF.D__DivDbl(1, 0));
            Assert.Equal(3, UF.D__DivInt(7, 2));
        }

        [Fact]
        public void NormalDistribution()
        {
            Assert.Equal(0.5, UF.D__Utl__NormsDist(0), 10);
            Assert.Equal(0.975, UF.D__Utl__NormsDist(1.959963985), 6);
            Assert.Equal(1.959963985, UF.D__Utl__NormsInv(0.975), 6);
        }

        [Fact]
        public void RecordAverages()
        {
            string Avg(params Record[] records)
            {
                return Record.RecordAvg(new List<Record>(records)).ValueToString();
            }
            // Integers average to 1.5, booleans to the share of trues (2 of 4 gives 0.5), strings
            // keep the first value, and arrays follow the same rules element by element.
            Assert.Equal("1.5", Avg(Record.Create("m", "v", 1), Record.Create("m", "v", 2)));
            Assert.Equal("2.25", Avg(Record.Create("m", "v", 2.0), Record.Create("m", "v", 2.5)));
            Assert.Equal("0.5", Avg(Record.Create("m", "v", true), Record.Create("m", "v", false), Record.Create("m", "v", false), Record.Create("m", "v", true)));
            Assert.Equal("a", Avg(Record.Create("m", "v", "a"), Record.Create("m", "v", "b")));
            Assert.Equal("1.5\t4", Avg(Record.Create("m", "v", new[] { 1, 3 }), Record.Create("m", "v", new[] { 2, 5 })));
            Assert.Equal("1\t0.5", Avg(Record.Create("m", "v", new[] { 1.0, 0 }), Record.Create("m", "v", new[] { 1.0, 1 })));
            Assert.Equal("1\t0", Avg(Record.Create("m", "v", new[] { true, false }), Record.Create("m", "v", new[] { true, false })));
            Assert.Equal("a\tb", Avg(Record.Create("m", "v", new[] { "a", "b" }), Record.Create("m", "v", new[] { "c", "d" })));
            // An int record and a double record for one variable cannot be averaged together.
            Assert.Throws<InvalidCastException>(() => Avg(Record.Create("m", "v", 1), Record.Create("m", "v", 1.0)));
        }
    }
}
