/*
 * Contract of nine read-write string properties. ShomareSabt, TarikheSabteEzharName and
 * NameMalekYaMalekin match ICreation's names and types, while ShomareEzharName differs from
 * ICreation's Ezharname.
 */
namespace Valmedex.Corelib.Models;

public interface IIndustry
{
    string ShomareEzharName { get; set; }

    string ShomareSabt { get; set; }

    string TarikheSabteEzharName { get; set; }

    string NameMalekYaMalekin { get; set; }

    string NameTarahYaTarahan { get; set; }

    string TabagheYaTabaghateBeynolmelali { get; set; }

    string Link_Tasvir { get; set; }

    string EtelaateMarbotBeTasvir { get; set; }

    string Onvan { get; set; }
}
