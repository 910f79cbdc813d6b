/*
 * Declares the LiveJournal XML-RPC methods for a proxy generated by XML-RPC.NET; each attribute
 * binds a C# method to a remote method name, and syncitems replies are mapped straight onto
 * SyncItemsResponse.
 */
using CookComputing.XmlRpc;

//LiveJournal interface
namespace lj2blogger {
  public partial interface ILiveJournal : IXmlRpcProxy {

    [XmlRpcMethod("LJ.XMLRPC.getchallenge")]
    XmlRpcStruct getchallenge();
    
    [XmlRpcMethod("LJ.XMLRPC.getevents")]
    XmlRpcStruct getevents(XmlRpcStruct request);
    
    [XmlRpcMethod("LJ.XMLRPC.syncitems")]
    SyncItemsResponse syncitems(XmlRpcStruct request); 
  
    [XmlRpcMethod("LJ.XMLRPC.getdaycounts")]
    XmlRpcStruct getdaycounts(XmlRpcStruct request);

    [XmlRpcMethod("LJ.XMLRPC.postevent")]
    XmlRpcStruct postevent(XmlRpcStruct request);
  }

}
