/*
 * Persisted verification that ties a title to a company, with an optional link to the request it
 * came from. Members live in a private list exposed read-only, so this class offers no way to add
 * members.
 */
using Valmedex.Corelib.Domain;

namespace Valmedex.Corelib.Shared.Verification.Models;

public class Verification : Entity
{
    public string Title { get; set; }
    public long CompanyId { get; set; }
    
    public long? VerificationRequestId { get; set; }
    public VerificationRequest? VerificationRequest { get; set; }
    
    private readonly List<VerificationMember> _verificationMembers = [];
    
    public IReadOnlyList<VerificationMember> VerificationMembers => _verificationMembers.AsReadOnly();
}
