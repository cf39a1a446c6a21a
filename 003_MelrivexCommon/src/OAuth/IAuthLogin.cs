/*
 * Internal WCF service contract. GetAuthCode takes a url with start and end strings, and GetValues
 * takes array forms of those strings and returns an array. Both accept an optional username, and
 * Ping returns a bool.
 */
using System.ServiceModel;

namespace Melrivex.Common.OAuth
{
    [ServiceContract]
    internal interface IAuthLogin
    {
        [OperationContract]
        string GetAuthCode(string url, string startString, string endString, string username = "");

        [OperationContract]
        string[] GetValues(string url, string[] startStrings, string[] endStrings, string username = "");        

        [OperationContract]
        bool Ping();
    }
}
