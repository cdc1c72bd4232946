/*
 * Supplies a value for a token type through an out parameter, with a bool result.
 */
namespace Obnevio.EmailArchive.Token
{
    public interface IEATokenSubstituteContext
    {
        bool GetEATokenValue(EATokenType type, out object value);
    }
}
