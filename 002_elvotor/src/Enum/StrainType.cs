/*
 * Lists the three strain categories, with numeric values 0 to 2 in declared order.
 */
using System;

namespace elvotor.Enum
{
    public enum StrainType
    {
        Hybrid,
        Indica,
        Sativa
    }
}
