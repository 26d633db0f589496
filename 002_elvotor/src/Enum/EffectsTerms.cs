/*
 * Holds fixed strain effect labels as string constants, so other code can refer to each label by a
 * compile-time name instead of repeating the literal. Because these are const, their values are
 * copied into calling code at compile time, so changing one means rebuilding its users.
 */
using System;

namespace elvotor.Enum
{
    public static class EffectsTerms
    {
        public const string Aroused = "Aroused";
        public const string Creative = "Creative";
        public const string Energetic = "Energetic";
        public const string Euphoric = "Euphoric";
        public const string Focused = "Focused";
        public const string Giggly = "Giggly";
        public const string Happy = "Happy";
        public const string Hungry = "Hungry";
        public const string Relaxed = "Relaxed";
        public const string Sleepy = "Sleepy";
        public const string Talkative = "Talkative";
        public const string Tingly = "Tingly";
        public const string Uplifted = "Uplifted";
        /// <summary>
        /// A second alphabetical run begins here, so the class as a whole is not sorted, and code
        /// that needs an ordered list must sort it itself.
        /// </summary>
        public const string Alert = "Alert";
        public const string Attentive = "Attentive";
        public const string Balanced = "Balanced";
        /// <summary>
        /// The identifier drops the hyphen that the value keeps, so any text matched against these
        /// must use the value, for example "Body-buzz" and not "BodyBuzz".
        /// </summary>
        public const string BodyBuzz = "Body-buzz";
        public const string Calming = "Calming";
        public const string Cerebral = "Cerebral";
        public const string ClearHeaded = "Clear-headed";
        public const string CouchLock = "Couch-lock";
        public const string Dreamy = "Dreamy";
        public const string LongLasting = "Long-lasting";
        public const string Meditative = "Meditative";
        public const string Mellow = "Mellow";
        public const string Motivated = "Motivated";
        public const string Psychedelic = "Psychedelic";
        public const string Sedative = "Sedative";
        public const string Smooth = "Smooth";
        public const string Social = "Social";
        public const string Strong = "Strong";
        public const string Trippy = "Trippy";
    }
}
