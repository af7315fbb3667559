/*
 * Carries out five service calls that each take a JSON request string, check a business partner's
 * session against the database and return product, stockist or scheme data as a JSON string. Every
 * call follows the same path: convertJsonStringToDataSet turns the request into a DataSet and
 * required columns are checked. A login stored procedure then returns a pipe-separated value whose
 * two parts go to Generate_N_Validate_Session, and its result must equal the request's SessionId
 * before any data query runs. Result rows are copied column by column into dictionaries, wrapped
 * as a one-element array holding the list and Status "success", and serialized with
 * JavaScriptSerializer. Every exception, including the explicit throws for missing columns, bad
 * sessions or empty results, is caught and returned as an array with Status "error" and the
 * message in StatusMsg. The methods read the class members connString and sDomainName and write no
 * fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using System.Net.Sockets;
using System.Data.SqlClient;
namespace SynoLia
{
    public partial class Service1 : IService1
    {

        /// <summary>
        /// Returns product rows for one ProductId once the session checks out, keeping only
        /// ProductCode, ProductName, ProductDescription, Pack and Status, and only for rows whose
        /// Status converts to true. If every row is inactive the call still succeeds, with an empty
        /// responseData array.
        /// </summary>
        public string BP_Master_ProductDetail_By_ProductId(string requestData)
        {
            string Jresult = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> FinalList = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            // objArrayPara holds the single wrapper object, so a successful response is a JSON
            // array of one element rather than a bare object, the same outer shape as the error
            // response built in the catch block.
            List<Dictionary<string, object>> objArrayPara = new List<Dictionary<string, object>>();
            try
            {
                // Only Tables[0] and its first row are read from the converted request, so any
                // further rows in the request have no effect.
                DataSet requestDataSet = this.convertJsonStringToDataSet(requestData);
                // An empty first table goes to the else branch, which throws with the raw request
                // text as its message, so the client gets its own input echoed back in StatusMsg.
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = requestDataSet.Tables[0];
                    // Each check throws before any database call, so the first missing column in
                    // this order is the one reported. DataColumnCollection.Contains falls back to
                    // a case-insensitive match, which is why checking "SessionID" here and reading
                    // "SessionId" below reach the same column.
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dt.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    // Convert.ToString turns a DBNull cell into an empty string instead of
                    // throwing.
                    string sBusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string sProductId = Convert.ToString(dt.Rows[0]["ProductId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    // The name and value arrays are kept in the same order, one value for each
                    // parameter name.
                    string[] arrPara = { "@BusinessPartnerId" };
                    object[] arrParaValue = { sBusinessPartnerId };

                    List<SqlParameter> lstSQLParameters = new List<SqlParameter>();

                    lstSQLParameters = SqlHelper.Set_SQL_Parameters(arrPara, arrParaValue);
                    // A null scalar from the login procedure sends control to the "Invalid
                    // SessionId or BusinessPartnerId." error.
                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure,
                         "Login_Get_By_BusinessPartnerId_4_App_Authentication", lstSQLParameters.ToArray());
                    if (result != null)
                    {
                        // The scalar must hold two pipe-separated parts: "a|b" splits into
                        // {"a","b"}, passed to Generate_N_Validate_Session in that order. A value
                        // with no pipe, including a DBNull that Convert.ToString makes "", leaves
                        // one element, so arrResult[1] throws IndexOutOfRangeException and its
                        // message is returned.
                        string[] arrResult = Convert.ToString(result).Split('|');
                        string sValideSessionId = Generate_N_Validate_Session(arrResult[0], arrResult[1]);

                        // String == is an exact, case-sensitive comparison, so any difference from
                        // the generated value fails the check.
                        if (sValideSessionId == sSessionId)
                        {
                            // This overload passes sProductId as a positional value to
                            // ProductMaster_Get, with no parameter names.
                            DataSet productDs = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get",
                                 new object[] { sProductId });

                            // No table or no rows is reported as the "No Records Found." error
                            // rather than as an empty success.
                            if (productDs.Tables.Count > 0 && productDs.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in productDs.Tables[0].Rows)
                                {
                                    // Convert.ToBoolean throws InvalidCastException on a DBNull
                                    // Status, which sends the whole request to the error path.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        row = new Dictionary<string, object>();
                                        // Matching on the result's own columns means the JSON keys
                                        // follow the column order the procedure returns, and a
                                        // listed column the procedure does not return is simply
                                        // absent from the row.
                                        foreach (DataColumn col in productDs.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(col.ColumnName) == "ProductCode") row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "ProductName") row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "ProductDescription") row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "Pack") row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "Status") row.Add(col.ColumnName, dr[col]);
                                        }
                                        FinalList.Add(row);
                                    }


                                }
                                // row is reused as the wrapper object, and FinalList becomes the
                                // value of responseData.
                                row = new Dictionary<string, object>();
                                row.Add("responseData", FinalList);
                                row.Add("Status", "success");
                                objArrayPara.Add(row);
                                Jresult = serializer.Serialize(objArrayPara);
                                // This turns the serializer's "\u0026" back into "&". Its other
                                // escapes stay, so quotes and backslashes keep the JSON valid.
                                Jresult = Jresult.Replace("\\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }

                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // If the failure came while rows were being built, FinalList already holds those
                // rows and the error object is appended after them, so the error array can have
                // more than one element.
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                FinalList.Add(row);
                Jresult = serializer.Serialize(FinalList);
            }
            // This replacement runs on both success and error output, and it also acts on any
            // "u0026" text inside the values.
            return (Jresult.Replace("u0026", "&"));
        }

        /// <summary>
        /// Searches products by an optional category, subcategory and brand plus a keyword, and
        /// adds image and COA document URLs fetched separately for each product. Unlike the detail
        /// call, it applies no Status filter and converts most fields to strings or doubles.
        /// </summary>
        public string BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id(string requestData)
        {
            string Jresult = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> FinalList = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> objArrayPara = new List<Dictionary<string, object>>();

            Dictionary<string, object> row2;
            // These are nullable so that a blank filter in the request reaches the stored
            // procedure as null rather than 0.
            long? iCategoryId = null; long? iSubCategoryId = null; long? iBrandId = null;

            try
            {
                DataSet requestDataSet = this.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = requestDataSet.Tables[0];
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    // Only these two columns are checked up front; CategoryId, SubCategoryId,
                    // BrandId and SessionId are read unchecked, and if one is absent the DataRow
                    // indexer throws ArgumentException, which the catch block reports.
                    if (!dt.Columns.Contains("SearchKeyword")) throw new Exception("SearchKeyword Missing");

                    string sKeyword = Convert.ToString(dt.Rows[0]["SearchKeyword"]);
                    string sBusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    // A blank or DBNull cell (DBNull's ToString is "") leaves the filter null;
                    // otherwise Convert.ToInt64 parses it, so "12" becomes 12, while "abc" throws
                    // FormatException into the error path.
                    if (dt.Rows[0]["CategoryId"].ToString() != String.Empty)
                    {
                        iCategoryId = Convert.ToInt64(dt.Rows[0]["CategoryId"]);
                    }
                    if (dt.Rows[0]["SubCategoryId"].ToString() != String.Empty)
                    {
                        iSubCategoryId = Convert.ToInt64(dt.Rows[0]["SubCategoryId"]);
                    }
                    if (dt.Rows[0]["BrandId"].ToString() != String.Empty)
                    {
                        iBrandId = Convert.ToInt64(dt.Rows[0]["BrandId"]);
                    }
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);



                    string[] arrPara = { "@BusinessPartnerId" };
                    object[] arrParaValue = { sBusinessPartnerId };

                    List<SqlParameter> lstSQLParameters = new List<SqlParameter>();

                    lstSQLParameters = SqlHelper.Set_SQL_Parameters(arrPara, arrParaValue);
                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure,
                         "Login_Get_By_BusinessPartnerId_4_App_Authentication", lstSQLParameters.ToArray());
                    if (result != null)
                    {
                        string[] arrResult = Convert.ToString(result).Split('|');
                        string sValideSessionId = Generate_N_Validate_Session(arrResult[0], arrResult[1]);
                        if (sValideSessionId == sSessionId)
                        {
                            // The four values go by position in the order category, subcategory,
                            // brand, keyword, with unset filters passed as null.
                            DataSet productDs = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId",
                                 new object[] { iCategoryId, iSubCategoryId, iBrandId, sKeyword });

                            if (productDs.Tables.Count > 0 && productDs.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in productDs.Tables[0].Rows)
                                {
                                    row = new Dictionary<string, object>();
                                    // Each product costs two further database round trips, images
                                    // and COA, so a result of 50 products issues 100 additional
                                    // queries.
                                    foreach (DataColumn col in productDs.Tables[0].Columns)
                                    {
                                        // Images and COA are added right after ProductId, so they
                                        // sit next to it in the JSON; each key appears only when
                                        // its query returns rows.
                                        if (Convert.ToString(col.ColumnName) == "ProductId")
                                        {
                                            row.Add(col.ColumnName, dr[col]);
                                            DataSet productImgDs = SqlHelper.ExecuteDataset(connString, "ProductImage_Get_By_ProductId",
                                                new object[] { Convert.ToInt64(dr["ProductId"]) });
                                            // Tables[0] is indexed directly, so the image
                                            // procedure must return a table even when a product
                                            // has no images; the COA query below has the same
                                            // requirement.
                                            if (productImgDs.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList arrImg = new ArrayList();
                                                foreach (DataRow drr in productImgDs.Tables[0].Rows)
                                                {
                                                    // The path segment starts without a slash, so the
                                                    // URL is well formed only if sDomainName ends with
                                                    // one; image file names are trimmed first.
                                                    arrImg.Add(sDomainName + "admin/media/product/" + Convert.ToString(drr["ProductImageName"]).Trim());
                                                }

                                                row.Add("Images", arrImg.ToArray());
                                            }
                                            DataSet coaDocDs = SqlHelper.ExecuteDataset(connString, "Product_COA_Get_By_ProductId",
                                                new object[] { Convert.ToInt64(dr["ProductId"]) });
                                            if (coaDocDs.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList arrDoc = new ArrayList();
                                                foreach (DataRow drr in coaDocDs.Tables[0].Rows)
                                                {
                                                    // Unlike image names, COA file names are appended
                                                    // without Trim, so surrounding spaces stay in the
                                                    // URL.
                                                    arrDoc.Add(sDomainName + "admin/media/coa/" + Convert.ToString(drr["COAFileName"]));
                                                }
                                                row.Add("COA", arrDoc.ToArray());
                                            }
                                        }
                                        // These are separate if statements rather than else-if,
                                        // but each column name can match at most one. The
                                        // comparison is case-sensitive, so the procedure must
                                        // return exactly "subCategoryName" with a lowercase s for
                                        // that field to appear.
                                        if (Convert.ToString(col.ColumnName) == "ProductCode") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        if (Convert.ToString(col.ColumnName) == "ProductName") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        if (Convert.ToString(col.ColumnName) == "ProductDescription") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        if (Convert.ToString(col.ColumnName) == "Pack") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        if (Convert.ToString(col.ColumnName) == "MRP") row.Add(col.ColumnName, Convert.ToDouble(dr[col]));
                                        if (Convert.ToString(col.ColumnName) == "PTR") row.Add(col.ColumnName, Convert.ToDouble(dr[col]));
                                        // ProductId and VideoLink are the only picked fields
                                        // copied without conversion, so their JSON type follows
                                        // the database value.
                                        if (Convert.ToString(col.ColumnName) == "VideoLink") row.Add(col.ColumnName, dr[col]);
                                        if (Convert.ToString(col.ColumnName) == "CategoryName") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        if (Convert.ToString(col.ColumnName) == "subCategoryName") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        if (Convert.ToString(col.ColumnName) == "BrandName") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                    }
                                    FinalList.Add(row);
                                }
                                row = new Dictionary<string, object>();
                                row.Add("responseData", FinalList);
                                row.Add("Status", "success");
                                objArrayPara.Add(row);
                                Jresult = serializer.Serialize(objArrayPara);
                                // "\u0026" becomes "&" here so that the "&amp;" replacement on
                                // return can match.
                                Jresult = Jresult.Replace("\\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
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
                FinalList.Add(row);
                Jresult = serializer.Serialize(FinalList);
            }
            // Besides restoring "&" from "u0026", this also turns every "&amp;" into "&". Text stored as
            // "&amp;" therefore reaches the client as "&". Other methods here do not do this
            // second replacement.
            return (Jresult.Replace("u0026", "&").Replace("&amp;", "&"));
        }

        /// <summary>
        /// Looks up an employee id for the business partner and returns every column of the
        /// stockist rows that StockistMaster_Get_4_App returns for it.
        /// </summary>
        public string BP_Stockist_Get(string requestData)
        {
            string Jresult = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> FinalList = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> objArrayPara = new List<Dictionary<string, object>>();
            try
            {
                DataSet requestDataSet = this.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = requestDataSet.Tables[0];
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string sBusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);


                    string[] arrPara = { "@BusinessPartnerId" };
                    object[] arrParaValue = { sBusinessPartnerId };

                    List<SqlParameter> lstSQLParameters = new List<SqlParameter>();

                    lstSQLParameters = SqlHelper.Set_SQL_Parameters(arrPara, arrParaValue);
                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure,
                         "Login_Get_By_BusinessPartnerId_4_App_Authentication", lstSQLParameters.ToArray());
                    if (result != null)
                    {
                        string[] arrResult = Convert.ToString(result).Split('|');
                        string sValideSessionId = Generate_N_Validate_Session(arrResult[0], arrResult[1]);
                        if (sValideSessionId == sSessionId)
                        {
                            // sBusinessPartnerId is parsed with Convert.ToInt64 only here, so a
                            // non-numeric id that got through the login step throws
                            // FormatException. A null scalar converts to 0, while a DBNull scalar
                            // throws InvalidCastException.
                            long iEmployeeId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "BusinessPartner_EmployeeId_Get_By_BusinessPartnerId", new object[] { Convert.ToInt64(sBusinessPartnerId) }));

                           


                            // The first positional value is fixed at 0 and the second is the
                            // employee id; an id of 0 from the lookup is still passed on.
                            DataSet stockistDs = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App",
                                new object[] { 0, iEmployeeId });

                            if (stockistDs.Tables.Count > 0 && stockistDs.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in stockistDs.Tables[0].Rows)
                                {
                                    row = new Dictionary<string, object>();
                                    // Every column is copied; only CreatedDateTime and the three
                                    // address columns are transformed.
                                    foreach (DataColumn col in stockistDs.Tables[0].Columns)
                                    {
                                        // The "dd/MM/yyyy" pattern puts the day first with
                                        // two-digit day and month, and its "/" is replaced by the
                                        // current culture's date separator. A DBNull date throws
                                        // InvalidCastException.
                                        if (Convert.ToString(col.ColumnName) == "CreatedDateTime") row.Add(col.ColumnName, Convert.ToDateTime(dr[col]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(col.ColumnName) == "Address1" || Convert.ToString(col.ColumnName) == "Address2" || Convert.ToString(col.ColumnName) == "Address3")
                                        {
                                            row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        }
                                        else row.Add(col.ColumnName, dr[col]);
                                    }
                                    FinalList.Add(row);

                                }
                                row = new Dictionary<string, object>();
                                row.Add("responseData", FinalList);
                                row.Add("Status", "success");
                                objArrayPara.Add(row);
                                Jresult = serializer.Serialize(objArrayPara);
                                Jresult = Jresult.Replace("\\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or Business Partner Id.");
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
                FinalList.Add(row);
                Jresult = serializer.Serialize(FinalList);
            }
            return (Jresult.Replace("u0026", "&"));
        }
        /// <summary>
        /// Returns the schemes that SchemeMaster_Get_By_EligibilityPrice yields for the requested
        /// Amount, each with its vouchers. This happens only when
        /// BusinessPartnerMaster_Check_SchemeOpted reports true for the partner.
        /// </summary>
        public string BP_Scheme_Get_Details_By_Value(string requestData)
        {
            string Jresult = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> FinalList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> voucherList = new List<Dictionary<string, object>>();

            Dictionary<string, object> rowVoucher;
            Dictionary<string, object> row;
            List<Dictionary<string, object>> objArrayPara = new List<Dictionary<string, object>>();
            try
            {

                DataSet requestDataSet = this.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = requestDataSet.Tables[0];
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("Amount")) throw new Exception("Amount Missing");

                    string sBusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    double iAmount = Convert.ToDouble(dt.Rows[0]["Amount"]);


                    string[] arrPara = { "@BusinessPartnerId" };
                    object[] arrParaValue = { sBusinessPartnerId };

                    List<SqlParameter> lstSQLParameters = new List<SqlParameter>();

                    lstSQLParameters = SqlHelper.Set_SQL_Parameters(arrPara, arrParaValue);
                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure,
                         "Login_Get_By_BusinessPartnerId_4_App_Authentication", lstSQLParameters.ToArray());
                    if (result != null)
                    {
                        string[] arrResult = Convert.ToString(result).Split('|');
                        string sValideSessionId = Generate_N_Validate_Session(arrResult[0], arrResult[1]);
                        if (sValideSessionId == sSessionId)
                        {
                            // The same @BusinessPartnerId parameter list from the login check is
                            // passed again. A null or false result ends in the same "No Records
                            // Found." message as an empty scheme result, so the client cannot tell
                            // the two apart.
                            var schemeCheck = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure,
                              "BusinessPartnerMaster_Check_SchemeOpted", lstSQLParameters.ToArray());
                            if (Convert.ToBoolean(schemeCheck))
                            {
                                // The list is rebuilt because the scheme query takes a different
                                // parameter, @EligibilityPrice, holding Amount as a double.
                                string[] arrPara1 = { "@EligibilityPrice" };
                                object[] arrParaValue1 = { iAmount };
                                 lstSQLParameters = new List<SqlParameter>();
                                 lstSQLParameters = SqlHelper.Set_SQL_Parameters(arrPara1, arrParaValue1);
                                DataSet schemeDs = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                                    "SchemeMaster_Get_By_EligibilityPrice", lstSQLParameters.ToArray());


                                if (schemeDs.Tables.Count > 0 && schemeDs.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in schemeDs.Tables[0].Rows)
                                    {
                                        row = new Dictionary<string, object>();
                                        // A fresh voucher list per scheme is required: with one
                                        // shared list, every scheme row would point at the same
                                        // object and show the vouchers of all schemes so far.
                                        voucherList = new List<Dictionary<string, object>>();

                                        foreach (DataColumn col in schemeDs.Tables[0].Columns)
                                        {
                                            if (col.ColumnName == "SchemeId")
                                            {
                                                // DBNull scheme fields become "" here, but voucher
                                                // fields below are copied without that substitution.
                                                row.Add(col.ColumnName, dr[col] == DBNull.Value ? "" : dr[col]);
                                                // The voucher lookup also reads Quantity from the
                                                // scheme row, so the scheme result must have that
                                                // column; Convert.ToInt16 throws OverflowException
                                                // for a quantity above 32767.
                                                DataSet voucherDs = SqlHelper.ExecuteDataset(connString, "SchemeVouchers_Get_By_SchemeId_V2",
                                                    new object[] { Convert.ToInt64(dr["SchemeId"]), Convert.ToInt16(dr["Quantity"]) });
                                                if (voucherDs.Tables[0].Rows.Count > 0)
                                                {
                                                    foreach (DataRow dd in voucherDs.Tables[0].Rows)
                                                    {
                                                        rowVoucher = new Dictionary<string, object>();
                                                        foreach (DataColumn col1 in voucherDs.Tables[0].Columns)
                                                        {
                                                             // Only ProductImageName is turned into a URL,
                                                             // trimmed and joined to sDomainName under the same
                                                             // "admin/media/product/" path the product search
                                                             // uses.
                                                             if (col1.ColumnName == "ProductImageName")
                                                                rowVoucher.Add(col1.ColumnName, sDomainName + "admin/media/product/" + Convert.ToString(dd["ProductImageName"]).Trim());
                                                            else
                                                                rowVoucher.Add(col1.ColumnName, dd[col1]);
                                                        }
                                                        voucherList.Add(rowVoucher);
                                                    }
                                                    // Voucher is added only when vouchers exist, and it
                                                    // comes right after SchemeId in the row.
                                                    row.Add("Voucher", voucherList);
                                                }
                                            }
                                            else
                                                row.Add(col.ColumnName, dr[col] == DBNull.Value ? "" : dr[col]);
                                        }
                                        FinalList.Add(row);

                                    }
                                    row = new Dictionary<string, object>();
                                    // This call wraps the list under "Schemes" and adds a fixed
                                    // StatusMsg, so clients read a different key here than for the
                                    // product and stockist calls.
                                    row.Add("Schemes", FinalList);
                                    row.Add("Status", "success");
                                    row.Add("StatusMsg", "Select below available scratch cards.");
                                    objArrayPara.Add(row);
                                    Jresult = serializer.Serialize(objArrayPara);
                                    Jresult = Jresult.Replace("\\u0026", "&");
                                }
                                else
                                {
                                    throw new Exception("No Records Found.");
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or Business Partner Id.");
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
                FinalList.Add(row);
                Jresult = serializer.Serialize(FinalList);
            }
            return (Jresult.Replace("u0026", "&"));
        }
        /// <summary>
        /// Lists the schemes for the authenticated partner's customer type, returning each scheme's
        /// name, description, photo URL, price and validity dates.
        /// </summary>
        public string BP_Scheme_List(string requestData)
        {
            string Jresult = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> FinalList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> voucherList = new List<Dictionary<string, object>>();

            Dictionary<string, object> rowVoucher;
            Dictionary<string, object> row;
            List<Dictionary<string, object>> objArrayPara = new List<Dictionary<string, object>>();
            try
            {

                DataSet requestDataSet = this.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = requestDataSet.Tables[0];
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string sBusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);


                    string[] arrPara = { "@BusinessPartnerId" };
                    object[] arrParaValue = { sBusinessPartnerId };

                    List<SqlParameter> lstSQLParameters = new List<SqlParameter>();

                    lstSQLParameters = SqlHelper.Set_SQL_Parameters(arrPara, arrParaValue);
                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure,
                         "Login_Get_By_BusinessPartnerId_4_App_Authentication", lstSQLParameters.ToArray());
                    if (result != null)
                    {
                        string[] arrResult = Convert.ToString(result).Split('|');
                        string sValideSessionId = Generate_N_Validate_Session(arrResult[0], arrResult[1]);
                        if (sValideSessionId == sSessionId)
                        {
                            // The @BusinessPartnerId parameters are reused. Convert.ToInt16 maps a
                            // null result to 0, which the next check rejects, and throws on DBNull
                            // or on a value outside the Int16 range.
                            int customerTypeId = Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure,
                                         "BusinessPartner_CustomerType_Get_By_BusinessPartnerId", lstSQLParameters.ToArray()));
                            // A zero or negative customer type ends in the "Invalid Customer Type"
                            // error before any scheme query runs.
                            if (customerTypeId > 0)
                            {
                                // The business partner id is sent as the request string, not
                                // parsed, next to the numeric customer type.
                                string[] arrPara1 = { "@CustomerTypeId", "@BusinessPartnerId" };
                                object[] arrParaValue1 = { customerTypeId, sBusinessPartnerId };
                                lstSQLParameters = new List<SqlParameter>();
                                lstSQLParameters = SqlHelper.Set_SQL_Parameters(arrPara1, arrParaValue1);
                                DataSet schemeDs = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                                    "SchemeMaster_Get_4_BusinessPartner", lstSQLParameters.ToArray());


                                if (schemeDs.Tables.Count > 0 && schemeDs.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in schemeDs.Tables[0].Rows)
                                    {
                                        row = new Dictionary<string, object>();

                                        foreach (DataColumn col in schemeDs.Tables[0].Columns)
                                        {
                                            // Key order follows the result's column order.
                                            // EligibilityCriteriaPrice is exposed under the
                                            // renamed key SchemePrice, while every other picked
                                            // column keeps its own name.
                                            if (Convert.ToString(col.ColumnName) == "SchemeName") row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "SchemeDescription") row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                            else if (Convert.ToString(col.ColumnName) == "SchemePhoto") row.Add(col.ColumnName, sDomainName + "img/scheme-imgs/" + Convert.ToString(dr[col]).Trim());
                                            else if (Convert.ToString(col.ColumnName) == "EligibilityCriteriaPrice") row.Add("SchemePrice", dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "ValidFrom") row.Add("ValidFrom", Convert.ToDateTime(dr[col]).ToString("dd/MM/yyyy"));
                                            else if (Convert.ToString(col.ColumnName) == "ValidTo") row.Add("ValidTo", Convert.ToDateTime(dr[col]).ToString("dd/MM/yyyy"));
                                        }
                                        FinalList.Add(row);

                                    }
                                    row = new Dictionary<string, object>();
                                    row.Add("responseData", FinalList);
                                    row.Add("Status", "success");
                                    // StatusMsg repeats "success" here, whereas the
                                    // scheme-by-value call sends a user-facing sentence.
                                    row.Add("StatusMsg", "success");
                                    objArrayPara.Add(row);
                                    Jresult = serializer.Serialize(objArrayPara);
                                    Jresult = Jresult.Replace("\\u0026", "&");
                                }
                                else
                                {
                                    throw new Exception("No Records Found.");
                                }
                            }
                            else
                            {
                                throw new Exception("Invalid Customer Type or Customer Type not define");
                            }
                           
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or Business Partner Id.");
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
                FinalList.Add(row);
                Jresult = serializer.Serialize(FinalList);
            }
            return (Jresult.Replace("u0026", "&"));
        }
    }
}
