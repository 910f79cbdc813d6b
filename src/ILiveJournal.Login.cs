/*
 * Declares an XML-RPC login call that the proxy interface sends to the endpoint URL named in its
 * attribute.
 */
using System.Xml.XPath;
using System.Net.Security;
using CookComputing.XmlRpc;
using System.Security.Cryptography.X509Certificates;

using Google.GData.Client;
using System.Security.Cryptography;

namespace lj2blogger
{
    [XmlRpcUrl("http://www.livejournal.com/interface/xmlrpc")]
    partial interface ILiveJournal
    {
        /// <summary>
        /// Request and response are untyped structs, so their field names are not checked here.
        /// </summary>
        [XmlRpcMethod("LJ.XMLRPC.login")]
        XmlRpcStruct login(XmlRpcStruct request);
    }
}
