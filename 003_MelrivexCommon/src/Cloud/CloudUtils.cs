/*
 * Extension method that reads a response body as UTF-8 text and deserializes it with Newtonsoft
 * into T. Every failure is rethrown as a wrapping Exception naming T's full type name.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Melrivex.Common.Cloud
{
    
    public static class CloudUtils
    {
        
        public static T ConvertWebResponse<T>(this HttpResponseMessage response)
        {
            using (var stream = response.Content.ReadAsStreamAsync().Result)
            {
                var value = new StreamReader(stream, Encoding.UTF8).ReadToEnd();

                try
                {
                    var obj = JsonConvert.DeserializeObject<T>(value);
                    // Thrown inside the try on purpose: a body of "null" is caught just below and
                    // gets the same wrapped message as a parse error.
                    if (obj == null) throw new Exception("Newtonsoft deserialization returned a null object");
                    return obj;
                }
                catch (Exception e)
                {
                    throw new Exception(
                        "Failed to deserialise web response into type of " + typeof(T).FullName + ", " 
                                                                            + e.Message, e);
                }
            }
        }

    }
}
