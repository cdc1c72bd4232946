/*
 * Outcome of parsing a partial message: incomplete (0), success or failure.
 */
namespace Obnevio.EmailArchive.Store
{
    public enum EnumPartialEmailParserResult
    {
        Incomplete = 0,
        Success = 1, 
        Failed = 2
    }
}
