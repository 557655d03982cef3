/*
 * Plain data holder for band activity values, a scale value and fat, with a time range; it is
 * delivered to callers in MeasurementData.
 */
using System;

namespace Pivotal.Core
{
    public class MeasurementRecord
    {
        public MeasurementRecord()
        {
        }

        public int steps { get; set; }

        public int sleeps { get; set; }

        public int calories { get; set; }

        public int battery { get; set; }

        public DateTime start { get; set; }

        public DateTime end { get; set; }

        public bool isEnd { get; set; }

        public float ScaleValue { get; set; }

        public float fat { get; set; }

        public float ElectricImpedance { set; private get; }
    }
}
