/*
 * Describes a span of long positions that includes both its Start and End values.
 */
using System;

namespace RentaZo.Models
{
    public class Range
    {
        public long Start { get; set; }
        public long End { get; set; }

        public long Size()
        {
            // Both ends are counted, so Start 0 and End 9 give 10.
            return End - Start + 1;
        }

        public override String ToString()
        {
            return "Range{" +
                    "Start: " + Start +
                    ", End: " + End +
                    "}";
        }
    }
}
