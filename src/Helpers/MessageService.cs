/*
 * Async job methods that take recipient emails, and for campaigns matching id arrays.
 */
using System;
using Hangfire;
using System.Threading.Tasks;

namespace Valmedex.Corelib.Helpers
{
    public class MessageService
    {
        public MessageService()
        {            
        }

        /// <summary>
        /// Hangfire's Queue attribute places jobs created from this method on the "host" queue, so
        /// only servers that process that queue run them.
        /// </summary>
        [Queue("host")]
        public async Task PayCheckEmail(string email, bool isEligibleToReceiveEmail)
        {            
            var previousDay = DateTime.Now.AddDays(-1);                       
            if (isEligibleToReceiveEmail)
            {
                if (email.Contains("@"))
                {
                }
            }
        }
        [Queue("host")]
        public async Task CampaignEmailForPremium(string[] ids, string[] emails)
        {
        }        
        [Queue("host")]
        public async Task CampaignEmailForFinishedPremium(string[] ids, string[] emails)
        {
        }
    }
}
