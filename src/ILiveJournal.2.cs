using System.Xml.XPath;
using System.Net.Security;
using CookComputing.XmlRpc;
using System.Security.Cryptography.X509Certificates;

using Google.GData.Client;
using System.Security.Cryptography;

namespace lj2blogger
{
    /// <summary>
    /// Each method sends to this one endpoint; the XML-RPC method name comes from its attribute,
    /// not the C# member name, so renaming members is harmless.
    /// </summary>
    [XmlRpcUrl("http://www.livejournal.com/interface/xmlrpc")]
    interface ILiveJournal
    {
        [XmlRpcMethod("LJ.XMLRPC.getchallenge")]
        XmlRpcStruct getchallenge();
     
        [XmlRpcMethod("LJ.XMLRPC.login")]
        XmlRpcStruct login(XmlRpcStruct lgstrut);

        [XmlRpcMethod("LJ.XMLRPC.getevents")]
        XmlRpcStruct getevents(XmlRpcStruct getevents);

        /// <summary>
        /// Unlike the others, the reply is mapped onto SyncItemsResponse, so its fields must match
        /// the reply's member names.
        /// </summary>
        [XmlRpcMethod("LJ.XMLRPC.syncitems")]
        SyncItemsResponse syncitems(XmlRpcStruct syncitems);

        [XmlRpcMethod("LJ.XMLRPC.getdaycounts")]
        XmlRpcStruct getdaycounts(XmlRpcStruct getdaycounts);

        [XmlRpcMethod("LJ.XMLRPC.postevent")]
        XmlRpcStruct postevent(XmlRpcStruct postevent);
    }
}
