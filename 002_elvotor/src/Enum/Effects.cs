/*
 * Fourteen lowercase effects, valued from 0 for anxious through 13 for uplifted.
 */
namespace elvotor.Enum
{
    public enum Effects
    {
        anxious,
        aroused,
        creative,
        energetic,
        euphoric,
        focused,
        giggly,
        happy,
        hungry,
        relaxed,
        sleepy,
        talkative,
        tingly,
        uplifted
    }
}
