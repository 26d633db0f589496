/*
 * Gives each medical condition its display text, with one constant for each member of the
 * Conditions enum. Each constant shares its member's name apart from capitalization and sits in
 * the same position, so the two lists can be matched entry by entry and must be edited together.
 */
namespace elvotor.Enum
{
    public static class ConditionTerms
    {
        /// <summary>
        /// Values keep punctuation such as the slash and apostrophes, which the matching enum
        /// member names cannot hold.
        /// </summary>
        public const string Add_adhd = "ADD/ADHD";
        public const string Alzheimers = "Alzheimer's";
        public const string Anorexia = "Anorexia";
        public const string Anxiety = "Anxiety";
        public const string Arthritis = "Arthritis";
        public const string Asthma = "Asthma";
        public const string Bipolar_disorder = "Bipolar Disorder";
        public const string Cancer = "Cancer";
        public const string Crohns_disease = "Crohn's Disease";
        public const string Epilepsy = "Epilepsy";
        public const string Fibromyalgia = "Fibromyalgia";
        public const string Gastrointestinal_disorder = "Gastrointestinal Disorder";
        public const string Glaucoma = "Glaucoma";
        public const string Hypertension = "Hypertension";
        public const string Migraines = "Migraines";
        public const string Multiple_sclerosis = "Multiple Sclerosis";
        public const string Muscular_dystrophy = "Muscular Dystrophy";
        public const string Pms = "PMS";
        public const string Ptsd = "PTSD";
        public const string Phantom_limb_pain = "Phantom Limb Pain";
        public const string Spinal_cord_injury = "Spinal Cord Injury";
        public const string Tinnitus = "Tinnitus";
        /// <summary>
        /// Hiv comes last here and in Conditions, outside the alphabetical order that the other
        /// entries mostly follow.
        /// </summary>
        public const string Hiv = "HIV";
    }
}
