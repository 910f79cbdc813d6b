// Stand-in for the XML-RPC.NET client library (CookComputing.XmlRpc), which can't be had here.
// It holds only the members this project calls. A proxy made by XmlRpcProxyGen.Create sends each
// interface call as a real XML-RPC methodCall over HTTP and reads the methodResponse.
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Security;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc {

  public class XmlRpcStruct : Hashtable {}

  [AttributeUsage(AttributeTargets.Method)]
  public class XmlRpcMethodAttribute : Attribute {
    public string Method;

    public XmlRpcMethodAttribute(string method) {
      Method = method;
    }
  }

  [AttributeUsage(AttributeTargets.Interface)]
  public class XmlRpcUrlAttribute : Attribute {
    public string Uri;

    public XmlRpcUrlAttribute(string uri) {
      Uri = uri;
    }
  }

  public interface IXmlRpcProxy {}

  public class XmlRpcClientProtocol : IXmlRpcProxy {
    public bool KeepAlive = true;
    public Encoding XmlEncoding = Encoding.UTF8;
    public string Url;

    /// <summary>
    /// Called by the generated proxy methods: posts the call to Url and maps the reply onto
    /// returnType.
    /// </summary>
    protected object Invoke(string method, Type returnType, object[] args) {
      StringBuilder call = new StringBuilder("<?xml version=\"1.0\" encoding=\"" + XmlEncoding.WebName + "\"?>");
      call.Append("<methodCall><methodName>").Append(SecurityElement.Escape(method)).Append("</methodName><params>");
      foreach (object arg in args) {
        call.Append("<param>");
        WriteValue(call, arg);
        call.Append("</param>");
      }
      call.Append("</params></methodCall>");
      byte[] body = XmlEncoding.GetBytes(call.ToString());

      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
      request.Method = "POST";
      request.ContentType = "text/xml; charset=" + XmlEncoding.WebName;
      request.KeepAlive = KeepAlive;
      request.ContentLength = body.Length;
      using (System.IO.Stream s = request.GetRequestStream()) {
        s.Write(body, 0, body.Length);
      }

      XmlDocument reply = new XmlDocument();
      using (WebResponse response = request.GetResponse()) {
        reply.Load(response.GetResponseStream());
      }
      XmlNode fault = reply.SelectSingleNode("/methodResponse/fault/value");
      if (fault != null) {
        Hashtable f = (Hashtable)ReadValue(fault);
        // A fault becomes a plain Exception in this stub; XML-RPC.NET throws XmlRpcFaultException,
        // which carries FaultCode and FaultString.
        throw new Exception("XML-RPC fault " + f["faultCode"] + ": " + f["faultString"]);
      }
      return Map(ReadValue(reply.SelectSingleNode("/methodResponse/params/param/value")), returnType);
    }

    private static void WriteValue(StringBuilder sb, object v) {
      sb.Append("<value>");
      if (v is int) {
        sb.Append("<int>").Append(((int)v).ToString(CultureInfo.InvariantCulture)).Append("</int>");
      } else if (v is IDictionary) {
        sb.Append("<struct>");
        foreach (DictionaryEntry e in (IDictionary)v) {
          sb.Append("<member><name>").Append(SecurityElement.Escape(e.Key.ToString())).Append("</name>");
          WriteValue(sb, e.Value);
          sb.Append("</member>");
        }
        sb.Append("</struct>");
      } else {
        // Only int, dictionary and string values are written here, and any other type fails at the
        // string cast; the library also writes bool, double, DateTime, byte arrays and arrays.
        sb.Append("<string>").Append(SecurityElement.Escape((string)v)).Append("</string>");
      }
      sb.Append("</value>");
    }

    private static object ReadValue(XmlNode value) {
      XmlNode typed = value.SelectSingleNode("*");
      if (typed == null)
        return value.InnerText;
      switch (typed.Name) {
        case "struct":
          XmlRpcStruct s = new XmlRpcStruct();
          foreach (XmlNode m in typed.SelectNodes("member"))
            s[m["name"].InnerText] = ReadValue(m["value"]);
          return s;
        case "array":
          XmlNodeList values = typed.SelectNodes("data/value");
          object[] a = new object[values.Count];
          for (int i = 0; i < a.Length; i++)
            a[i] = ReadValue(values[i]);
          return a;
        case "int":
        case "i4":
          return int.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
        case "boolean":
          return typed.InnerText.Trim() == "1";
        case "base64":
          return Convert.FromBase64String(typed.InnerText);
        default:
          // Double and dateTime.iso8601 values come back as text in this stub; the library reads
          // them as double and DateTime.
          return typed.InnerText;
      }
    }

    /// <summary>
    /// Fits a read value to the type asked for: arrays element by element, a struct onto the
    /// public fields of the same names.
    /// </summary>
    private static object Map(object v, Type t) {
      if (v == null || t.IsInstanceOfType(v))
        return v;
      if (t.IsArray) {
        object[] from = (object[])v;
        Array a = Array.CreateInstance(t.GetElementType(), from.Length);
        for (int i = 0; i < from.Length; i++)
          a.SetValue(Map(from[i], t.GetElementType()), i);
        return a;
      }
      object o = Activator.CreateInstance(t);
      foreach (DictionaryEntry e in (Hashtable)v) {
        FieldInfo f = t.GetField((string)e.Key);
        if (f != null)
          f.SetValue(o, Map(e.Value, f.FieldType));
      }
      return o;
    }
  }

  public class XmlRpcProxyGen {

    /// <summary>
    /// Builds at run time a subclass of XmlRpcClientProtocol that implements the interface, each
    /// method calling Invoke with the name of its XmlRpcMethod attribute.
    /// </summary>
    public static object Create(Type itf) {
      AssemblyName name = new AssemblyName(itf.Name + "XmlRpcProxy");
      ModuleBuilder module = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run).DefineDynamicModule(name.Name);
      TypeBuilder tb = module.DefineType(name.Name, TypeAttributes.Public | TypeAttributes.Class, typeof(XmlRpcClientProtocol), new Type[] { itf });
      MethodInfo invoke = typeof(XmlRpcClientProtocol).GetMethod("Invoke", BindingFlags.Instance | BindingFlags.NonPublic);

      foreach (MethodInfo mi in itf.GetMethods()) {
        ParameterInfo[] ps = mi.GetParameters();
        Type[] types = Array.ConvertAll(ps, p => p.ParameterType);
        MethodBuilder mb = tb.DefineMethod(mi.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final
          | MethodAttributes.HideBySig | MethodAttributes.NewSlot, mi.ReturnType, types);
        ILGenerator il = mb.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldstr, ((XmlRpcMethodAttribute)Attribute.GetCustomAttribute(mi, typeof(XmlRpcMethodAttribute))).Method);
        il.Emit(OpCodes.Ldtoken, mi.ReturnType);
        il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
        il.Emit(OpCodes.Ldc_I4, types.Length);
        il.Emit(OpCodes.Newarr, typeof(object));
        for (int i = 0; i < types.Length; i++) {
          il.Emit(OpCodes.Dup);
          il.Emit(OpCodes.Ldc_I4, i);
          il.Emit(OpCodes.Ldarg, i + 1);
          if (types[i].IsValueType)
            il.Emit(OpCodes.Box, types[i]);
          il.Emit(OpCodes.Stelem_Ref);
        }
        il.Emit(OpCodes.Call, invoke);
        il.Emit(OpCodes.Unbox_Any, mi.ReturnType);
        il.Emit(OpCodes.Ret);
        tb.DefineMethodOverride(mb, mi);
      }

      XmlRpcClientProtocol proxy = (XmlRpcClientProtocol)Activator.CreateInstance(tb.CreateType());
      proxy.Url = ((XmlRpcUrlAttribute)Attribute.GetCustomAttribute(itf, typeof(XmlRpcUrlAttribute))).Uri;
      return proxy;
    }
  }
}
