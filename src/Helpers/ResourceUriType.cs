/*
 * Picks a paging direction: PreviousPage is 0 and NextPage is 1.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Helpers;

public enum ResourceUriType
{
    PreviousPage,
    NextPage
}
