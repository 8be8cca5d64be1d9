/*
 * Carries the password rules, unique-email switch, sign-in confirmation switches and lockout
 * values. PasswordRequiredLength and MaxFailedAccessAttempts are counts, and the other top-level
 * values are on/off switches.
 */
namespace Valmedex.Corelib.Settings;

public class IdentitySettings
{
    public bool PasswordRequireDigit { get; set; }
    public int PasswordRequiredLength { get; set; }
    public bool PasswordRequireNonAlphanumeric { get; set; }
    public bool PasswordRequireUppercase { get; set; }
    public bool PasswordRequireLowercase { get; set; }
    public bool UserRequireUniqueEmail { get; set; }
    public bool SignInRequireConfirmedEmail { get; set; }
    public bool SignInRequireConfirmedPhoneNumber { get; set; }
    public int MaxFailedAccessAttempts { get; set; }
    public bool LockOutAllowedForNewUsers { get; set; }
    public CookieSettings CookieSettings { get; set; }
}

/// <summary>
/// Cookie values: access-denied, login and logout paths, the cookie path, the claims issuer, and
/// HttpOnly, which keeps scripts from reading the cookie.
/// </summary>
public class CookieSettings
{
    public string AccessDeniedPath { get; set; }
    public string LoginPath { get; set; }
    public string LogoutPath { get; set; }
    public bool HttpOnly { get; set; }
    public string Path { get; set; }
    public string ClaimsIssuer { get; set; }
}
