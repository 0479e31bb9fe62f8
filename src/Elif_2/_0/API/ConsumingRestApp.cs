using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Text;

namespace Elif_2._0.API
{
    /// <summary>
    /// Posts a request as JSON to a service under Configuration.BASE_API and reads its reply.
    /// </summary>
    public class ConsumingRestApp<T>
    {
        /// <summary>
        /// An unreachable server, an HTTP error or an unreadable reply gives a Response with
        /// hasErrors set. The last four arguments are taken as the callers pass them and not used.
        /// </summary>
        public Response<ObservableCollection<T>> ConsumeRest(Object data, String service, Boolean arg3 = false, Object arg4 = null, Object arg5 = null, Boolean arg6 = true)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    String reply = client.UploadString(Configuration.BASE_API + service, JsonConvert.SerializeObject(data));
                    Response<ObservableCollection<T>> resp = JsonConvert.DeserializeObject<Response<ObservableCollection<T>>>(reply);
                    if (resp != null)
                        return resp;
                }
            }
            catch (Exception)
            {
            }
            return new Response<ObservableCollection<T>> { hasErrors = true };
        }
    }
}
