/*
 * Builds a node number for an ID generator from two parts: a hash of the physical addresses of all
 * network interfaces, masked to macBits bits, placed above randomBits bits drawn from a
 * cryptographic random source. The constructor computes the masks before it computes the value.
 * The value is computed once, and GetValue returns it unchanged.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace Valmedex.Corelib.Generators;

internal class NodeId
{
    private readonly int _value;

    private readonly int _macBits;
    private readonly int _randomBits;

    private readonly int _maxMacId;
    private readonly int _maxRandomId;
    private readonly int _maxNodeId;

    public NodeId(int macBits, int randomBits)
    {
        // Returns an all-ones mask of the given width; for example, 6 bits give 2^6 - 1 = 63.
        int GetMax(int bits)
        {
            return (int)(Math.Pow(2, bits) - 1);
        }

        _macBits = macBits;
        _randomBits = randomBits;

        _maxMacId = GetMax(_macBits);
        _maxRandomId = GetMax(_randomBits);
        _maxNodeId = GetMax(_macBits + _randomBits);

        _value = Get();
    }

    public int GetValue() => _value;

    private int Get()
    {
        var macId = GetMacId();
        var randomId = GetRandomId();

        // With randomBits 6, macId 42 and randomId 5 give (42 << 6) | 5 = 2693. The final mask
        // keeps the result within macBits + randomBits bits.
        return ((macId << _randomBits) | randomId) & _maxNodeId;
    }

    private int GetMacId()
    {
        return (int)(BitConverter.ToUInt32(BitConverter.GetBytes(GetMacValue().GetHashCode())) & _maxMacId);
    }

    private static string GetMacValue()
    {
        return NetworkInterface.GetAllNetworkInterfaces().Select(ni => ni.GetPhysicalAddress().ToString()).Aggregate("", (current, pmac) => current + pmac);
    }

    private int GetRandomId()
    {
        var rNumberGenerator = new RNGCryptoServiceProvider();
        var bytes = new byte[4];
        rNumberGenerator.GetBytes(bytes);
        var intVal = BitConverter.ToUInt32(bytes, 0);
        // Keeps only the top randomBits bits of the random 32-bit value; for 6 bits the shift is
        // 26.
        return (int)((intVal >> (32 - _randomBits)) & _maxRandomId);
    }
}
