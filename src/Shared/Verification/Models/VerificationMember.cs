/*
 * Database entity, mapped to the table VerificationMembers, for a person attached to verification
 * work: their user id, role and contact and identity details. Both foreign keys are nullable, so a
 * member may belong to a Verification, a VerificationRequest, both or neither. The public
 * constructor sets every scalar and key but leaves the navigation properties unset.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Valmedex.Corelib.Domain;
using Valmedex.Corelib.Shared.Verification.Enums;

namespace Valmedex.Corelib.Shared.Verification.Models;

[Table("VerificationMembers")]
public class VerificationMember : Entity
{
    public long UserId { get; set; }
    public VerificationMemberRole Role { get; set; }
    public string FullName { get; set; }
    public string PhoneNumber { get; set; }
    public string Email { get; set; }
    public string Position { get; set; }
    public string NationalCode { get; set; }
    
    public long? VerificationId { get; set; }
    public Verification? Verification { get; set; }
    
    public long? VerificationRequestId { get; set; }
    public VerificationRequest? VerificationRequest { get; set; }
    
    /// <summary>
    /// The parameterless constructor is private, so application code must use the full constructor,
    /// while EF Core can still create instances when loading.
    /// </summary>
    private VerificationMember() { }

    /// <summary>
    /// Only the foreign key ids are assigned, so the navigation properties stay null until loaded
    /// or attached.
    /// </summary>
    public VerificationMember(long userId, VerificationMemberRole role, string fullName, string phoneNumber,
        string email, string position, string nationalCode,
        long? verificationId, long? verificationRequestId)
    {
        UserId = userId;
        Role = role;
        FullName = fullName;
        PhoneNumber = phoneNumber;
        Email = email;
        Position = position;
        NationalCode = nationalCode;
        VerificationId = verificationId;
        VerificationRequestId = verificationRequestId;
    }
}
