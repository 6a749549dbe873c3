/*
 * Records named checkpoints on one Stopwatch: Split stores the cumulative elapsed time, and Render
 * turns those into per-phase durations and a total.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Delver {
    /// <summary>
    /// ストップウォッチ
    /// </summary>
    class Timer {
        Stopwatch _stopwatch;

        List<TimeSpan> _times;
        public List<TimeSpan> Times {
            get { return _times; }
        }

        List<string> _descs;
        public List<string> Descs {
            get { return _descs; }
        }

        public Timer() {
            // Reset replaces the stopwatch with a new, stopped one, so Start must be called again
            // before splits measure anything.
            this.Reset();
        }

        /// <summary>
        /// 計測を開始します。
        /// </summary>
        public void Start() {
            _stopwatch.Start();
        }

        /// <summary>
        /// 分割を行います。
        /// </summary>
        /// <param name="desc">名称</param>
        public void Split(string desc) {
            // Elapsed is cumulative since Start, not since the previous split.
            _times.Add(_stopwatch.Elapsed);
            _descs.Add(desc);
        }

        /// <summary>
        /// リセットを行います。
        /// </summary>
        public void Reset() {
            _stopwatch = new Stopwatch();
            _times = new List<TimeSpan>();
            _descs = new List<string>();
        }

        public string Render() {
            // Per-phase time is the difference from the previous split; with splits at 2s and 5s
            // the phases are 2.00 and 3.00 seconds, and the total, taken from the last split, is
            // 5.00.
            var dts = new List<TimeSpan>();
            for (int i = 0; i < _times.Count; i++) {
                if (i == 0) { dts.Add(_times[0]); continue; }
                dts.Add(_times[i] - _times[i - 1]);
            }

            string detail = String.Empty;
            for (int i = 0; i < _times.Count; i++) {
                detail += String.Format("{0}:{1:f2}秒", _descs[i], dts[i].TotalSeconds);
                if (i < _times.Count - 1) { detail += ", "; }
            }

            var total = _times.Last().TotalSeconds;

            return String.Format("計算時間 {0:f2}秒 ({1})", total, detail);
        }
    }
}
