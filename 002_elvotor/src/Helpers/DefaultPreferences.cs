/*
 * The preferences the dashboard falls back on while the user has saved too few strains to have
 * preferences of their own: one or more of each kind, named by the display terms.
 */
using elvotor.Enum;
using elvotor.Model;

namespace elvotor.Helpers
{
    public static class DefaultPreferences
    {
        public static readonly WACounterModel[] DefaultStrainPreferences =
        {
            new WACounterModel { Name = EffectsTerms.Relaxed, Count = 1, Type = WAStrainLabel.Effect },
            new WACounterModel { Name = EffectsTerms.Happy, Count = 1, Type = WAStrainLabel.Effect },
            new WACounterModel { Name = ConditionTerms.Anxiety, Count = 1, Type = WAStrainLabel.Condition },
            new WACounterModel { Name = SymptomTerms.Stress, Count = 1, Type = WAStrainLabel.Symptom },
            new WACounterModel { Name = StrainTypeTerms.Hybrid, Count = 1, Type = WAStrainLabel.Strain },
        };
    }
}
