/*
 * Names a feature and carries an integer version number for it.
 */
namespace Valmedex.Corelib.Models
{
    public class UsedFeatureDto
    {
        public string FeatureName { get; set; }
        public int Version { get; set; }
    }
}
