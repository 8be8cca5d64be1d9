/*
 * Declares two async, cancellable calls: one returns a list of long ids for a user id, and one
 * checks a user id against a company id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Valmedex.Corelib.Shared.Verification.Contract;

public interface ICompanyAccessService
{
    Task<List<long>> GetVerifiedCompanyByUserId(long userId, CancellationToken cancellationToken);
    Task<bool> HasAccess(long userId, long companyId, CancellationToken cancellationToken);
}
