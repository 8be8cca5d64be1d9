using System.ComponentModel.DataAnnotations;
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Exceptions;
using Valmedex.Corelib.Filters;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.RateLimit.Attributes;
using Valmedex.Corelib.Security;
using Valmedex.Corelib.Utilities;
using static Valmedex.Corelib.Helpers.TempFeatureUsage;

namespace Valmedex.Corelib.Example.Controllers;

/// <summary>
/// One short action per library attribute, a paged list and a failing action.
/// </summary>
public class SampleController(PagingMetadataHelper pagingMetadataHelper) : V2Controller
{
    private static readonly IQueryable<int> Numbers = Enumerable.Range(1, 25).AsQueryable();

    [HttpGet("limited")]
    [ApiRateLimit]
    public IActionResult Limited() => Ok("limited");

    [HttpGet("throttled")]
    [RequestLimit]
    public IActionResult Throttled() => Ok("throttled");

    [HttpGet("otp")]
    [RequestLimitOtp]
    public IActionResult Otp() => Ok("otp");

    [HttpGet("internal")]
    [Internal]
    public IActionResult InternalOnly() => Ok("internal");

    [HttpGet("partner")]
    [ApiKey]
    public IActionResult Partner() => Ok("partner");

    [HttpGet("me")]
    [Authorize]
    public IActionResult Me() => Ok(User.Identity!.Name);

    [HttpGet("graph")]
    [LogFeatureUsage(LogableFeatures.VisitGraph, 1)]
    public IActionResult Graph() => Ok("graph");

    [HttpPost("contacts")]
    [ModelStateValidator]
    public IActionResult Contact(ContactRequest request) => Ok(request.Email);

    [HttpGet("numbers", Name = "GetNumbers")]
    public IActionResult GetNumbers([FromQuery] PaginationParameters parameters)
    {
        var page = PagginationHelper.CreatePagedList(Numbers, parameters.PageNumber, parameters.PageSize);
        return Ok(new { items = page, paging = pagingMetadataHelper.GetPagingMetadata(page, "GetNumbers", parameters) });
    }

    [HttpGet("fail")]
    public IActionResult Fail() =>
        throw new AppException(ApiResultStatusCode.LogicError, "Sample failure", HttpStatusCode.Conflict);
}

public class ContactRequest
{
    [Required, EmailAddress]
    public string Email { get; set; } = string.Empty;
}
