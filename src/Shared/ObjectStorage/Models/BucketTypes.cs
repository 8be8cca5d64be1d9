/*
 * Names eleven buckets with explicit byte values 0 to 10; the byte backing caps any value at 255.
 */
namespace Valmedex.Corelib.Shared.ObjectStorage.Models;

public enum BucketTypes:byte
{
    rasmioprofile=0,
    rasmiocompany=1,
    rasmioperson=2,
    rasmioproduct=3,
    rasmioip=4,
    rasmiocompanyinfo=5,
    rasmiopersoninfo=6,
    rasmionewspaper=7,
    rasmioverification=8,
    rasmiomy=9,
    valmedex=10
}
