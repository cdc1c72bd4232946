/*
 * Address arrays for the From, To, CC and Bcc fields of a distribution list.
 */
using Obnevio.DocumentServices;

namespace Obnevio.EmailArchive.Workers
{
    public interface IDistributionListParameters
    {
        string[] From { get; }
        string[] To { get; }
        string[] CC { get; }
        string[] Bcc { get; }
    }
}
