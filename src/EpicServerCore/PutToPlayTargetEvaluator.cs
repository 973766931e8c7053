/*
 * Scores put-into-play targets exactly as RecoverTargetEvaluator does, with nothing overridden.
 */
namespace EpicServerCore
{
    public class PutToPlayTargetEvaluator : RecoverTargetEvaluator
    {
    }
}
