namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// A unit of work that a scheduler worker takes from a job provider and runs with its own
    /// execution context.
    /// </summary>
    public abstract class ExecuteJob
    {
        public abstract void Execute(ExecutionContext context);
    }
}
