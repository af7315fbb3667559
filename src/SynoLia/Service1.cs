/*
 * Exposes JSON-in, JSON-out service operations for a mobile app: saving visit progress, listing
 * the colleagues an employee can travel with, looking up schemes by order value, and placing
 * orders. Every operation first turns the request into a DataSet and reads only the first row of
 * its first table. It then authenticates by fetching a pipe-separated pair for the EmployeeId and
 * comparing Generate_N_Validate_Session's result with the SessionId sent. Any exception, including
 * validation failures, is caught and answered as a one-element JSON array with Status "error" and
 * the message. Order placement also shares a static lock and the order-number builder with other
 * instances in the same process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Newtonsoft.Json;
using System.Dynamic;
using System.Net.Mail;
using System.Web.Script.Serialization;
using System.Globalization;
using System.Security.Cryptography;
using System.Web;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region Visit Details

        #region Visit Detail Save
        /// <summary>
        /// Records one step of a visit, chosen by TourStatus, with the device position and the
        /// timestamp that belongs to that step, and answers with a success or error entry.
        /// </summary>
        public string VisitDetail_Save_4_APP(string requestData)
        {
            
            // Stays empty until one of the two branches serializes a response, so the method
            // always returns a JSON array.
            string outputVarible = "";

            // 2nd Version of Visit Save
            var json_serialiser = new JavaScriptSerializer();
            // Holds the single response entry; the success and error paths each add exactly one
            // dictionary before serializing.
            List<Dictionary<string, object>> objList = new List<Dictionary<string, object>>();
            try
            {
                // Only row 0 of table 0 is read; further rows in the request are ignored.
                DataSet ds = convertJsonStringToDataSet(requestData);

                // An empty first table makes the raw request text itself the error message, so the
                // caller sees what was sent.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // MAIN DATA TABLE
                    DataTable dtMain = ds.Tables[0];

                    // Check Empty Data
                    if (!dtMain.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // Column name lookups in a DataTable ignore case, so this check passes for a
                    // SessionId column and the later read by SessionId finds it.
                    if (!dtMain.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMain.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMain.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    if (!dtMain.Columns.Contains("TourStatus")) throw new Exception("TourStatus Missing");
                    if (!dtMain.Columns.Contains("Latitude")) throw new Exception("Latitude Missing");
                    if (!dtMain.Columns.Contains("Longitude")) throw new Exception("Longitude Missing");
                    if (!dtMain.Columns.Contains("BMMeetingOptionId")) throw new Exception("BMMeetingOptionId Missing");
                    if (!dtMain.Columns.Contains("OtherRemark")) throw new Exception("OtherRemarkToTime Missing");
                    if (!dtMain.Columns.Contains("ParentEmployeeId")) throw new Exception("ParentEmployeeId Missing");

                    // Declaring Variables
                    double KMTravelled = 0;

                    // Basic Validation of Input
                    string employeeId = Convert.ToString(dtMain.Rows[0]["EmployeeId"]);
                    // Only the presence of DeviceID is required; its value is never read here.
                    string sessionId = Convert.ToString(dtMain.Rows[0]["SessionId"]);
                    string parentEmployeeId = Convert.ToString(dtMain.Rows[0]["ParentEmployeeId"]);

                    // The authentication lookup takes just the employee id; the session is checked
                    // afterwards by comparing strings.
                    string[] sp_Parameter = { "@EmployeeId" };
                    object[] obj_Paramter = { employeeId };

                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(sp_Parameter, obj_Paramter);

                    // ExecuteScalar yields the first column of the first row, or null when the
                    // procedure returns no rows, which the next check turns into an error.
                    object functionReturn1 = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());

                    // A DBNull result passes this check but becomes an empty string, and indexing
                    // its second part then throws, which also ends as an error response.
                    if (functionReturn1 != null)
                    {
                        // The scalar must hold at least two pipe-separated parts: the first is
                        // passed as the data source id and the second as the login id.
                        string[] array = Convert.ToString(functionReturn1).Split('|');

                        // The session string produced from the stored pair must equal the
                        // SessionId the app sent, character for character and case-sensitively.
                        string session_id = Generate_N_Validate_Session(
                                                    array[0], // DataSourceId
                                                    array[1]); // LoginId

                        // On a mismatch nothing is written and the caller gets the session error
                        // message.
                        if (session_id == sessionId)
                        {
                            // Basic Variables
                            Int64 lParentEmployeeId = parentEmployeeId == "" ? 0 : Convert.ToInt64(parentEmployeeId);
                            Int64 lEmployeeId = Convert.ToInt64(employeeId);
                            Int64 TourPlanDetailId = Convert.ToInt64(dtMain.Rows[0]["TourPlanDetailId"]);
                            // Convert.ToInt16 limits TourStatus to the Int16 range; only the
                            // values 1 to 5 set a timestamp below, and other values are still
                            // saved as the visit status with all timestamps null.
                            int TourStatus = Convert.ToInt16(dtMain.Rows[0]["TourStatus"]);
                            String Latitude = Convert.ToString(dtMain.Rows[0]["Latitude"]);
                            String Longitude = Convert.ToString(dtMain.Rows[0]["Longitude"]);

                            string tourStartLatitude = "";
                            string tourStartLongitude = "";
                            // A blank option id becomes 0; any other value must parse as an Int16.
                            int BMMeetingOptionId = Convert.ToString(dtMain.Rows[0]["BMMeetingOptionId"]) == "" ? 0 : Convert.ToInt16(dtMain.Rows[0]["BMMeetingOptionId"]);
                            String OtherRemark = Convert.ToString(dtMain.Rows[0]["OtherRemark"]);

                            DateTime? TourStartDateTime = null;
                            DateTime? TourEndDateTime = null;
                            DateTime? TourReachedDestinationDateTime = null;
                            DateTime? TourMeetingStartedDateTime = null;
                            // Reset here so that every status other than 2 saves a distance of
                            // zero.
                            KMTravelled = 0;

                            // Data Population
                            if (TourStatus == 1) TourStartDateTime = DateTime.Now;
                            // Status 2 marks arrival at the destination and is the only step that
                            // computes the distance from the recorded start position.
                            if (TourStatus == 2)
                            {
                                TourReachedDestinationDateTime = DateTime.Now;
                                // Fetch - Tour Start Latitude and Longitude
                                String sTourStartLatitudeLongitude = Convert.ToString(SqlHelper.ExecuteScalar(
                                            connString,
                                            "Visit_Detail_Latitude_Longitude_From_APP_Get_TourStart_LatLong_By_TourPlanDetailId",
                                            TourPlanDetailId));

                                // Convert.ToString turns both a null and a DBNull scalar into an
                                // empty string, so a visit with no stored start position skips the
                                // distance and saves 0 km.
                                if (sTourStartLatitudeLongitude.Length > 0)
                                {
                                    String[] arrTourStartLatitudeLongitude = sTourStartLatitudeLongitude.Split('|');
                                    tourStartLatitude = arrTourStartLatitudeLongitude[0];
                                    tourStartLongitude = arrTourStartLatitudeLongitude[1];

                                    // calculate the KM Traveled
                                    KMTravelled = CalculateDistanceInKms(
                                            tourStartLatitude == "" ? Convert.ToDouble(0) : Convert.ToDouble(tourStartLatitude),
                                            tourStartLongitude == "" ? Convert.ToDouble(0) : Convert.ToDouble(tourStartLongitude),
                                            Latitude == "" ? Convert.ToDouble(0) : Convert.ToDouble(Latitude),
                                            Longitude == "" ? Convert.ToDouble(0) : Convert.ToDouble(Longitude)
                                        );

                                }
                            }

                            // Status 3 records when the meeting starts.
                            if (TourStatus == 3) TourMeetingStartedDateTime = DateTime.Now;
                            // Statuses 4 and 5 both set the end time; they differ only in the
                            // VisitStatus value the procedure receives.
                            if (TourStatus == 4)
                            {
                                TourEndDateTime = DateTime.Now;
                            }

                            if (TourStatus == 5)
                            {
                                TourEndDateTime = DateTime.Now;
                            }

                            // The names here and the values in the next array are paired by
                            // position, so both lists must be kept in the same order when a
                            // parameter is added or removed.
                            string[] PSP_Parameter = {"@TourPlanDetailId", 
                                             "@TourStartDateTime",
                                             "@Latitude", 
                                             "@Longitude", 
                                             "@TourEndDateTime", 
                                             "@VisitStatus",
                                             "@BMMeetingOptionId", 
                                             "@OtherRemark",
                                             "@EmployeeId",
                                             "@TourReachedDestinationDateTime",
                                             "@TourMeetingStartedDateTime",
                                             "@KMTravelled",
                                             "@TravellingWithParentId"};
                            // Nullable timestamps that were not set for this status are passed as
                            // null, leaving the procedure to decide what an absent value means.
                            object[] POP_Paramter = {TourPlanDetailId, TourStartDateTime, Latitude, Longitude, 
                                                     TourEndDateTime, TourStatus,
                                                     BMMeetingOptionId,
                                                     OtherRemark,
                                                     lEmployeeId,
                                                     TourReachedDestinationDateTime,
                                                     TourMeetingStartedDateTime,
                                                     KMTravelled,
                                                     lParentEmployeeId
                            };

                            sqlParameters = SqlHelper.Set_SQL_Parameters(PSP_Parameter, POP_Paramter);

                            // The reader is opened only to run the save procedure and is closed at
                            // once; any rows it returns are discarded.
                            SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, "Visit_Detail_Latitude_Longitude_From_APP_Save", sqlParameters.ToArray()).Close();

                            {
                                // Response to Front End
                                var objValue = new Dictionary<string, object>();
                                // The success entry is built only after the save procedure
                                // returned without throwing.
                                objValue.Add("Status", "success");
                                objValue.Add("StatusMsg", "Visit Details successfully saved");
                                objList.Add(objValue);
                                outputVarible = json_serialiser.Serialize(objList);
                            }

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
                    // The request text is echoed back as the error message when it yields no rows.
                    throw new Exception(requestData);
                }


            }
            catch (Exception ex)
            {
                // Every failure, from a missing column to a database exception, is reported the
                // same way, with the exception message as StatusMsg.
                var objValue = new Dictionary<string, object>();
                objValue.Add("Status", "error");
                objValue.Add("StatusMsg", ex.Message.ToString());
                objList.Add(objValue);
                outputVarible = json_serialiser.Serialize(objList);
            }

            // The return value is the serialized array from either the success or the error path.
            return outputVarible;
        }
        #endregion Visit Detail Save

        #region Travel With Parent
        /// <summary>
        /// Returns the rows that EmployeeMaster_Get_ParentEmployeeId gives for the authenticated
        /// employee, as a list of column-to-value dictionaries under StatusMsg.
        /// </summary>
        public string Employee_Travel_With_Parent(string requestData)
        {
            string outputVarible = "";
            

            var json_serialiser = new JavaScriptSerializer();
            List<Dictionary<string, object>> objList = new List<Dictionary<string, object>>();
            // The list of row dictionaries that ends up as the StatusMsg value of the success
            // entry.
            List<Dictionary<string, object>> employeeList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> tblemployees = new List<Dictionary<string, object>>();
            var objValue = new Dictionary<string, object>();

            List<Dictionary<string, object>> jsonMain = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // MAIN DATA TABLE
                    DataTable dtMain = ds.Tables[0];

                    // Check Empty Data
                    if (!dtMain.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMain.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMain.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    // Basic Validation of Input
                    string employeeId = Convert.ToString(dtMain.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtMain.Rows[0]["SessionId"]);


                    string[] sp_Parameter = { "@EmployeeId" };
                    object[] obj_Paramter = { employeeId };

                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(sp_Parameter, obj_Paramter);

                    // The same authentication as in the visit save: a pipe-separated pair fetched
                    // by employee id and turned into a session string for comparison.
                    object functionReturn1 = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());

                    if (functionReturn1 != null)
                    {
                        string[] array = Convert.ToString(functionReturn1).Split('|');

                        string session_id = Generate_N_Validate_Session(
                                                    array[0], // DataSourceId
                                                    array[1]); // LoginId

                        if (session_id == sessionId)
                        {
                            // The parameter list built for authentication is passed again, since
                            // this procedure also takes only @EmployeeId.
                            DataSet dsColleagues1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                                   "EmployeeMaster_Get_ParentEmployeeId", sqlParameters.ToArray());

                            // An empty result is reported as an error entry, not as a success with
                            // an empty list.
                            if (dsColleagues1.Tables.Count > 0 && dsColleagues1.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow item in dsColleagues1.Tables[0].Rows)
                                {
                                    objValue = new Dictionary<string, object>();
                                    foreach (DataColumn col in dsColleagues1.Tables[0].Columns)
                                    {
                                        // Every column of every row is copied under its own name,
                                        // and a DBNull value becomes the string "0" so the app
                                        // never receives a JSON null.
                                        objValue.Add(col.ColumnName, item[col] == System.DBNull.Value ? "0" : item[col]);
                                    }
                                    tblemployees.Add(objValue);
                                }

                                Dictionary<string, object> dict = new Dictionary<string, object>();

                                // Unlike the other operations, the success entry carries the data
                                // itself under StatusMsg and puts it before Status.
                                dict.Add("StatusMsg", tblemployees);
                                dict.Add("Status", "success");

                                jsonMain.Add(dict);

                                outputVarible = json_serialiser.Serialize(jsonMain);
                                outputVarible = outputVarible.Replace("\\u0026", "&");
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
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // As in the visit save, an empty first table echoes the request back as the
                    // error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                var objValue1 = new Dictionary<string, object>();
                objValue1.Add("Status", "error");
                objValue1.Add("StatusMsg", ex.Message.ToString());
                objList.Add(objValue1);
                outputVarible = json_serialiser.Serialize(objList);
            }

            return outputVarible;
        }
        #endregion Travel With Parent

        #endregion Visit Details

        #region Orders

        #region Scheme Get
        /// <summary>
        /// Lists the schemes whose eligibility matches the order Amount, with each scheme's
        /// vouchers nested under a Voucher key, so the app can offer scratch cards.
        /// </summary>
        public string Scheme_Get_Details_By_Value(string requestData)
        {

            string outputVarible = "";

            var json_serialiser = new JavaScriptSerializer();
            List<Dictionary<string, object>> objList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> VoucherList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> tblschemes = new List<Dictionary<string, object>>();
            var objValue0 = new Dictionary<string, object>();
            var objValue = new Dictionary<string, object>();

            List<Dictionary<string, object>> jsonMain = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // MAIN DATA TABLE
                    DataTable dtMain = ds.Tables[0];

                    // Check Empty Data
                    if (!dtMain.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMain.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMain.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMain.Columns.Contains("Amount")) throw new Exception("Amount Missing");

                    // Basic Validation of Input
                    string employeeId = Convert.ToString(dtMain.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtMain.Rows[0]["SessionId"]);
                    double Amount = Convert.ToDouble(dtMain.Rows[0]["Amount"]);

                    string[] sp_Parameter = { "@EmployeeId" };
                    object[] obj_Paramter = { employeeId };

                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(sp_Parameter, obj_Paramter);

                    object functionReturn1 = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());

                    if (functionReturn1 != null)
                    {
                        string[] array = Convert.ToString(functionReturn1).Split('|');

                        string session_id = Generate_N_Validate_Session(
                                                    array[0], // DataSourceId
                                                    array[1]); // LoginId

                        if (session_id == sessionId)
                        {
                            // The only input to the scheme lookup is the amount, sent as
                            // @EligibilityPrice; which schemes qualify is decided by the
                            // procedure.
                            string[] sp_Parameter1 = { "@EligibilityPrice" };
                            object[] obj_Paramter1 = { Convert.ToDouble(Amount) };
                            sqlParameters = new List<SqlParameter>();
                            sqlParameters = SqlHelper.Set_SQL_Parameters(sp_Parameter1, obj_Paramter1);
                            DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                                   "SchemeMaster_Get_By_EligibilityPrice", sqlParameters.ToArray());

                            if (dsSchemes.Tables.Count > 0 && dsSchemes.Tables[0].Rows.Count > 0)
                            {

                                // Each scheme row becomes one dictionary; the voucher lookup runs
                                // once per scheme, when its loop reaches the SchemeId column.
                                foreach (DataRow item in dsSchemes.Tables[0].Rows)
                                {
                                    objValue = new Dictionary<string, object>();
                                    VoucherList = new List<Dictionary<string, object>>();
                                    foreach (DataColumn col in dsSchemes.Tables[0].Columns)
                                    {
                                        // Besides being copied like other columns, SchemeId
                                        // triggers the voucher fetch; a blank becomes an empty
                                        // string as in the other columns.
                                        if (col.ColumnName == "SchemeId")
                                        {
                                            objValue.Add(col.ColumnName, item[col] == System.DBNull.Value ? "" : item[col]);

                                            // The row's Quantity column is read here and must fit
                                            // Int16, so a scheme row without Quantity or with a
                                            // DBNull one throws and fails the whole request.
                                            DataSet dsVoucher = SqlHelper.ExecuteDataset(connString, "SchemeVouchers_Get_By_SchemeId_V2", Convert.ToInt64(item["SchemeId"]), Convert.ToInt16(item["Quantity"]));
                                            // When a scheme has no vouchers, no Voucher key is
                                            // added at all, rather than an empty list.
                                            if (dsVoucher.Tables[0].Rows.Count > 0)
                                            {
                                                foreach (DataRow itemVoucher in dsVoucher.Tables[0].Rows)
                                                {
                                                    objValue0 = new Dictionary<string, object>();
                                                    foreach (DataColumn colVoucher in dsVoucher.Tables[0].Columns)
                                                    {
                                                        // ProductImageName is sent as a URL made of
                                                        // sDomainName, the product media path and the
                                                        // trimmed file name; every other voucher column is
                                                        // copied unchanged, DBNull included.
                                                        if (colVoucher.ColumnName == "ProductImageName")
                                                            objValue0.Add(colVoucher.ColumnName, sDomainName + "admin/media/product/" + Convert.ToString(itemVoucher["ProductImageName"]).Trim());
                                                        else
                                                            objValue0.Add(colVoucher.ColumnName, itemVoucher[colVoucher]);
                                                    }
                                                    VoucherList.Add(objValue0);
                                                }
                                                // Dictionary.Add throws on a duplicate key, so a
                                                // scheme column also named Voucher would turn the
                                                // response into an error entry.
                                                objValue.Add("Voucher", VoucherList);
                                            }
                                        }
                                        else
                                            objValue.Add(col.ColumnName, item[col] == System.DBNull.Value ? "" : item[col]);
                                    }
                                    // The scheme dictionary is added only after all its columns
                                    // and vouchers are in place.
                                    tblschemes.Add(objValue);
                                }

                                Dictionary<string, object> dict = new Dictionary<string, object>();

                                dict.Add("Schemes", tblschemes);
                                dict.Add("Status", "success");
                                // The success entry holds the scheme list, the status and a fixed
                                // message for the app to display.
                                dict.Add("StatusMsg", "Select below available scratch cards.");

                                jsonMain.Add(dict);

                                outputVarible = json_serialiser.Serialize(jsonMain);
                                // Restores ampersands escaped by the serializer, for example in
                                // product image URLs or scheme names.
                                outputVarible = outputVarible.Replace("\\u0026", "&");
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
                var objValue1 = new Dictionary<string, object>();
                objValue1.Add("Status", "error");
                objValue1.Add("StatusMsg", ex.Message.ToString());
                objList.Add(objValue1);
                outputVarible = json_serialiser.Serialize(objList);
            }

            // This second replacement runs on every response, the error entry included, and turns
            // any remaining u0026 sequence into an ampersand.
            return outputVarible.Replace("u0026", "&");
        }
        #endregion Scheme Get

        #region Scheme Probability Get
        /// <summary>
        /// Tells the app how much more to order to reach a scheme, by testing whether any scheme is
        /// eligible at the amount plus thirty percent; no scheme rows are returned.
        /// </summary>
        public string Scheme_Get_Details_By_Value_Probability(string requestData)
        {

            string outputVarible = "";

            var json_serialiser = new JavaScriptSerializer();
            List<Dictionary<string, object>> objList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> VoucherList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> tblschemes = new List<Dictionary<string, object>>();
            var objValue0 = new Dictionary<string, object>();
            var objValue = new Dictionary<string, object>();

            List<Dictionary<string, object>> jsonMain = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // MAIN DATA TABLE
                    DataTable dtMain = ds.Tables[0];

                    // Check Empty Data
                    if (!dtMain.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMain.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMain.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMain.Columns.Contains("Amount")) throw new Exception("Amount Missing");

                    // Basic Validation of Input
                    string employeeId = Convert.ToString(dtMain.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtMain.Rows[0]["SessionId"]);
                    double Amount = Convert.ToDouble(dtMain.Rows[0]["Amount"]);

                    string[] sp_Parameter = { "@EmployeeId" };
                    object[] obj_Paramter = { employeeId };

                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(sp_Parameter, obj_Paramter);

                    object functionReturn1 = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());

                    if (functionReturn1 != null)
                    {
                        string[] array = Convert.ToString(functionReturn1).Split('|');

                        string session_id = Generate_N_Validate_Session(
                                                    array[0], // DataSourceId
                                                    array[1]); // LoginId

                        if (session_id == sessionId)
                        {
                            // The extra is thirty percent of the amount: 1000 gives 300, and the
                            // lookup then uses 1300.
                            double extraAmount = (Amount * 30) / 100;
                            Amount = Amount + extraAmount;

                            string[] sp_Parameter1 = { "@EligibilityPrice" };
                            object[] obj_Paramter1 = { Amount };
                            sqlParameters = new List<SqlParameter>();
                            sqlParameters = SqlHelper.Set_SQL_Parameters(sp_Parameter1, obj_Paramter1);
                            DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                                   "SchemeMaster_Get_By_EligibilityPrice", sqlParameters.ToArray());

                            // Only the existence of at least one eligible scheme is checked; which
                            // schemes matched is not passed on to the app.
                            if (dsSchemes.Tables.Count > 0 && dsSchemes.Tables[0].Rows.Count > 0)
                            {
                                Dictionary<string, object> dict = new Dictionary<string, object>();

                                // The extra is formatted with the current culture and no rounding,
                                // so 1001 shows as 300.3.
                                dict.Add("StatusMsg", "Add more ₹" + extraAmount.ToString() + " valued Product and you will get scratch card free.");
                                dict.Add("Status", "success");

                                jsonMain.Add(dict);

                                outputVarible = json_serialiser.Serialize(jsonMain);
                                outputVarible = outputVarible.Replace("\\u0026", "&");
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
                var objValue1 = new Dictionary<string, object>();
                objValue1.Add("Status", "error");
                objValue1.Add("StatusMsg", ex.Message.ToString());
                objList.Add(objValue1);
                outputVarible = json_serialiser.Serialize(objList);
            }

            return outputVarible;

        }
        #endregion Scheme Probability Get

        #region Order Placed
        /// <summary>
        /// Places an order for an authenticated employee: checks that the tour plan detail belongs
        /// to them, saves a header under a new order number, saves the product and scheme lines,
        /// answers with success, and then mails the order.
        /// </summary>
        public string Order_Placed_Via_APP(string requestData)
        {
            string outputVarible = "";

            var json_serialiser = new JavaScriptSerializer();
            List<Dictionary<string, object>> objList = new List<Dictionary<string, object>>();
            var objValue1 = new Dictionary<string, object>();

            String OrderNo = "";
            try
            {
                DataSet ds = convertJsonStringToDataSet(requestData);

                if (ds.Tables[0].Rows.Count > 0)
                {
                    // MAIN DATA TABLE
                    DataTable dtMain = ds.Tables[0];

                    // PRODUCT DATA TABLE
                    DataTable dtProduct = ds.Tables["ProductDetails"];
                    // SCHEME DATA TABLE
                    DataTable dtScheme = ds.Tables.Contains("SchemeDetails") ? ds.Tables["SchemeDetails"] : null;

                    // Check Empty Data
                    if (!dtMain.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // The main table needs these columns to be present; StockistId and TotalAmount
                    // may still be blank, and blanks become 0 further down.
                    if (!dtMain.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMain.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    if (!dtMain.Columns.Contains("StockistId")) throw new Exception("StockistId Missing");
                    if (!dtMain.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    if (!dtMain.Columns.Contains("TotalAmount")) throw new Exception("TotalAmount Missing");
                    if (!dtMain.Columns.Contains("Remark")) throw new Exception("Remark Missing");

                    // Product lines arrive in a ProductDetails table; SchemeDetails is optional,
                    // and when it is absent no scheme lines are saved.
                    if (dtProduct == null || !dtProduct.Columns.Contains("ProductId")) throw new Exception("ProductId Missing in Product Details");

                    // Basic Validation of Input
                    string employeeId = Convert.ToString(dtMain.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtMain.Rows[0]["SessionId"]);

                    string[] sp_Parameter = { "@EmployeeId" };
                    object[] obj_Paramter = { employeeId };

                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(sp_Parameter, obj_Paramter);

                    object functionReturn1 = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());

                    if (functionReturn1 != null)
                    {
                        string[] array = Convert.ToString(functionReturn1).Split('|');

                        string session_id = Generate_N_Validate_Session(
                                                    array[0], // DataSourceId
                                                    array[1]); // LoginId

                        if (session_id == sessionId)
                        {
                            // Convert.ToInt64 throws on a blank or non-numeric EmployeeId or
                            // TourPlanDetailId, which ends as an error entry before anything is
                            // written.
                            Int64 lEmployeeId = Convert.ToInt64(employeeId);
                            Int64 lTourPlanDetailId = Convert.ToInt64(dtMain.Rows[0]["TourPlanDetailId"]);

                            // 1. Check for Empty, Null and Lower Records
                            object functionReturn3 = SqlHelper.ExecuteScalar(connString, "TourPlan_Check_For_Employee_By_EmployeeId_TourPlanDetailId", lEmployeeId, lTourPlanDetailId);
                            // DBNull from the ownership check means the procedure returned a null
                            // value, and this is reported as a mismatch.
                            if (functionReturn3 == DBNull.Value)
                                throw new Exception("Something went wrong. Tour Details by Employee does not match");
                            else
                            {
                                // When the procedure returns no rows the scalar is null,
                                // Convert.ToInt16 makes it 0, and this branch rejects the order
                                // with the same message.
                                if (Convert.ToInt16(functionReturn3) <= 0)
                                {
                                    throw new Exception("Something went wrong. Tour Details by Employee does not match");
                                }
                            }

                            // Place Order
                            // Fetch Basic Values
                            Int64 lStockistID = Convert.ToString(dtMain.Rows[0]["StockistId"]) == "" ? 0 : Convert.ToInt64(dtMain.Rows[0]["StockistId"]);
                            // A blank total becomes 0; the total is stored as sent and is not
                            // recomputed from the line amounts.
                            Double lTotalAmount = Convert.ToString(dtMain.Rows[0]["TotalAmount"]) == "" ? 0 : Convert.ToDouble(dtMain.Rows[0]["TotalAmount"]);
                            String remark = Convert.ToString(dtMain.Rows[0]["Remark"]);

                            // Only a positive tour plan detail id leads to an order; otherwise the
                            // caller gets the Tour Plan Detail error.
                            if (lTourPlanDetailId > 0)
                            {
                                Boolean OrderViaEmployee = true;

                                // Every line is converted here first, so a bad ProductId, Qty,
                                // SchemeId, SchemeOpted or VoucherId throws before the header
                                // exists and no partial order is written.
                                Order_Read_Lines(dtProduct, dtScheme);

                                Int64 iOrderId;
                                // One order at a time takes the next number and saves its header under it
                                lock (OrderNoLock)
                                {
                                    // Taking the number and saving the header under the same lock
                                    // stops two requests in this process from reading the same
                                    // latest number and saving duplicates.
                                    OrderNo = Order_Get_New_OrderNo();
                                    // For Order Header
                                    string[] spOrderParameter = { "@OrderNo", "@TourPlanDetailId", "@EmployeeId", "@StockistId", "@TotalAmount", "@Remark", "@OrderViaEmployee" };
                                    object[] objOrderParameter = { OrderNo, lTourPlanDetailId, lEmployeeId, lStockistID, lTotalAmount, remark,
                                                                     OrderViaEmployee
                                                                 };
                                    sqlParameters = new List<SqlParameter>();
                                    sqlParameters = SqlHelper.Set_SQL_Parameters(spOrderParameter, objOrderParameter);

                                    // The header procedure returns the new order id; a null result
                                    // converts to 0, which the next check reports as an unsaved
                                    // order.
                                    iOrderId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Order_Save_Via_App", sqlParameters.ToArray()));
                                }
                                // Lines are saved one by one after the header; none of these
                                // writes share a transaction.
                                if (iOrderId > 0)
                                {
                                    // For Order Details
                                    foreach (DataRow Data in dtProduct.Rows)
                                    {
                                        // These conversions were already checked by
                                        // Order_Read_Lines, so they cannot throw here for the same
                                        // rows.
                                        Int64 lProductId = Convert.ToInt64(Data["ProductId"]);
                                        // Qty must fit Int16, which means up to 32767 per line.
                                        int iQty = Convert.ToInt16(Data["Qty"]);
                                        // Fetch Amount from product
                                        Double dAmount = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", lProductId));

                                        // A product line with ProductId 0 or less is skipped,
                                        // although its price lookup has already run.
                                        if (lProductId > 0)
                                        {
                                            string[] spOrderDetailParameter = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId" };
                                            object[] objOrderDetailParameter = { iOrderId, lProductId, iQty, dAmount, 
                                                                                 false,
                                                                                 0,
                                                                                 0
                                                                               };
                                            sqlParameters = new List<SqlParameter>();
                                            sqlParameters = SqlHelper.Set_SQL_Parameters(spOrderDetailParameter, objOrderDetailParameter);

                                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", sqlParameters.ToArray());
                                        }
                                    }

                                    // Scheme lines are saved through the same procedure as product
                                    // lines, each marked with its scheme, voucher and opted flag.
                                    if (dtScheme != null)
                                    {
                                        if (dtScheme.Rows.Count > 0)
                                        {
                                            // For Order Schemes
                                            foreach (DataRow Data in dtScheme.Rows)
                                            {
                                                // Scheme rows must provide SchemeId, ProductId,
                                                // SchemeOpted and VoucherId; Order_Read_Lines has
                                                // already converted each of them.
                                                Int64 lSchemeId = Convert.ToInt64(Data["SchemeId"]);
                                                Int64 lProductId = Convert.ToInt64(Data["ProductId"]);
                                                // Each scheme line is saved with quantity 1,
                                                // whatever the request holds, at the product's price
                                                // from the database.
                                                int iQty = 1;
                                                // Fetch Amount from product
                                                Double dAmount = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", lProductId));
                                                // Convert.ToBoolean accepts true or false booleans,
                                                // the strings True and False, or numbers, where 0 is
                                                // false.
                                                bool SchemeOpted = Convert.ToBoolean(Data["SchemeOpted"]);
                                                Int64 VoucherId = Convert.ToInt64(Data["VoucherId"]);

                                                string[] spOrderDetailParameter = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId" };
                                                object[] objOrderDetailParameter = { iOrderId, lProductId, iQty, dAmount, 
                                                                                 SchemeOpted,
                                                                                 VoucherId,
                                                                                 lSchemeId
                                                                               };
                                                sqlParameters = new List<SqlParameter>();
                                                sqlParameters = SqlHelper.Set_SQL_Parameters(spOrderDetailParameter, objOrderDetailParameter);

                                                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", sqlParameters.ToArray());
                                            }
                                        }

                                    }
                                }
                                else
                                    throw new Exception("Something went wrong. Order has not been saved.");

                                // The success entry is added before the mail is built, so the
                                // catch block can tell a mail failure apart from a failed order by
                                // the list already holding an entry.
                                objValue1 = new Dictionary<string, object>();
                                objValue1.Add("Status", "success");
                                objValue1.Add("StatusMsg", "Order has been successfully placed. Order No:" + OrderNo);
                                objList.Add(objValue1);
                                outputVarible = json_serialiser.Serialize(objList);


                                // The order body comes from the saved order id, not from the
                                // request, and is then wrapped by Email_Standard_Template.
                                String ManagerEmailId1 = Helper.Email_Template_Order_Detail(iOrderId, connString);
                                ManagerEmailId1 = Helper.Email_Standard_Template(ManagerEmailId1);

                                // The result must contain at least three pipe-separated parts: the
                                // first becomes the sender and the second and third are added as
                                // recipients; fewer parts throw here and are reported as Mail not
                                // sent.
                                String ManagerEmailId = Convert.ToString(SqlHelper.ExecuteScalar(connString, "Employee_Get_EmailId_RMZM", employeeId));
                                String BPEmailId = Convert.ToString(SqlHelper.ExecuteScalar(connString, "BusinessPartner_Get_EmailId_By_TourPlanDetailId", lTourPlanDetailId));

                                // For a result of the form sender|first|blank the sender is the
                                // first part, and the recipient list is the business partner
                                // address followed by first, since a blank third part is skipped.
                                String[] CC = ManagerEmailId.Split('|');
                                // Recipients are joined with semicolons, starting with the
                                // business partner's address for this tour plan detail.
                                String TO = BPEmailId + (Convert.ToString(CC[1]).Trim().Length == 0 ? "" : ";" + Convert.ToString(CC[1]));
                                TO = TO + (Convert.ToString(CC[2]).Trim().Length == 0 ? "" : ";" + Convert.ToString(CC[2]));

                                // Two fixed order-desk addresses are always appended to the
                                // recipient list.
                                TO = TO + ";orders@orderdesk.example;sales.support@orderdesk.example";

                                // The sender address comes from the first part of the lookup,
                                // while the SMTP_FromEmail setting is passed as a separate
                                // argument to the send call.
                                String FROM = CC[0];

                                Helper.Send_Email_Custom_Sender(
                                    FROM,
                                    ManagerEmailId1,
                                    "Your DrareNix Order No: " + OrderNo,
                                    "",
                                    TO,
                                    ConfigurationManager.AppSettings["SMTP_FromEmail"]);
                            }
                            else
                                throw new Exception("Something went wrong. We cannot find Tour Plan Detail Info.");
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
                // Once the order is placed, a failure of its mail is told in the success entry:
                // a second, error entry would have the app place the order again.
                if (objList.Count > 0)
                    objValue1["StatusMsg"] += " Mail not sent: " + ex.Message.ToString();
                else
                {
                    // Reaching here with an empty list means the order was not completed, so the
                    // only entry is an error entry.
                    objValue1 = new Dictionary<string, object>();
                    objValue1.Add("Status", "error");
                    objValue1.Add("StatusMsg", ex.Message.ToString());
                    objList.Add(objValue1);
                }
                // In both branches the response is a one-element array, whose Status tells the app
                // whether the order exists.
                outputVarible = json_serialiser.Serialize(objList);
            }

            return outputVarible;
        }
        #endregion Order Placed

        #region Order_Get_New_OrderNo
        /// <summary>
        /// Static, so every Service1 instance in the same process shares this lock when numbering
        /// orders.
        /// </summary>
        protected static readonly object OrderNoLock = new object();

        /// <summary>
        /// Reads every product and scheme line as the save will, before the order is saved, so that a wrong line saves nothing.
        /// </summary>
        protected void Order_Read_Lines(DataTable dtProduct, DataTable dtScheme)
        {
            // The values are converted and discarded; this loop exists only to throw on a missing
            // column, DBNull or out-of-range value, such as a Qty above 32767.
            foreach (DataRow Data in dtProduct.Rows) { Convert.ToInt64(Data["ProductId"]); Convert.ToInt16(Data["Qty"]); }
            // The scheme table may be null, in which case only the product lines are checked.
            if (dtScheme != null)
                foreach (DataRow Data in dtScheme.Rows) { Convert.ToInt64(Data["SchemeId"]); Convert.ToInt64(Data["ProductId"]); Convert.ToBoolean(Data["SchemeOpted"]); Convert.ToInt64(Data["VoucherId"]); }
        }

        /// <summary>
        /// Builds the next order number as a financial-year prefix, a slash and a four-digit
        /// counter, continuing from the latest order number stored.
        /// </summary>
        protected String Order_Get_New_OrderNo()
        {
            string BillNo = string.Empty;
            // The procedure's first row is expected to hold the most recent order number in its
            // OrderNo column.
            DataSet dataSet = SqlHelper.ExecuteDataset(connString, "Order_Get_OrderNo_Latest");
            string yearprefix;
            // The financial year starts in April: with a current two-digit year of 24, the prefix
            // is 2425 from April to December and 2324 from January to March.
            if (DateTime.Now.Month < 4)
                yearprefix = DateTime.Now.AddYears(-1).ToString("yy") + DateTime.Now.ToString("yy");
            else
                yearprefix = DateTime.Now.ToString("yy") + DateTime.Now.AddYears(1).ToString("yy");

            string thisYear = yearprefix;
            DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
            string monthName = info.GetAbbreviatedMonthName(DateTime.Now.Month);
            string lastnumber = string.Empty;

            // With no previous order the counter starts at 0001.
            if (dataSet.Tables[0].Rows.Count == 0)
            {
                lastnumber = String.Format("{0:D4}", 1);
            }
            else
            {
                // A DBNull OrderNo converts to an empty string, which restarts the counter below.
                string previousBillNum = dataSet.Tables[0].Rows[0]["OrderNo"].ToString();

                if (previousBillNum == null || previousBillNum == string.Empty)
                {
                    lastnumber = String.Format("{0:D4}", 1);
                }
                else
                {
                    // A number without a slash cannot be continued and also restarts the counter
                    // at 0001.
                    string[] bill = previousBillNum.Split('/');

                    if (bill.Length <= 1)
                    {
                        lastnumber = String.Format("{0:D4}", 1);
                    }
                    else
                    {
                        // When the stored prefix differs from the current financial year,
                        // numbering restarts, so the first order after the change of year gets
                        // 0001.
                        if (thisYear != bill[0])
                        {

                            lastnumber = String.Format("{0:D4}", 1);
                        }
                        else
                        {
                            // The part after the first slash must be numeric; otherwise
                            // Convert.ToInt32 throws, and the order request fails before any
                            // header is saved.
                            int NoValue = Convert.ToInt32(bill[1]);
                            // D4 pads to four digits, so 2425/0007 is followed by 2425/0008; past
                            // 9999 the counter grows to five digits.
                            lastnumber = String.Format("{0:D4}", NoValue + 1);
                        }
                    }
                }
            }

            // The number is only built here; it is not reserved until the caller saves the header
            // while still holding OrderNoLock.
            BillNo = thisYear + "/" + lastnumber;
            return BillNo;
        }
        #endregion Order_Get_New_OrderNo

        #endregion Orders

    }
}
