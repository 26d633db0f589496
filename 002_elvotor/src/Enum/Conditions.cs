/*
 * Identifier form of the same 23 conditions as ConditionTerms, in the same order, so member values
 * run from 0 for add_adhd to 22 for hiv.
 */
namespace elvotor.Enum
{
    public enum Conditions
    {
        add_adhd,
        alzheimers,
        anorexia,
        anxiety,
        arthritis,
        asthma,
        bipolar_disorder,
        cancer,
        crohns_disease,
        epilepsy,
        fibromyalgia,
        gastrointestinal_disorder,
        glaucoma,
        hypertension,
        migraines,
        multiple_sclerosis,
        muscular_dystrophy,
        pms,
        ptsd,
        phantom_limb_pain,
        spinal_cord_injury,
        tinnitus,
        hiv
    }
}
