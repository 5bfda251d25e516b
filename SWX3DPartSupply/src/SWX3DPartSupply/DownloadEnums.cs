/*
 * Declares three enumerations whose members carry explicit integer values, each enumeration
 * numbered contiguously from zero.
 */
namespace SWX3DPartSupply
{
    public enum CommandMode
    {
        eDownloadOnly = 0,
        eOpen = 1,
        eInsert = 2,
        eReplace = 3,
        eLocalOperation = 4,
    }

    public enum DownloadErrorInfo
    {
        eServerUnreachable = 0,
        eServerError = 1,
        eBadDownloadUrl = 2,
        eUnableToCreateOutFile = 3,
        eBadCookie = 4,
        /// <summary>
        /// eNoErrorInformation is 5 and eBadDownloadFileUrl follows at 6, so values do not follow
        /// any grouping by meaning.
        /// </summary>
        eNoErrorInformation = 5,
        eBadDownloadFileUrl = 6,
    }

    public enum DownloadStatus
    {
        eSuccess = 0,
        eCancelled = 1,
        eError = 2,
    }
}
