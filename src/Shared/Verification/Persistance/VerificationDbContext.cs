/*
 * EF Core context exposing verifications and verification requests. VerificationMember has no set
 * of its own here and is included through Verification.VerificationMembers.
 */
using Valmedex.Corelib.Shared.Verification.Models;
using Microsoft.EntityFrameworkCore;

namespace Valmedex.Corelib.Shared.Verification.Persistance;

public class VerificationDbContext : DbContext
{
    public VerificationDbContext(DbContextOptions<VerificationDbContext> options)
        : base(options) { }

    public DbSet<Models.Verification> Verifications { get; set; }
    
    public DbSet<VerificationRequest> VerificationRequests { get; set; }
}
