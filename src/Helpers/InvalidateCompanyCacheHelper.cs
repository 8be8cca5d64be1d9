/*
 * Extension helpers on HttpClient for dropping cached person and company data. The Queue methods
 * never use the client. Each appends one id per line, ended by CRLF, to a text file at a relative
 * path, so it lands in the process's current working directory. The Invalidate methods send GET
 * requests with a fixed User-Agent header. Every method catches all exceptions and returns false
 * instead of throwing.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.Net.Http.Headers;
using System.Text.Json;
using System.IO;

namespace Valmedex.Corelib.Helpers
{
    public static class InvalidateCompanyCacheHelper
    {
                public static bool QueueUpdateCompanySearch(this HttpClient client, long companyId) 
        {
            // Ids below 1000 are skipped but still reported as success. For example, 999 returns
            // true and nothing is written.
            if(companyId < 1000)
                return true;

            try{        
                // AppendAllText creates the file if it is missing. Any IO error falls into the
                // empty catch and the method returns false.
                File.AppendAllText("UpdateCompanySearch.txt", companyId + "\r\n");                
                return true;
            }
            catch {                
            }
            return false;
        }

        public static bool QueueInvalidateCompanyData(this HttpClient client, long companyId) 
        {
            if(companyId < 1000)
                return true;

            try{        
                File.AppendAllText("CompanyCacheInvalidate.txt", companyId + "\r\n");
                return true;
            } catch {}
            return false;
        }
        /// <summary>
        /// Unlike the other helpers, this method has no check for ids below 1000. The whole array
        /// is serialized as a JSON body on a GET request.
        /// </summary>
        public static bool InvalidateCompaniesData(this HttpClient client, long[] companiesIds)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, $"https://api.example/api/v2/Companies/DeleteCompaniesCache")
                {
                    Content = new StringContent(JsonSerializer.Serialize(companiesIds), Encoding.UTF8, "application/json"),
                    Headers =          
                        {                
                            { HeaderNames.UserAgent, "DataConsistency" } ,
                        }
                };

                // Send is the synchronous HttpClient call, so the caller's thread waits for the
                // response.
                var response = client.Send(request);
                // Only 200 counts as success. Any other status, including 204, returns false.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }        
        public static bool InvalidatePersonData(this HttpClient client, long personId)
        {
            if(personId < 1000)
                return true;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, $"https://api.example/api/v2/Person/DeletePersonCache?personId={personId}")
                {
                    Headers =          
                        {                
                            { HeaderNames.UserAgent, "DataConsistency" } ,
                        }
                };

                var response = client.Send(request);
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }        
        public static bool QueueInvalidatePersonData(this HttpClient client, long personId)
        {
            if(personId < 1000)
                return true;
            try{        
                File.AppendAllText("PersonCacheInvalidate.txt", personId + "\r\n");                
                return true;
            } catch {
                return false;
            }
        }
    }
}
