/*
 * Gives each symptom in two forms: SymptomTerms holds title-cased display strings, and Symptoms is
 * an enum with lower-case member names. Both list the same thirteen symptoms in the same order.
 */
using System;

namespace elvotor.Enum
{
    public static class SymptomTerms
    {
        public const string Cramps = "Cramps";
        public const string Depression = "Depression";
        public const string Eye_pressure = "Eye Pressure";
        public const string Fatigue = "Fatigue";
        public const string Headaches = "Headaches";
        public const string Inflammation = "Inflammation";
        public const string Insomnia = "Insomnia";
        public const string Lack_of_appetite = "Lack Of Appetite";
        public const string Muscle_spasms = "Muscle Spasms";
        public const string Nausea = "Nausea";
        public const string Pain = "Pain";
        public const string Spasticity = "Spasticity";
        public const string Stress = "Stress";
    }
    /// <summary>
    /// Member names match the SymptomTerms identifiers in lower case, not their values, so
    /// lack_of_appetite has ToString() text "lack_of_appetite", not "Lack Of Appetite".
    /// </summary>
    public enum Symptoms
    {
        cramps,
        depression,
        eye_pressure,
        fatigue,
        headaches,
        inflammation,
        insomnia,
        lack_of_appetite,
        muscle_spasms,
        nausea,
        pain,
        spasticity,
        stress,
    }
}
