/*
 * Lists the version generation modes that the factory turns into generator classes.
 */
namespace AutoVersion.Task
{
    public enum VersionGenerationMode
    {
        LastCommitTimePatch,
        CurrentTimePatch,
        CommitsCountPatch,
        LastCommitTimeFullVersion,
        CurrentTimeTimeFullVersion
    }
}
