/*
 * Lists the display terms of the conditions, symptoms, effects and strain types in the order of
 * their enums, and turns a display term into the enum member name that the single-row Parse
 * tables (conditionsV2, symptomsV2, effectsV2) use as column name.
 */
using System;
using System.Linq;
using System.Reflection;

namespace elvotor.Enum
{
    public static class ConditionsTermsList
    {
        public static readonly string[] ConditionArray = TermsList.Terms(typeof(ConditionTerms), typeof(Conditions));

        public static string ParseColumnName(string term) => TermsList.ColumnName(typeof(ConditionTerms), typeof(Conditions), term);
    }

    public static class SymptomsTermsList
    {
        public static readonly string[] SymptomArray = TermsList.Terms(typeof(SymptomTerms), typeof(Symptoms));

        public static string ParseColumnName(string term) => TermsList.ColumnName(typeof(SymptomTerms), typeof(Symptoms), term);
    }

    /// <summary>
    /// Only the effects that the Effects enum names have a column, so only they are listed.
    /// </summary>
    public static class EffectsTermsList
    {
        public static readonly string[] EffectsArray = TermsList.Terms(typeof(EffectsTerms), typeof(Effects));

        public static string ParseColumnName(string term) => TermsList.ColumnName(typeof(EffectsTerms), typeof(Effects), term);
    }

    public static class StrainTypeTerms
    {
        public const string Hybrid = "Hybrid";
        public const string Indica = "Indica";
        public const string Sativa = "Sativa";
    }

    public static class StrainTypeTermsList
    {
        public static readonly string[] StrainTypeArray = TermsList.Terms(typeof(StrainTypeTerms), typeof(StrainType));
    }

    static class TermsList
    {
        // the term constants in the order of the enum members they share a name with (ignoring case)
        internal static string[] Terms(Type terms, Type members)
        {
            var fields = terms.GetFields(BindingFlags.Public | BindingFlags.Static);
            return System.Enum.GetNames(members)
                .Select(name => fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                .Where(f => f != null)
                .Select(f => (string)f.GetValue(null))
                .ToArray();
        }

        internal static string ColumnName(Type terms, Type members, string term)
        {
            var field = terms.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => (string)f.GetValue(null) == term);
            if (field == null)
            {
                return term;
            }
            return System.Enum.GetNames(members).FirstOrDefault(name => string.Equals(name, field.Name, StringComparison.OrdinalIgnoreCase)) ?? term;
        }
    }
}
