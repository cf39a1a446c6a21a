/*
 * Envelope whose Data carries a single value, such as a URL, colour or id.
 */
namespace Melrivex.Common.Cloud.Model
{
    public class StandardResponse<T>
    {
        public T Data { get; set; }

        public StandardResponse() { }

        public StandardResponse(T data)
        {
            Data = data;
        }
    }
}
