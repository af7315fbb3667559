/*
 * Declares the WCF web contract that the service exposes: eighteen operations, each answering an
 * HTTP POST at a path equal to its own name, taking one string and returning one string. Every
 * operation has the same shape. A request body is a JSON object with one member, requestData,
 * whose value is a string, and the response is the returned string written as a JSON string.
 * Program hosts Service1, which implements this interface, with WebServiceHost, and the WebInvoke
 * attributes take effect only under that web host. Service1.convertJsonStringToDataSet reads
 * requestData text made of tables, each an array of row objects.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace SynoLia
{
    /// <summary>
    /// Only members that carry OperationContract become endpoints. A method added to the interface
    /// without it is not exposed, though Service1 must still implement it to compile.
    /// </summary>
    [ServiceContract]
    public interface IService1
    {
        /// <summary>
        /// With WrappedRequest the parameter name is the JSON member name, so a body of
        /// {"requestData":"{\"Table\":[{\"Id\":1}]}"} passes the inner text as requestData.
        /// Renaming the parameter changes what every client must send; the response is not wrapped.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "VisitDetail_Save_4_APP")]
        string VisitDetail_Save_4_APP(string requestData);

        /// <summary>
        /// The UriTemplate is relative to the host's base address, so this operation answers at the
        /// base address followed by /Employee_Travel_With_Parent. A GET to the same path is refused
        /// because only POST is bound.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Employee_Travel_With_Parent")]
        string Employee_Travel_With_Parent(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Scheme_Get_Details_By_Value")]
        string Scheme_Get_Details_By_Value(string requestData);

        /// <summary>
        /// This path is matched as its own literal, not as a longer form of
        /// Scheme_Get_Details_By_Value, so the two operations never catch each other's requests.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Scheme_Get_Details_By_Value_Probability")]
        string Scheme_Get_Details_By_Value_Probability(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Order_Placed_Via_APP")]
        string Order_Placed_Via_APP(string requestData);

        /// <summary>
        /// The returned string is serialized as a JSON string literal, so JSON text built by the
        /// method reaches the client quoted and escaped, for example "{\"Result\":1}", and the
        /// client must parse it twice.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BusinessPartner_Save_Via_App")]
        string BusinessPartner_Save_Via_App(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BusinessPartner_Get_List")]
        string BusinessPartner_Get_List(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BusinessPartner_Get_List_All")]
        string BusinessPartner_Get_List_All(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BusinessPartner_Get_List_By_BusinessPartnerId")]
        string BusinessPartner_Get_List_By_BusinessPartnerId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BusinessPartner_Delete_By_BusinessPartnerId")]
        string BusinessPartner_Delete_By_BusinessPartnerId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Employee_Asset_Policy_Agreement_Commit")]
        string Employee_Asset_Policy_Agreement_Commit(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Employee_List_Get_By_ParentEmployeeId")]
        string Employee_List_Get_By_ParentEmployeeId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Employee_Direct_Order_Placed_Via_APP_4_BPartner")]
        string Employee_Direct_Order_Placed_Via_APP_4_BPartner(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BP_Master_ProductDetail_By_ProductId")]
        string BP_Master_ProductDetail_By_ProductId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id")]
        string BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BP_Stockist_Get")]
        string BP_Stockist_Get(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BP_Scheme_Get_Details_By_Value")]
        string BP_Scheme_Get_Details_By_Value(string requestData);

        /// <summary>
        /// Each pair of UriTemplate and method must be unique across the contract; WCF rejects a
        /// new operation that repeats one when the host opens.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "BP_Scheme_List")]
        string BP_Scheme_List(string requestData);
    }
}
