/*
 * Request signing modes; None is 0 and therefore the default.
 */
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Web.WebService
{
    public enum SignRequestType
    {
        None = 0,
        OAuth10a = 1,
        OAuth20 = 2,
    }
}
