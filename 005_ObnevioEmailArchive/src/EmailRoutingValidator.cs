/*
 * Answers whether an address has a stored route rule, returning its account id through the out
 * parameter, or false with a null account id.
 */
using Obnevio.EmailArchive.Store;

namespace Obnevio.EmailArchive
{
    internal class EmailRoutingValidator : IVerifyRoutingRule
    {
        private IStore _store;

        public EmailRoutingValidator(IStore store)
        {
            _store = store;
        }

        public bool Verify(string emailAddress, out string accountId)
        {
            if (_store.TryLoadRouteRule(emailAddress, out accountId))
            {
                return true;
            }
            accountId = null;
            return false;
        }
    }
}
