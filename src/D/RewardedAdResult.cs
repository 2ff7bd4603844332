/*
 * Outcomes of a rewarded-ad attempt: nothing shown, ask dialog shown, or ad shown.
 */
namespace Music.D
{
    public enum RewardedAdResult
    {
        NothingShown,
        AskDialogShown,
        AdShown
    }
}
