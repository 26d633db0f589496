/*
 * One preference tally: term name, match count and category tag such as "conditions".
 */
using System;

namespace elvotor.Model
{
    public class WACounterModel
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public string Type { get; set; }
    }
}
