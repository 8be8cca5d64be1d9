using Valmedex.Corelib.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Net;

namespace Valmedex.Corelib.Abstractions;

[Route("api/v{version:apiVersion}/[Controller]")]
[ApiController]
public abstract class V3Controller:ControllerBase
{
    public V3Controller(){}

    /// <summary>
    /// Check if the request is from stock market person to prevent spam requests
    /// </summary>
    protected bool RequestIsFromStockMarket()
    {
    
        #region Block crawlers in stock exchange and allow only humans
        // Anonymous users, and users whose name does not start with "seo10", always get false. The
        // address check applies only to the others.
        if (User.Identity.IsAuthenticated == true && User.Identity.GetUserName().StartsWith("seo10") == true)
        {
            var clientIpAddress = this.Request.GetIpAddressString();
    
            // True when the address lies strictly between 203.0.113.204 and 203.0.113.209, compared as numbers.
            if (IPAddress.TryParse(clientIpAddress, out var address) && address.GetAddressBytes() is [203, 0, 113, > 204 and < 209])
            {
                return true;
            }
        
            return false;
        }
        #endregion
    
        return false;
    }
}
