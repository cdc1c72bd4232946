/*
 * Checks an address against routing rules and returns the matched account id; also declares a
 * limit delegate.
 */
namespace Obnevio.EmailArchive
{
    public interface IVerifyRoutingRule
    {
        bool Verify(string address, out string accountId);
    }

    public delegate bool ExceedLimitEventHandler<TEventArgs>(object sender, TEventArgs e);
}
