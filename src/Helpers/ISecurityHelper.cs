/*
 * Contract with one method that hands out Guid values; callers depend only on this interface.
 */
namespace Valmedex.Corelib.Helpers;

public interface ISecurityHelper
{
    Guid CreateCryptographicallySecureGuid();
}
