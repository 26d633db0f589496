/*
 * Holds lower-case key names, plural for conditions, symptoms and effects but singular for strain.
 */
using System;

namespace elvotor.Enum
{
    public static class WAStrainLabel
    {
        public const string Condition = "conditions";
        public const string Symptom = "symptoms";
        public const string Effect = "effects";
        public const string Strain = "strain";
    }
}
