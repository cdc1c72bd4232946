using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// The marker queued last in each round of a profile. Running it releases the round's count,
    /// so once the round's files have completed too the profile can start its next round.
    /// </summary>
    public sealed class ExecuteOneRound : ExecuteJob
    {
        private readonly ExecuteProfile _eProfile;

        public ExecuteOneRound(ExecuteProfile eProfile, Profile profile)
        {
            _eProfile = eProfile;
        }

        public override void Execute(ExecutionContext context)
        {
            _eProfile.CompleteOneJob();
        }
    }
}
