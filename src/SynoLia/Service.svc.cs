/*
 * Three service methods take a JSON request string, turn it into a DataSet through
 * convertJsonStringToDataSet, and answer with a JSON array of dictionaries. Each method reads
 * EmployeeId and SessionId from the first row of the first table. It then fetches a '|'-separated
 * value by EmployeeId from Login_Get_By_EmployeeId_4_App_Authentication and passes the first two
 * parts to Generate_N_Validate_Session. It goes on only when that result equals the SessionId that
 * was sent. After that check, one method records an asset policy agreement and mails the policy,
 * one lists the employees under a parent employee, and one saves an order with its lines and mails
 * the order details. Any exception becomes an entry with Status "error" and the exception message
 * as StatusMsg, except that the order method keeps a success entry it has already built.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Configuration;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
		/// <summary>
		/// After the session check, builds an HTML table from the employee's details, the assets
		/// assigned to the employee and fixed policy text. It then sets AssetPolicyAgree to 1
		/// through Asset_Policy_Agree and mails the table to the employee, with the parent
		/// addresses and a fixed address in the CC position. On success it returns exactly
		/// [{"Status":"success","StatusMsg":"success"}].
		/// </summary>
		public string Employee_Asset_Policy_Agreement_Commit(string requestData)
        {
            #region Declarations
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Holds only the single status entry, so both the success answer and the error answer
            // are arrays with one dictionary.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            #endregion
            try
            {
                #region Fetching Params
                // Only the first table of the parsed request is read here. When that table has no
                // rows, the final else throws with requestData itself as the message, so the error
                // entry echoes the raw input back.
                DataSet dsJson = convertJsonStringToDataSet(requestData);
                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    string EmployeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    #endregion
                    #region Validating Session
                    string[] parameters = { "@EmployeeId" };
                    object[] values = { EmployeeId };
                    List<SqlParameter> sqlParams = new List<SqlParameter>();
                    sqlParams = SqlHelper.Set_SQL_Parameters(parameters, values);
                    // A null scalar skips the session comparison and ends in the "Invalid
                    // SessionId or EmployeeId." error entry.
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
                    if (objRes != null)
                    {
                        // The scalar is split on '|' and parts 0 and 1 feed
                        // Generate_N_Validate_Session. A value with no '|' yields one part, and
                        // reading index 1 throws IndexOutOfRangeException, which the catch reports
                        // as an error entry.
                        string[] arrLoginKeys = Convert.ToString(objRes).Split('|');
                        string newSessionId = Generate_N_Validate_Session(arrLoginKeys[0], arrLoginKeys[1]);
                        #endregion
                        // This is an ordinal, case-sensitive comparison, so a SessionId differing
                        // only in letter case is rejected.
                        if (newSessionId == SessionId)
                        {
                            #region Variables Declaration
                            // The same sqlParams built for the session check is passed again here
                            // and to AssetDeviceMaster_Get_By_EmployeeId, so both procedures
                            // receive the one @EmployeeId parameter.
                            DataSet dsEmp = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get", sqlParams.ToArray());
                            string HQDesc = "";
                            StringBuilder stringBuilder = new StringBuilder();
                            StringBuilder stringBuilder2 = new StringBuilder();
                            if (dsEmp.Tables[0].Rows.Count > 0)
                            {
                                // Every employee row appends its own six-row block, so several
                                // rows produce repeated blocks in row order.
                                foreach (DataRow drHq in dsEmp.Tables[0].Rows)
                                {
                                    HQDesc = (drHq["HQName"] == System.DBNull.Value ? "" : drHq["HQName"]) + " - " + (drHq["HQCode"] == System.DBNull.Value ? "" : drHq["HQCode"]);
                                    stringBuilder.Append("<tr><td colspan=\"2\"><b>Employee / User Details</b></td></tr>");
                                    // A DBNull name part concatenates as an empty string, so an
                                    // employee with no names shows only the two spaces.
                                    stringBuilder.Append("<tr><td>Emp Name</td><td>" + Convert.ToString(drHq["FirstName"] + "  " +drHq["LastName"]) + "</td></tr>");
                                    stringBuilder.Append("<tr><td>Emp code</td><td>" + Convert.ToString(drHq["EmployeeCode"]) + "</td></tr>");
                                    stringBuilder.Append("<tr><td>Designation</td><td>" + Convert.ToString(drHq["DesignationName"]) + "</td></tr>");
                                    stringBuilder.Append("<tr><td>Department</td><td>" + Convert.ToString(drHq["DepartmentName"]) + "</td></tr>");
                                    stringBuilder.Append("<tr><td>Email Id</td><td>" + Convert.ToString(drHq["OfficialEmailId"]) + "</td></tr>");
                                    // Convert.ToString turns DBNull into "", so when both HQ
                                    // columns are null the cell shows just " - ".
                                    stringBuilder.Append("<tr><td>HQ Desc</td><td>" + Convert.ToString(drHq["HQName"]) + " - " + Convert.ToString(drHq["HQCode"]) + "</td></tr>");
                                }
                            }
                            // Each asset row adds eight table rows. With no assets, stringBuilder2
                            // stays empty and the mail carries no asset rows at all. A missing
                            // column throws before the agreement is saved, so nothing is recorded
                            // for that request.
                            DataSet dsAssets = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "AssetDeviceMaster_Get_By_EmployeeId", sqlParams.ToArray());
                            if (dsAssets.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow drasset in dsAssets.Tables[0].Rows)
                                {
                                    stringBuilder2.Append("<tr><td>Asset Information</td><td>" + drasset["DeviceName"].ToString() + "</td></tr>");
                                    stringBuilder2.Append("<tr><td>Asset Name</td><td>" + drasset["DeviceName"].ToString() + "</td></tr>");
                                    stringBuilder2.Append("<tr><td>Device ID</td><td>" + drasset["DeviceId"].ToString() + "</td></tr>");
                                    stringBuilder2.Append("<tr><td>Serial No</td><td>" + drasset["SerialNo"].ToString() + "</td></tr>");
                                    stringBuilder2.Append("<tr><td>IMEI No</td><td>" + drasset["IMEINO"].ToString() + "</td></tr>");
                                    stringBuilder2.Append("<tr><td>MAC ID</td><td>" + drasset["MACID"].ToString() + "</td></tr>");
                                    stringBuilder2.Append("<tr><td>Model</td><td>" + drasset["Model"].ToString() + "</td></tr>");
                                    stringBuilder2.Append("<tr><td>Part No</td><td>" + drasset["PartNo"].ToString() + "</td></tr>");
                                }
                            }
                            #endregion

                            // Heading row that spans both columns, drawn as white text on a black
                            // background.
                            string Details = "<tr><td style=\"background:#000;color:#fff;text-align:center;\" colspan=\"2\">NORLAVEL ASSET POLICY</td></tr>";

                            #region Variables Declaration
                            // Fixed policy text and declaration text. Any wording change to the
                            // mailed policy is made only in these Append calls.
                            StringBuilder strBuilder = new StringBuilder();
                            strBuilder.Append("<tr><td colspan=\"2\"><h4>OBJECTIVE</h4><td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\">The purpose of this policy is to guide all employees, on the use and care of Company assets provided to employees to discharge their official duties<td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\"><h4>SCOPE</h4><td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\">This policy is applicable to all employees of NORLAVEL Pharmaceuticals Pvt. Ltd. as well as its subsidiary companies. <td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\"><h4>Guidelines</h4><td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\">This policy is applicable to all employees of NORLAVEL Pharmaceuticals Pvt. Ltd. as well as its subsidiary companies. <td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\"><ul><li>All Company provided physical assets such as laptops, pen drives, Tabs, dongles are provided to discharge official duties only.Unauthorized and unreasonable use shall be deemed be a violation and shall be dealt with accordingly.</li>");
                            strBuilder.Append("<li>Every employee is individually responsible and accountable for the care and upkeep of the assets allocated to him/her. </li>");
                            strBuilder.Append("<li>Employees are not allowed to lend Company provided assets to anyone. </li>");
                            strBuilder.Append("<li>All Employees provided with Company assets shall be required to sign undertaking and declaration of acceptance (Attached Annexure-A) on the care & guidelines to be adhered to in handling the asset.</li>");
                            strBuilder.Append("<li>When the Employee is on long leave due to sickness or other reason due to which the employee may not be able to discharge his duties, the reporting manager needs to take a call on whether to continue providing the asset to the Employee or withdraw it temporarily till such time the Employee reports back on duty. </li>");
                            strBuilder.Append("<li>Employee separating from the Company needs to handover the asset to the reporting manager immediately, unless advised on the contrary by the company. </li>");
                            strBuilder.Append("<li>The responsibility of reimbursing the damages on account of loss or damage due to negligence to the Company provided asset shall be the responsibility of the employee. The same shall be recovered from the Employee’s salary at the replacement value as mentioned in the Company book of accounts. </li>");
                            strBuilder.Append("<li>Employees are advised not to undertake repair of a Company provided asset damaged by them. Instead, they are required to bring it to the attention of the Company who will undertake the asset repair from an authorized dealer.</li></ul><td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\"><h4>Restrictive Clauses</h4><td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\"><ul><li>In all matters pertaining to this policy rests exclusively with the discretion and decision of the Company is final and binding.");
                            strBuilder.Append("<li>Any exceptions to the above would be at the sole discretion of Management. </li>");
                            strBuilder.Append("<li>The Company reserves the right to change this policy to meet the changing needs of its business. </li></li></ul></td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\"><h4>ANNEXURE - A </h4></td></tr>");
                            strBuilder.Append("<tr><td colspan=\"2\"><h3>COMPANY ASSET DECLARATION</h3></td></tr>");
                            StringBuilder strBuilder2 = new StringBuilder();
                            strBuilder2.Append("<tr><td colspan=\"2\"><p>I hereby agree to read the care and guidelines of the asset being provided to me for discharging my official work.</p></td></tr>");
                            strBuilder2.Append("<tr><td colspan=\"2\"><p>In the event, that I lose or damage the asset provided to me, due to negligence, I authorize the Company to recover the same from any amount that may be due to me. In absence of any amount payable to me, I agree to pay the entire amount as mentioned in the books of accounts required to purchase or repair the Asset.</p></td></tr>");
                            #endregion
                            // The final order is heading, policy text, asset rows, a single space,
                            // employee details and then the declaration. strBuilder2 is joined
                            // through string concatenation, which calls its ToString.
                            string TableContents = "<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">" + Details+ strBuilder.ToString() + stringBuilder2.ToString() + " " + stringBuilder.ToString() + strBuilder2 + "</table>";
                            #region Update
                            string[] parameters2 = { "@EmployeeId", "@AssetPolicyAgree" };
                            // The agreement flag is sent as the integer 1.
                            object[] values2 = { EmployeeId, 1 };
                            sqlParams = new List<SqlParameter>();
                            sqlParams = SqlHelper.Set_SQL_Parameters(parameters2, values2);
                            // The agreement is stored before the mail block runs. If the mail
                            // lookups or sending throw, the flag stays saved, but the answer is an
                            // error entry because the success entry is built only after the mail.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Asset_Policy_Agree", sqlParams.ToArray());
                            #endregion
                            #region Sending Info Mail
                            // This overload passes EmployeeId as a positional value list rather
                            // than named SqlParameters, unlike the calls above.
                            string EmpMailId = Convert.ToString(SqlHelper.ExecuteScalar(connString, "Employee_Email_Get_by_EmployeeId", new object[] { EmployeeId }));           
                            object ParentEmail = Convert.ToString(SqlHelper.ExecuteScalar(connString, "EmployeeMaster_Get_ParentEmailId", new object[] { EmployeeId }));
                            string parentmails = ParentEmail.ToString();
                            // A blank or whitespace-only result leaves only the fixed address.
                            // Otherwise the fixed address is appended after ';', so "x@y" becomes
                            // "x@y;" followed by the fixed address.
                            parentmails = parentmails.Trim() == "" ? "asset.admin@company.example":parentmails + ";asset.admin@company.example";
                            // With no employee address, no mail is sent and the method still
                            // returns success.
                            if (!string.IsNullOrEmpty(EmpMailId))
                            {
                                string EmailBody = Helper.Email_Standard_Template(TableContents);
                                // The sender address is read from the SMTP_FromEmail app setting,
                                // and the subject is a fixed string.
                                Helper.Send_Email_Custom_Sender(EmpMailId, EmailBody, "Bradeto Health Asset Policy Agreement", "", parentmails, ConfigurationManager.AppSettings["SMTP_FromEmail"]);                               
                            }
                       
                            #endregion

                            row = new Dictionary<string, object>();
                            row.Add("Status", "success");
                            row.Add("StatusMsg", "success");
                            rows.Add(row);
                            responseData = serializer.Serialize(rows);
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // The raw request is used as the error message, so the caller sees its own
                    // input in StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The success entry is added only at the very end of the try, so on any failure
                // this error entry is the only one in the array.
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                rows.Add(row);
                responseData = serializer.Serialize(rows);
            }
            return responseData;
        }
		
		public string Employee_List_Get_By_ParentEmployeeId(string requestData)
        {
            #region Declarations
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> CustomArray = new List<Dictionary<string, object>>();
            #endregion
            try
            {
                #region Fetching Params
                DataSet dsJson = convertJsonStringToDataSet(requestData);
                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    // Each required column must be present in the request or the call fails with
                    // its own message. DeviceID is checked for presence but its value is not read
                    // afterwards.
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    string EmployeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    #endregion
                    #region Validating Session
                    string[] parameters = { "@EmployeeId" };
                    object[] values = { EmployeeId };
                    List<SqlParameter> sqlParams = new List<SqlParameter>();
                    sqlParams = SqlHelper.Set_SQL_Parameters(parameters, values);
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
                    if (objRes != null)
                    {
                        string[] arrLoginKeys = Convert.ToString(objRes).Split('|');
                        string newSessionId = Generate_N_Validate_Session(arrLoginKeys[0], arrLoginKeys[1]);
                        #endregion
                        if (newSessionId == SessionId)
                        {

                            #region Get Employees SP
                            #region Params
                            // The caller's EmployeeId is reused as the parent key, so the list
                            // holds the employees whose parent is the caller.
                            string[] parameters2 = { "@ParentEmployeeId" };
                            object[] values2 = { EmployeeId };
                            sqlParams = new List<SqlParameter>();
                            sqlParams = SqlHelper.Set_SQL_Parameters(parameters2, values2);
                            #endregion
                            DataSet dsEmp = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get_By_ParentEployeeID", sqlParams.ToArray());
                            // Checking Tables.Count first means an empty DataSet gives "No Records
                            // Found." instead of an index exception.
                            if (dsEmp.Tables.Count > 0 && dsEmp.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsEmp.Tables[0].Rows)
                                {
                                    row = new Dictionary<string, object>();
                                    foreach (DataColumn col in dsEmp.Tables[0].Columns)
                                    {
                                        // Convert.ToString turns DBNull into "" and formats
                                        // numbers and dates with the current culture, so every
                                        // value reaches JSON as a string.
                                        row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                    }
                                    rows.Add(row);
                                }
                                #region Status
                                Dictionary<string, object> row3 = new Dictionary<string, object>();
                                // Here rows holds the employee dictionaries rather than status
                                // entries, nested under the responseData key.
                                row3.Add("responseData", rows);
                                row3.Add("Status", "success");
                                CustomArray.Add(row3);
                                responseData = serializer.Serialize(CustomArray);
                                responseData = responseData.Replace(@"\u0026", "&");
                                #endregion
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                            #endregion



                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                rows.Add(row);
                responseData = serializer.Serialize(rows);
            }
            return responseData.Replace(@"u0026", "&");
        }
		
		/// <summary>
		/// Checks the required header and product columns, validates the session and then parses
		/// the ids, stockist and amount. It calls Order_Read_Lines with the product and scheme
		/// tables, then takes an order number and saves the header inside the OrderNoLock lock.
		/// Product lines and scheme lines are then saved one call at a time, and the success entry
		/// is built before the mail is sent, so a mail failure only extends that entry's message.
		/// </summary>
		public string Employee_Direct_Order_Placed_Via_APP_4_BPartner(string requestData)
        {
            #region Declarations
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            string OrderNumber = "";
            #endregion
            try
            {
                #region Fetching Params
                DataSet dsJson = convertJsonStringToDataSet(requestData);
                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];
                    // The named-table indexer returns null when ProductDetails is absent, and the
                    // null check below turns that case into "ProductId Missing in Product
                    // Details".
                    DataTable dtProduct = dsJson.Tables["ProductDetails"];
                    // SchemeDetails is optional; null here means no scheme lines are saved.
                    DataTable dtOffers = dsJson.Tables.Contains("SchemeDetails") ? dsJson.Tables["SchemeDetails"] : null;
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtJson.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtJson.Columns.Contains("StockistId")) { throw new Exception("StockistId Missing"); }
                    if (!dtJson.Columns.Contains("TotalAmount")) { throw new Exception("TotalAmount Missing"); }
                    if (!dtJson.Columns.Contains("Remark")) { throw new Exception("Remark Missing"); }
                    // Only the ProductId column is verified. Qty is read later, and a missing Qty
                    // column throws inside the line loop after the header has already been saved.
                    if (dtProduct == null || !dtProduct.Columns.Contains("ProductId")) { throw new Exception("ProductId Missing in Product Details"); }
                    string PartnerId = Convert.ToString(dtJson.Rows[0]["BusinessPartnerId"]);
                    string EmployeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    #endregion
                    #region Validating Session
                    string[] parameters4 = { "@EmployeeId" };
                    object[] values4 = { EmployeeId };
                    List<SqlParameter> sqlParams = new List<SqlParameter>();
                    sqlParams = SqlHelper.Set_SQL_Parameters(parameters4, values4);
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
                    if (objRes != null)
                    {
                        string[] arrLoginKeys = Convert.ToString(objRes).Split('|');
                        string newSessionId = Generate_N_Validate_Session(arrLoginKeys[0], arrLoginKeys[1]);
                        #endregion
                        if (newSessionId == SessionId)
                        {
                            #region Direct_Order
                            // A non-numeric or empty EmployeeId or BusinessPartnerId throws
                            // FormatException here, before anything is saved.
                            long userId = Convert.ToInt64(EmployeeId);
                            long partnerId = Convert.ToInt64(PartnerId);
                            // An empty StockistId becomes 0, so "" gives 0 and "15" gives 15.
                            long Stockist = Convert.ToString(dtJson.Rows[0]["StockistId"]) == "" ? 0 : Convert.ToInt64(dtJson.Rows[0]["StockistId"]);
                            // An empty TotalAmount becomes 0, and any other text is parsed with
                            // the current culture's number format.
                            double TotalAmount = Convert.ToString(dtJson.Rows[0]["TotalAmount"]) == "" ? 0 : Convert.ToDouble(dtJson.Rows[0]["TotalAmount"]);
                            string Remark = Convert.ToString(dtJson.Rows[0]["Remark"]);
                            if (partnerId > 0)
                            {
                                bool OredrViaEmployee = true;
                                // This call comes before the order number is taken and the header
                                // is saved, so an exception it throws leaves nothing stored.
                                Order_Read_Lines(dtProduct, dtOffers);
                                long OrderId;
                                // One order at a time takes the next number and saves its header under it
                                lock (OrderNoLock)
                                {
                                    // The number is kept in the outer OrderNumber variable so the
                                    // success message and the mail subject can still use it after
                                    // the lock ends.
                                    OrderNumber = Order_Get_New_OrderNo();
                                    #region Params
                                    string[] parameters = { "@OrderNo", "@StockistId", "@TotalAmount", "@Remark", "@OrderViaEmployee", "@BusinessPartnerId", "@EmployeeId" };
                                    object[] values = { OrderNumber, Stockist, TotalAmount, Remark, OredrViaEmployee, partnerId, userId };
                                    sqlParams = new List<SqlParameter>();
                                    sqlParams = SqlHelper.Set_SQL_Parameters(parameters, values);
                                    #endregion

                                    // A null scalar converts to 0 and leads to the "Order has not
                                    // been saved." error entry below.
                                    OrderId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Order_Save_Via_App_By_BusinessPartner", sqlParams.ToArray()));
                                }
                                #region Order_Products
                                if (OrderId > 0)
                                {
                                    // Each line is saved by its own call. If one call throws, the
                                    // header and the earlier lines remain saved and the catch
                                    // returns an error entry, because no success entry exists yet.
                                    foreach (DataRow dr in dtProduct.Rows)
                                    {
                                        long ProductId = Convert.ToInt64(dr["ProductId"]);
                                        // Convert.ToInt16 limits Qty to -32768..32767, so a Qty of
                                        // 40000 throws OverflowException.
                                        int Qty = Convert.ToInt16(dr["Qty"]);
                                        // The amount comes from the database for each product, not
                                        // from the request. The lookup runs even for a ProductId
                                        // of 0, but that line is then skipped and not saved.
                                        double Amount = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", new object[] { ProductId }));
                                        if (ProductId > 0)
                                        {
                                            #region Products Params
                                            string[] parameters3 = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId" };
                                            // Plain product lines are saved with SchemeOpted false
                                            // and with both VoucherId and SchemeId set to 0.
                                            object[] values3 = { OrderId, ProductId, Qty, Amount, false, 0, 0 };
                                            sqlParams = new List<SqlParameter>();
                                            sqlParams = SqlHelper.Set_SQL_Parameters(parameters3, values3);
                                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", sqlParams.ToArray());
                                            #endregion
                                        }
                                    }
                                    // Scheme rows become extra order lines with Qty fixed at 1 and
                                    // their SchemeId, VoucherId and SchemeOpted taken from the
                                    // request. There is no ProductId > 0 check on this path.
                                    if (dtOffers != null)
                                    {
                                        if (dtOffers.Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in dtOffers.Rows)
                                            {
                                                long SchemeId = Convert.ToInt64(dr["SchemeId"]);
                                                long ProductId = Convert.ToInt64(dr["ProductId"]);
                                                int Qty = 1;
                                                double Amount = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", new object[] { ProductId }));
                                                // Convert.ToBoolean accepts a bool or the strings
                                                // "True" and "False", while a string such as "1"
                                                // throws FormatException.
                                                bool SchemeOpted = Convert.ToBoolean(dr["SchemeOpted"]);
                                                long VoucherId = Convert.ToInt64(dr["VoucherId"]);
                                                #region Products Params
                                                string[] parameters3 = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId" };
                                                object[] values3 = { OrderId, ProductId, Qty, Amount, SchemeOpted, VoucherId, SchemeId };
                                                sqlParams = new List<SqlParameter>();
                                                sqlParams = SqlHelper.Set_SQL_Parameters(parameters3, values3);
                                                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", sqlParams.ToArray());
                                                #endregion
                                            }
                                        }
                                    }
                                }
                                else { throw new Exception("Something went wrong. Order has not been saved."); }
                                #endregion
                                // The success entry must stay ahead of every step that can throw
                                // after the lines are saved, because the catch treats a non-empty
                                // rows list as a saved order.
                                row = new Dictionary<string, object>();
                                row.Add("Status", "success");
                                row.Add("StatusMsg", "Order has been successfully placed. Order No:" + OrderNumber);
                                rows.Add(row);
                                responseData = serializer.Serialize(rows);
                                #region Send Mail
                                // The mail body is built from the saved order's details by OrderId
                                // and then wrapped in the standard template.
                                string EMailBody = Helper.Email_Template_Order_Detail(OrderId, connString);
                                EMailBody = Helper.Email_Standard_Template(EMailBody);
                                // The scalar is expected as three '|' parts: part 0 is the
                                // recipient, and parts 1 and 2 are added to the CC list when not
                                // blank. With fewer parts, the index read throws and the catch
                                // appends "Mail not sent" to the success message.
                                string strEmpEmails = Convert.ToString(SqlHelper.ExecuteScalar(connString, "Employee_Get_EmailId_RMZM", new object[] { EmployeeId }));
                                string strBpEmail = "";
                                DataSet dsBp = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get", new object[] { PartnerId });
                                if (dsBp.Tables.Count > 0)
                                {
                                    strBpEmail = Convert.ToString(dsBp.Tables[0].Rows[0]["EmailId"]).Trim();
                                }
                                string[] EmpEmails = strEmpEmails.Split('|');
                                // For example, a partner email "p" with parts ["e","m1",""] gives
                                // the CC value "p;m1". The two fixed addresses are then appended,
                                // and the mail goes to "e".
                                string CC = strBpEmail + (Convert.ToString(EmpEmails[1]).Trim().Length == 0 ? "" : ";" + Convert.ToString(EmpEmails[1]));
                                CC = CC + (Convert.ToString(EmpEmails[2]).Trim().Length == 0 ? "" : ";" + Convert.ToString(EmpEmails[2]));
                                CC = CC + ";orders@company.example;orders.admin@company.example";
                                string emailTo = EmpEmails[0];
                                // The subject carries the new order number, and the sender address
                                // comes from the SMTP_FromEmail app setting.
                                Helper.Send_Email_Custom_Sender(emailTo, EMailBody, "Your BradetoHealth Order No: " + OrderNumber, "", CC, ConfigurationManager.AppSettings["SMTP_FromEmail"]);
                                #endregion
                            }
                            else { throw new Exception("Something went wrong. We cannot find Tour Plan Detail Info."); }
                            #endregion
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Raised when the login lookup returns null for the EmployeeId.
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    // The raw request becomes the error message when the first table has no rows.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Once the order is placed, a failure of its mail is told in the success entry:
                // a second, error entry would have the app place the order again.
                if (rows.Count > 0) { rows[0]["StatusMsg"] += " Mail not sent: " + ex.Message.ToString(); }
                else
                {
                    row = new Dictionary<string, object>();
                    row.Add("Status", "error");
                    row.Add("StatusMsg", ex.Message.ToString());
                    rows.Add(row);
                }
                // Both branches serialize rows. After a saved order, a mail failure still returns
                // Status "success", with the failure text appended to StatusMsg.
                responseData = serializer.Serialize(rows);
            }
            return responseData;
        }
    }
}
