/*
 * Contract of seven read-write string properties; none is typed as a date or a number, so any
 * parsing is left to callers.
 */
namespace Valmedex.Corelib.Models;

public interface ICreation
{
    string Ezharname { get; set; }

    string ShomareSabt { get; set; }

    string TarikheSabteEzharName { get; set; }

    string NameMalekYaMalekin { get; set; }

    string NameMokhtareYaMokhtarein { get; set; }

    string TabagheBandiBeynolmelali { get; set; }

    string VaziateEtebar { get; set; }
}
