using Valmedex.Corelib.Shared.Verification.Contract;
using Valmedex.Corelib.Shared.Verification.Persistance;
using Microsoft.EntityFrameworkCore;

namespace Valmedex.Corelib.Shared.Verification.Service;

/// <summary>
/// Answers which companies a user may act for, based only on verification membership records.
/// </summary>
public class CompanyAccessService : ICompanyAccessService
{
    private readonly VerificationDbContext _verificationDbContext;
    
    public CompanyAccessService(VerificationDbContext verificationDbContext)
    {
        _verificationDbContext = verificationDbContext;
    }
    
    /// <summary>
    /// Returns the list of CompanyIds the user is a member of in the Verification context.
    /// </summary>
    public async Task<List<long>> GetVerifiedCompanyByUserId(long userId, CancellationToken cancellationToken)
    {
        // A user with several verifications for the same company yields that company once because
        // of Distinct; a user with no membership gets an empty list.
        return await _verificationDbContext.Verifications
            .Include(x => x.VerificationMembers)
            .Where(x => x.VerificationMembers.Any(vm => vm.UserId == userId))
            .Select(x => x.CompanyId)
            .Distinct()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Checks if the user is a member of a given company in the Verification context.
    /// </summary>
    public async Task<bool> HasAccess(long userId, long companyId, CancellationToken cancellationToken)
    {
        return await _verificationDbContext.Verifications
            .Include(x => x.VerificationMembers)
            .AnyAsync(x => x.CompanyId == companyId && x.VerificationMembers.Any(vm => vm.UserId == userId), cancellationToken);
    }
}
