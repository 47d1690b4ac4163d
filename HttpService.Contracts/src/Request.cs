/*
 * Shared base of the request types, exposing a settable XmlDocument.
 */
using System.Xml;

namespace HttpService.Contracts
{
    public class Request
    {
        public XmlDocument Raw { get; set; }
    }
}
