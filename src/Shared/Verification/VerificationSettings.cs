/*
 * Configuration bound from the VerificationSettings section.
 */
namespace Valmedex.Corelib.Shared.Verification
{
    public class VerificationSettings
    {
        public string ConnectionString { get; set; }
    }
}
