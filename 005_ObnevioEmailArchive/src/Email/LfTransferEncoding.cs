/*
 * Lists transfer encodings, with Unknown at -1 so the others start at 0. Also lists error codes
 * for parsing a header parameter's name, its numbered section, its quoted or extended value, and
 * the merging of sections.
 */
using Obnevio.EmailArchive.Email.Model;

namespace Obnevio.EmailArchive.Email
{
    public enum LfTransferEncoding
    {
        Unknown = -1,
        QuotedPrintable,
        Base64,
        SevenBit,
        EightBit,
        UUEncode
    }

    public enum EncodedWordParseErrorCode
    {
        ParameterNameNotFound,
        InvalidCharInParameterName,
        InvalidCharAfterAsterisk,
        NoneDigintCharInSection,
        InvalidCharInNormalValue,
        ClosedSingleQuoteNotFound,
        ClosedDoubleQuoteNotFound,
        CharExistedAfterClosedDoubleQuote,
        InvalidCharInExtendedValue,
        ParameterNotCompleted,
        LeadingZerosInSection,
        SectionMergeFailed
    }
}
