using Valmedex.Corelib.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using Valmedex.Corelib.Filters;

namespace Valmedex.Corelib.Abstractions;
    /// <summary>
    /// ApiResultFilter wraps this controller's action results in the common response shape.
    /// </summary>
    [Route("api/v{version:apiVersion}/[Controller]")]
    [ApiResultFilter]
    [ApiController]
    public abstract class V2Controller:ControllerBase
    {
        public V2Controller(){}

    /// <summary>
    /// Check if the request is from stock market person to prevent spam requests
    /// </summary>
    protected bool RequestIsFromStockMarket()
        {
            #region Block crawlers in stock exchange and allow only humans
            // Anonymous users, and users whose name does not start with "seo10", always get false.
            // Only the others reach the address check.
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
