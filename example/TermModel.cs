using System;
using System.Collections.Generic;
using System.Linq;
using Delver;

namespace Example
{
    /// <summary>
    /// First pass of the example term model: projects each policy year by year from its inforce
    /// fields, the mortality table and the lapse, expense and interest assumptions, and values the
    /// cash flows at the scenario's interest rate. The shock raises mortality by 10% a step.
    /// </summary>
    public class TermFirst : Calculation
    {
        double _rate;
        double[] _disc;
        double[] _cf;
        double[] _pv;

        public override void X__Run()
        {
            Rates();
            Flows();
            Value();
        }

        // Only the interest rate follows the scenario, so the cash flows are kept.
        public override void X__ScenarioRun()
        {
            Rates();
            Value();
        }

        // Only mortality follows the shock, so the discount factors are kept.
        public override void X__ShockRun()
        {
            Flows();
            Value();
        }

        public override void X__ScenarioShockRun()
        {
            X__Run();
        }

        public override void X__VoidRun()
        {
            var term = D__Inf__Int("term");
            _rate = 0;
            _cf = new double[term + 1];
            _pv = new double[term + 1];
        }

        public override List<Record> X__Output(string O__Name)
        {
            if (O__Name != "main")
            {
                throw new ArgumentException(string.Format("モジュール<{0}>が存在しません", O__Name));
            }
            return new List<Record>
            {
                Record.Create("main", "rate", _rate),
                Record.Create("main", "pv", UF.D__Utl__Round(_pv[0], 2)),
                Record.Create("main", "cf", _cf.Select(v => UF.D__Utl__Round(v, 2)).ToArray()),
            };
        }

        void Rates()
        {
            var term = D__Inf__Int("term");
            _rate = D__Asm__Dbl("interest", I__SCENARIO);
            _disc = Enumerable.Range(0, term + 1).Select(t => UF.D__Pow(1 + _rate, -t)).ToArray();
        }

        void Flows()
        {
            var term = D__Inf__Int("term");
            var sumAssured = D__Inf__Dbl("sum_assured");
            // Row 0 of the mortality table is for ages in the 30s, row 1 for 40 and over.
            var band = UF.D__Utl__Clip_Int(UF.D__DivInt(D__Inf__Int("age"), 10) - 3, 0, 1);
            var lives = 1.0;
            _cf = new double[term + 1];
            for (var t = 0; t < term; t++)
            {
                var q = D__Asm__Dbl2d("mortality", band, t) * (1 + 0.1 * I__SHOCK);
                _cf[t + 1] = lives * (q * sumAssured + D__Asm__Dbl("expense", t));
                lives *= 1 - q - D__Asm__Dbl("lapse", t);
            }
        }

        void Value()
        {
            _pv = UF.D__Utl__PV(_cf, _disc, _disc);
        }
    }

    /// <summary>
    /// Second pass: compares each scenario's value from the first pass with the value averaged
    /// over the scenarios (scenario -1).
    /// </summary>
    public class TermSecond : Calculation
    {
        double _margin;

        public override void X__Run()
        {
            var pv = D__Fac__Dbl("plain", "main", "pv", I__SCENARIO, I__SHOCK, 0);
            var average = D__Fac__Dbl("by_sc", "main", "pv", -1, I__SHOCK, 0);
            _margin = UF.D__Utl__Round(average - pv, 2);
        }

        public override void X__ScenarioRun()
        {
            X__Run();
        }

        public override void X__ShockRun()
        {
            X__Run();
        }

        public override void X__ScenarioShockRun()
        {
            X__Run();
        }

        public override void X__VoidRun()
        {
            _margin = 0;
        }

        public override List<Record> X__Output(string O__Name)
        {
            return new List<Record> { Record.Create(O__Name, "margin", _margin) };
        }
    }
}
