/*
 * Comparison operators, from equality and ranges to text, regex and set membership, plus Unknown.
 */
namespace Obnevio.EmailArchive.Models
{
    public enum Operator
    {
        Equal,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        Contain,
        StartWith,
        EndWith,
        IsEmpty,
        MatchRegex,
        Between,
        IsIn,
        AnyIn,
        Unknown
    }
}
