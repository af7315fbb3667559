/*
 * Serves a mobile app's business-partner operations: saving a new partner, two listing modes,
 * fetching one partner's full record, and deleting one. Every public method takes a JSON request
 * string, turns it into a DataSet through convertJsonStringToDataSet, and reads only the first row
 * of its first table. Each one then checks the caller in the same order: it looks up a login
 * string by EmployeeId, splits it on '|', passes the first two parts to
 * Generate_N_Validate_Session, and compares the result with the SessionId sent. Only a matching
 * session reaches the stored-procedure calls through SqlHelper and connString. Any exception
 * thrown inside the try block is caught and returned as a JSON array holding one object with
 * Status "error" and the exception message as StatusMsg, so failures come back as normal return
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Data;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Data.SqlClient;

using System.Web;
using System.Globalization;

namespace SynoLia
{
  public partial class Service1 : IService1
  {
    /// <summary>
    /// Registers a business partner sent by the app, creates a login row for it, and returns a JSON
    /// array holding one Status/StatusMsg object. All 31 listed input columns must exist, even when
    /// the app has no value for them. The order is: column checks, login lookup, place lookups,
    /// session check, duplicate check, then the save.
    /// </summary>
    public string BusinessPartner_Save_Via_App(string requestData)
    {
      string outMessage = "";
      System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
      List<Dictionary<string, object>> dbResponseInfo = new List<Dictionary<string, object>>();
      Dictionary<string, object> dbResponseInfoObject;
      List<Dictionary<string, object>> userdbResponseInfo = new List<Dictionary<string, object>>();
      Dictionary<string, object> dbUserResponseInfoObject;
      try
      {
        // A request with no tables makes Tables[0] throw. The catch block below turns that into an
        // error response like any other failure.
        DataSet decrypted_DS = convertJsonStringToDataSet(requestData);
        // When the first table has no rows, the else branch puts the raw request text into the
        // error message.
        if (decrypted_DS.Tables[0].Rows.Count > 0)
        {
          DataTable inputdataTable = decrypted_DS.Tables[0];
          // Each missing column stops the request at the first gap, so only one missing name is
          // reported per call. DataColumnCollection.Contains ignores case, which is why the check
          // for "SessionID" also matches the "SessionId" read below.
          if (!inputdataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
          if (!inputdataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
          if (!inputdataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
          if (!inputdataTable.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
          if (!inputdataTable.Columns.Contains("Code")) throw new Exception("Code Missing");
          if (!inputdataTable.Columns.Contains("FirstName")) throw new Exception("FirstName Missing");
          if (!inputdataTable.Columns.Contains("MiddleName")) throw new Exception("MiddleName Missing");
          if (!inputdataTable.Columns.Contains("LastName")) throw new Exception("LastName Missing");
          if (!inputdataTable.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");
          if (!inputdataTable.Columns.Contains("RegistrationDate")) throw new Exception("RegistrationDate Missing");
          if (!inputdataTable.Columns.Contains("SchemeOpted")) throw new Exception("SchemeOpted Missing");
          if (!inputdataTable.Columns.Contains("BusinessName")) throw new Exception("BusinessName Missing");
          if (!inputdataTable.Columns.Contains("Phone1")) throw new Exception("Phone1 Missing");
          if (!inputdataTable.Columns.Contains("Phone2")) throw new Exception("Phone2 Missing");
          if (!inputdataTable.Columns.Contains("Address1")) throw new Exception("Address1 Missing");
          if (!inputdataTable.Columns.Contains("Address2")) throw new Exception("Address2 Missing");
          if (!inputdataTable.Columns.Contains("Landmark")) throw new Exception("Landmark Missing");
          if (!inputdataTable.Columns.Contains("StateName")) throw new Exception("StateName Missing");
          if (!inputdataTable.Columns.Contains("CityName")) throw new Exception("CityName Missing");
          if (!inputdataTable.Columns.Contains("PinCode")) throw new Exception("PinCode Missing");
          if (!inputdataTable.Columns.Contains("CityAreaName")) throw new Exception("CityAreaName Missing");
          if (!inputdataTable.Columns.Contains("Latitude")) throw new Exception("Latitude Missing");
          if (!inputdataTable.Columns.Contains("Longitude")) throw new Exception("Longitude Missing");
          if (!inputdataTable.Columns.Contains("PANCardNo")) throw new Exception("PANCardNo Missing");
          if (!inputdataTable.Columns.Contains("DLNo")) throw new Exception("DLNo Missing");
          if (!inputdataTable.Columns.Contains("EmailId")) throw new Exception("EmailId Missing");
          if (!inputdataTable.Columns.Contains("BestDaytoVisit")) throw new Exception("BestDaytoVisit Missing");
          if (!inputdataTable.Columns.Contains("BusinessCapacity")) throw new Exception("BusinessCapacity Missing");
          if (!inputdataTable.Columns.Contains("Classification")) throw new Exception("Classification Missing");
          if (!inputdataTable.Columns.Contains("CreditDays")) throw new Exception("CreditDays Missing");
          if (!inputdataTable.Columns.Contains("CreditLimit")) throw new Exception("CreditLimit Missing");
          if (!inputdataTable.Columns.Contains("SiteLocation")) throw new Exception("SiteLocation Missing");

          // Convert.ToString turns DBNull into an empty string. Empty numeric fields therefore
          // pass this point and fail later, when Convert.ToInt64 or Convert.ToInt16 throws a
          // FormatException that becomes the StatusMsg.
          string txt_EmployeeId = Convert.ToString(inputdataTable.Rows[0]["EmployeeId"]);
          string txt_SessionId = Convert.ToString(inputdataTable.Rows[0]["SessionId"]);
          string sh_BusinessPartnerId = Convert.ToString(inputdataTable.Rows[0]["BusinessPartnerId"]);
          string txt_Code = Convert.ToString(inputdataTable.Rows[0]["Code"]);
          string txt_FirstName = Convert.ToString(inputdataTable.Rows[0]["FirstName"]);
          string txt_MiddleName = Convert.ToString(inputdataTable.Rows[0]["MiddleName"]);
          string txt_LastName = Convert.ToString(inputdataTable.Rows[0]["LastName"]);
          string ddl_CustomerTypeId = Convert.ToString(inputdataTable.Rows[0]["CustomerTypeId"]);
          string txt_RegistrationDate = Convert.ToString(inputdataTable.Rows[0]["RegistrationDate"]);
          string ddl_bus_schemeoptedon_new = Convert.ToString(inputdataTable.Rows[0]["SchemeOpted"]);
          string txt_BusinessName = Convert.ToString(inputdataTable.Rows[0]["BusinessName"]);
          string txt_Phone1 = Convert.ToString(inputdataTable.Rows[0]["Phone1"]);
          string txt_Phone2 = Convert.ToString(inputdataTable.Rows[0]["Phone2"]);
          string txt_Address1 = Convert.ToString(inputdataTable.Rows[0]["Address1"]);
          string txt_Address2 = Convert.ToString(inputdataTable.Rows[0]["Address2"]);
          string txt_Landmark = Convert.ToString(inputdataTable.Rows[0]["Landmark"]);
          string txt_StateName = Convert.ToString(inputdataTable.Rows[0]["StateName"]);
          string txt_CityName = Convert.ToString(inputdataTable.Rows[0]["CityName"]);
          string txt_PinCode = Convert.ToString(inputdataTable.Rows[0]["PinCode"]);
          string txt_CityAreaName = Convert.ToString(inputdataTable.Rows[0]["CityAreaName"]);
          string txt_Latitude = Convert.ToString(inputdataTable.Rows[0]["Latitude"]);
          string txt_Longitude = Convert.ToString(inputdataTable.Rows[0]["Longitude"]);
          string txt_PANCardNo = Convert.ToString(inputdataTable.Rows[0]["PANCardNo"]);
          string txt_DLNo = Convert.ToString(inputdataTable.Rows[0]["DLNo"]);
          string txt_EmailId = Convert.ToString(inputdataTable.Rows[0]["EmailId"]);
          string txt_BestDaytoVisit = Convert.ToString(inputdataTable.Rows[0]["BestDaytoVisit"]);
          string txt_BusinessCapacity = Convert.ToString(inputdataTable.Rows[0]["BusinessCapacity"]);
          string txt_Classification = Convert.ToString(inputdataTable.Rows[0]["Classification"]);
          string txt_CreditDays = Convert.ToString(inputdataTable.Rows[0]["CreditDays"]);
          string txt_CreditLimit = Convert.ToString(inputdataTable.Rows[0]["CreditLimit"]);
          string txt_SiteLocation = Convert.ToString(inputdataTable.Rows[0]["SiteLocation"]);

          String[] paramKeysSelect1 = { "@EmployeeId" };
          object[] paramValuesSelect1 = { txt_EmployeeId };
          List<System.Data.SqlClient.SqlParameter> sqlParams = new List<System.Data.SqlClient.SqlParameter>();
          sqlParams = SqlHelper.Set_SQL_Parameters(paramKeysSelect1, paramValuesSelect1);
          // A null scalar means no login row matched this EmployeeId, and the request is rejected
          // in the else branch below. The non-null value is expected to hold at least two
          // '|'-separated parts.
          object loginString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
          if (loginString != null)
          {
            // The place names are resolved in a chain. The state id scopes the city lookup, and
            // the city id scopes the area lookup. A non-numeric EmployeeId throws here, before the
            // session is compared.
            long stateId = State_Id_Get_By_StateName(txt_StateName, Convert.ToInt64(txt_EmployeeId));
            long cityId = City_Id_Get_By_CityName(txt_CityName, stateId, Convert.ToInt64(txt_EmployeeId));
            long cityareaId = CityArea_Id_Get_By_CityAreaName(txt_CityAreaName, cityId, Convert.ToInt64(txt_EmployeeId));

            // If the login string has no '|', loginstr[1] throws IndexOutOfRangeException, which
            // is reported as an error response.
            String[] loginstr = Convert.ToString(loginString).Split('|');
            string sesID = Generate_N_Validate_Session(loginstr[0], loginstr[1]);

            // The comparison is an exact, case-sensitive string equality between the recomputed
            // session and the one sent by the app.
            if (sesID == txt_SessionId)
            {
              // Only the exact text "Yes" sets the flag. "yes", "Y" or an empty value all store
              // false.
              bool schemePlan = (ddl_bus_schemeoptedon_new == "Yes") ? true : false;
              // The duplicate check runs with the resolved state and city ids, not the names, so
              // the same business in another city is not counted. A non-zero count ends the
              // request with the "already exists" error.
              int dupcount = BusinessPartner_CheckDuplicate(Convert.ToInt64(sh_BusinessPartnerId), txt_Code, txt_BusinessName, Convert.ToInt64(stateId), Convert.ToInt64(cityId));

              if (dupcount <= 0)
              {
                // The registration date must be exactly two-digit day, two-digit month and
                // four-digit year, separated by slashes. A value such as 5/3 with a year, or one
                // with a time part, throws FormatException, and nothing is saved.
                DateTime dob = DateTime.ParseExact(txt_RegistrationDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                // Keys and values are matched by position in the two arrays, so adding or moving a
                // parameter means editing both arrays at the same index.
                String[] paramKeysSelect = { "@BusinessPartnerId", "@Code", "@FirstName", "@MiddleName", "@LastName",
                                                                             "@CustomerType", "@RegistrationDate","@SchemeOpted", "@BusinessName","@Phone1","@Phone2","@Address1","@Address2",
                                                                             "@Landmark","@StateId","@CityId","@PinCode","@AreaTerritoryId","@CityAreaId","@Latitude","@Longitude",
                                                                             "@PANCardNo","@DLNo","@Remark","@EmployeeId","@EmailId","@BestDaytoVisit","@BusinessCapacity","@Clasification",
                                                                             "@CreditDays","@CreditLimit","@SiteLocation"
                            };
                // CustomerTypeId is narrowed to Int16, so values above 32767 overflow.
                // AreaTerritoryId is always sent as 0, and the remark is a fixed text marking the
                // record as created through the app.
                Object[] paramValuesSelect = { Convert.ToInt64(sh_BusinessPartnerId), txt_Code, txt_FirstName, txt_MiddleName, txt_LastName,
                                                                             Convert.ToInt16(ddl_CustomerTypeId), dob,schemePlan, txt_BusinessName,txt_Phone1,txt_Phone2,txt_Address1,txt_Address2,
                                                                             txt_Landmark,Convert.ToInt64(stateId),Convert.ToInt64(cityId),txt_PinCode,0,Convert.ToInt64(cityareaId), txt_Latitude, txt_Longitude,
                                                                             txt_PANCardNo,txt_DLNo,"Business Partner Registered via APP",Convert.ToInt64(txt_EmployeeId),txt_EmailId,txt_BestDaytoVisit,txt_BusinessCapacity, txt_Classification,
                                                                             txt_CreditDays,txt_CreditLimit,txt_SiteLocation
                        };
                List<System.Data.SqlClient.SqlParameter> sqlParams1 = new List<System.Data.SqlClient.SqlParameter>();
                sqlParams1 = SqlHelper.Set_SQL_Parameters(paramKeysSelect, paramValuesSelect);
                // The save procedure's scalar result is read as the new partner id. A null result
                // converts to 0, and a non-numeric result throws.
                long outBusinessPartnerId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Save", sqlParams1.ToArray()));
                // A login row is created only when the save returned a positive id. The success
                // response below is built after this block either way.
                if (outBusinessPartnerId > 0)
                {
                  // The login is created with an empty password and a fixed remark.
                  String[] paramKeysLogin = { "@BusinessPartnerId", "@Password", "Remark" };
                  Object[] paramValuesLogin = { outBusinessPartnerId, "", "Business Partner Login Created" };
                  sqlParams = new List<System.Data.SqlClient.SqlParameter>();
                  sqlParams = SqlHelper.Set_SQL_Parameters(paramKeysLogin, paramValuesLogin);
                  SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "BusinessPartner_Login_Save", sqlParams.ToArray());
                }
                // On success the reply is a single-element array, for example
                // [{"Status":"success","StatusMsg":"Business Partner successfully created"}].
                dbResponseInfoObject = new Dictionary<string, object>();
                dbResponseInfoObject.Add("Status", "success");
                dbResponseInfoObject.Add("StatusMsg", "Business Partner successfully created");
                dbResponseInfo.Add(dbResponseInfoObject);
                outMessage = jsonSerializer.Serialize(dbResponseInfo);
              }
              else
              {
                throw new Exception("Business Partner already exists for selected State and City");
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
        // Every error path produces the same shape as success, with Status "error", so the app has
        // to read Status rather than rely on a transport failure.
        dbResponseInfoObject = new Dictionary<string, object>();
        dbResponseInfoObject.Add("Status", "error");
        dbResponseInfoObject.Add("StatusMsg", ex.Message.ToString());
        dbResponseInfo.Add(dbResponseInfoObject);
        outMessage = jsonSerializer.Serialize(dbResponseInfo);
      }
      return outMessage;
    }

    /// <summary>
    /// Returns how many existing partners the duplicate procedure reports for this code, name,
    /// state and city. The id of the partner being saved is passed as well. The caller treats any
    /// result above zero as a duplicate.
    /// </summary>
    protected int BusinessPartner_CheckDuplicate(long BusinessPartnerId, string Code, string BusinessName, long StateId, long CityId)
    {
      String[] paramKeysSelect = { "@BusinessPartnerId", "@Code", "@BusinessName", "@StateId", "@CityId" };
      Object[] paramValuesSelect = { BusinessPartnerId, Code, BusinessName, StateId, CityId };
      List<System.Data.SqlClient.SqlParameter> sqlParams1 = new List<System.Data.SqlClient.SqlParameter>();
      sqlParams1 = SqlHelper.Set_SQL_Parameters(paramKeysSelect, paramValuesSelect);
      // Convert.ToInt16 maps a null scalar to 0, which the caller reads as "no duplicate". A count
      // above 32767 would throw OverflowException.
      return Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_CheckDuplicate", sqlParams1.ToArray()));
    }

    /// <summary>
    /// Returns one page of business partners for an employee, filtered by SearchText. Each entry
    /// carries only a fixed set of columns, and a TotalRecords figure is taken from the procedure's
    /// RecordCount column. Success returns
    /// [{"responseData":[...],"Status":"success","TotalRecords":"n"}]. An empty result is reported
    /// as the error "No Records Found.".
    /// </summary>
    public string BusinessPartner_Get_List(string requestData)
    {
      String outMessage = "";
      System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
      List<Dictionary<string, object>> dbResponseInfo = new List<Dictionary<string, object>>();
      Dictionary<string, object> dbResponseInfoObject;
      List<Dictionary<string, object>> userdbResponseInfo = new List<Dictionary<string, object>>();
      try
      {
        DataSet decrypted_DS = convertJsonStringToDataSet(requestData);
        if (decrypted_DS.Tables[0].Rows.Count > 0)
        {
          DataTable inputdataTable = decrypted_DS.Tables[0];
          if (!inputdataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
          if (!inputdataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
          if (!inputdataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
          if (!inputdataTable.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
          if (!inputdataTable.Columns.Contains("SearchText")) throw new Exception("SearchText Missing");
          if (!inputdataTable.Columns.Contains("PageIndex")) throw new Exception("PageIndex Missing");
          string txt_EmployeeId = Convert.ToString(inputdataTable.Rows[0]["EmployeeId"]);
          string txt_SessionId = Convert.ToString(inputdataTable.Rows[0]["SessionId"]);
          string sh_BusinessPartnerId = Convert.ToString(inputdataTable.Rows[0]["BusinessPartnerId"]);
          String[] paramKeys11 = { "@EmployeeId" };
          object[] paramValues11 = { txt_EmployeeId };
          // TotalRecords stays "0" unless a RecordCount column is present in the result.
          long totalrecords = 0;
          List<System.Data.SqlClient.SqlParameter> sqlParams = new List<System.Data.SqlClient.SqlParameter>();
          sqlParams = SqlHelper.Set_SQL_Parameters(paramKeys11, paramValues11);
          object loginString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
          if (loginString != null)
          {
            String[] loginstr = Convert.ToString(loginString).Split('|');
            string sesID = Generate_N_Validate_Session(loginstr[0], loginstr[1]);
            if (sesID == txt_SessionId)
            {

              // PageIndex is parsed as Int16, so a non-numeric or empty value, or one above 32767,
              // throws and becomes an error response.
              int pageIndex = Convert.ToInt16(Convert.ToString(inputdataTable.Rows[0]["PageIndex"]));
              // The page size is fixed at 10 rows per call and cannot be set by the app.
              int pageSize = 10;
              string searchString = Convert.ToString(inputdataTable.Rows[0]["SearchText"]);
              // The procedure arguments are passed by position in this order: partner id, employee
              // id, page index, page size, search text.
              DataSet dsBusinessPartners = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_List_4_App_By_EmployeeId", Convert.ToInt64(sh_BusinessPartnerId), Convert.ToInt64(txt_EmployeeId), pageIndex, pageSize, searchString);

              // Both a missing table and an empty table count as "No Records Found.".
              if (dsBusinessPartners.Tables.Count > 0 && dsBusinessPartners.Tables[0].Rows.Count > 0)
              {
                foreach (DataRow dr in dsBusinessPartners.Tables[0].Rows)
                {
                  dbResponseInfoObject = new Dictionary<string, object>();
                  foreach (DataColumn dc in dsBusinessPartners.Tables[0].Columns)
                  {
                    // Only the named columns are copied into each entry, and any other column the
                    // procedure returns is dropped. RecordCount is not copied; it overwrites
                    // totalrecords, so the value from the last row is the one reported.
                    // BusinessName, StateName and CityName are converted to strings, which turns
                    // DBNull into "". The other copied columns keep their database type.
                    if (Convert.ToString(dc.ColumnName) == "RecordCount")
                      totalrecords = Convert.ToInt64(dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "Code")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "FirstName")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "LastName")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "BusinessName")
                      dbResponseInfoObject.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                    else if (Convert.ToString(dc.ColumnName) == "EmailId")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "StateName")
                      dbResponseInfoObject.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                    else if (Convert.ToString(dc.ColumnName) == "CityName")
                      dbResponseInfoObject.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                    else if (Convert.ToString(dc.ColumnName) == "Landmark")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "Phone1")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "IsApproved")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                  }
                  dbResponseInfo.Add(dbResponseInfoObject);
                }
                // The rows are wrapped in one envelope object, and the envelope is itself put in a
                // one-element array before serializing.
                dbResponseInfoObject = new Dictionary<string, object>();
                dbResponseInfoObject.Add("responseData", dbResponseInfo);
                dbResponseInfoObject.Add("Status", "success");
                // TotalRecords is sent as a string, for example "37", not as a JSON number.
                dbResponseInfoObject.Add("TotalRecords", totalrecords.ToString());
                userdbResponseInfo.Add(dbResponseInfoObject);
                outMessage = jsonSerializer.Serialize(userdbResponseInfo);
                outMessage = outMessage.Replace("\\u0026", "&");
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
        dbResponseInfoObject = new Dictionary<string, object>();
        dbResponseInfoObject.Add("Status", "error");
        dbResponseInfoObject.Add("StatusMsg", ex.Message.ToString());
        dbResponseInfo.Add(dbResponseInfoObject);
        outMessage = jsonSerializer.Serialize(dbResponseInfo);
      }
      // This second replacement runs on both success and error output, replacing any remaining
      // "u0026" text with '&'.
      return outMessage.Replace("u0026", "&");
    }

    /// <summary>
    /// Returns every business partner linked to the employee, with no paging or search. Each entry
    /// holds a fixed set of six columns: id, first name, last name, business name, customer type
    /// name and area name. The request needs only the three identity columns.
    /// </summary>
    public string BusinessPartner_Get_List_All(string requestData)
    {
      String outMessage = "";
      System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
      List<Dictionary<string, object>> dbResponseInfo = new List<Dictionary<string, object>>();
      Dictionary<string, object> dbResponseInfoObject;
      List<Dictionary<string, object>> userdbResponseInfo = new List<Dictionary<string, object>>();
      try
      {
        DataSet decrypted_DS = convertJsonStringToDataSet(requestData);
        if (decrypted_DS.Tables[0].Rows.Count > 0)
        {
          DataTable inputdataTable = decrypted_DS.Tables[0];
          if (!inputdataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
          if (!inputdataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
          if (!inputdataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

          string txt_EmployeeId = Convert.ToString(inputdataTable.Rows[0]["EmployeeId"]);
          string txt_SessionId = Convert.ToString(inputdataTable.Rows[0]["SessionId"]);
          String[] paramKeys11 = { "@EmployeeId" };
          object[] paramValues11 = { txt_EmployeeId };

          List<System.Data.SqlClient.SqlParameter> sqlParams = new List<System.Data.SqlClient.SqlParameter>();
          sqlParams = SqlHelper.Set_SQL_Parameters(paramKeys11, paramValues11);
          object loginString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
          if (loginString != null)
          {
            String[] loginstr = Convert.ToString(loginString).Split('|');
            string sesID = Generate_N_Validate_Session(loginstr[0], loginstr[1]);
            if (sesID == txt_SessionId)
            {
              // Only the employee id is passed, so the result depends on the procedure's own
              // filtering for that employee.
              DataSet dsBusinessPartners = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_All_List_4_App_By_EmployeeId", Convert.ToInt64(txt_EmployeeId));

              if (dsBusinessPartners.Tables.Count > 0 && dsBusinessPartners.Tables[0].Rows.Count > 0)
              {
                foreach (DataRow dr in dsBusinessPartners.Tables[0].Rows)
                {
                  dbResponseInfoObject = new Dictionary<string, object>();
                  foreach (DataColumn dc in dsBusinessPartners.Tables[0].Columns)
                  {
                    // Columns not named here are dropped. BusinessName and CustomerTypeName become
                    // strings, and a DBNull AreaName is sent as an empty string instead of null.
                    if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "FirstName")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "LastName")
                      dbResponseInfoObject.Add(dc.ColumnName, dr[dc]);
                    else if (Convert.ToString(dc.ColumnName) == "BusinessName")
                      dbResponseInfoObject.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                    else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName")
                      dbResponseInfoObject.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                    else if (Convert.ToString(dc.ColumnName) == "AreaName")
                      dbResponseInfoObject.Add(dc.ColumnName, (dr[dc] == DBNull.Value) ? "" : Convert.ToString(dr[dc]));
                  }
                  dbResponseInfo.Add(dbResponseInfoObject);
                }
                // The envelope here has responseData and Status but no TotalRecords key, unlike
                // the paged list.
                dbResponseInfoObject = new Dictionary<string, object>();
                dbResponseInfoObject.Add("responseData", dbResponseInfo);
                dbResponseInfoObject.Add("Status", "success");
                userdbResponseInfo.Add(dbResponseInfoObject);
                outMessage = jsonSerializer.Serialize(userdbResponseInfo);
                outMessage = outMessage.Replace("\\u0026", "&");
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
        dbResponseInfoObject = new Dictionary<string, object>();
        dbResponseInfoObject.Add("Status", "error");
        dbResponseInfoObject.Add("StatusMsg", ex.Message.ToString());
        dbResponseInfo.Add(dbResponseInfoObject);
        outMessage = jsonSerializer.Serialize(dbResponseInfo);
      }
      return outMessage.Replace("u0026", "&");
    }

    /// <summary>
    /// Returns the full record for one business partner, copying every column the procedure
    /// returns, with all values sent as strings. The reply wraps the row list in the same
    /// responseData/Status envelope used by the list methods.
    /// </summary>
    public string BusinessPartner_Get_List_By_BusinessPartnerId(string requestData)
    {
      String outMessage = "";
      System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
      List<Dictionary<string, object>> dbResponseInfo = new List<Dictionary<string, object>>();
      Dictionary<string, object> dbResponseInfoObject;
      List<Dictionary<string, object>> userdbResponseInfo = new List<Dictionary<string, object>>();
      try
      {
        DataSet decrypted_DS = convertJsonStringToDataSet(requestData);
        if (decrypted_DS.Tables[0].Rows.Count > 0)
        {
          DataTable inputdataTable = decrypted_DS.Tables[0];
          if (!inputdataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
          if (!inputdataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
          if (!inputdataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
          if (!inputdataTable.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");

          string txt_EmployeeId = Convert.ToString(inputdataTable.Rows[0]["EmployeeId"]);
          string txt_SessionId = Convert.ToString(inputdataTable.Rows[0]["SessionId"]);
          string sh_BusinessPartnerId = Convert.ToString(inputdataTable.Rows[0]["BusinessPartnerId"]);
          String[] paramKeys11 = { "@EmployeeId" };
          object[] paramValues11 = { txt_EmployeeId };

          List<System.Data.SqlClient.SqlParameter> sqlParams = new List<System.Data.SqlClient.SqlParameter>();
          sqlParams = SqlHelper.Set_SQL_Parameters(paramKeys11, paramValues11);
          object loginString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
          if (loginString != null)
          {
            String[] loginstr = Convert.ToString(loginString).Split('|');
            string sesID = Generate_N_Validate_Session(loginstr[0], loginstr[1]);
            if (sesID == txt_SessionId)
            {
              // The partner id comes straight from the request. Any logged-in employee with a
              // valid session can ask for any id.
              DataSet dsBusinessPartners = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get", Convert.ToInt64(sh_BusinessPartnerId));

              if (dsBusinessPartners.Tables.Count > 0 && dsBusinessPartners.Tables[0].Rows.Count > 0)
              {
                foreach (DataRow dr in dsBusinessPartners.Tables[0].Rows)
                {
                  dbResponseInfoObject = new Dictionary<string, object>();
                  foreach (DataColumn dc in dsBusinessPartners.Tables[0].Columns)
                  {
                    // Creation, approval and registration dates are formatted as dd/MM/yyyy, and
                    // an empty or null date becomes "". SchemeOpted is turned from a boolean into
                    // "Yes" or "No", with null treated as "No". Every other column, including
                    // numbers, is sent as its string form, with DBNull as "".
                    if (dc.ColumnName == "CreatedDateTime" || dc.ColumnName == "ApprovalDateTime" || dc.ColumnName == "RegistrationDate")
                      dbResponseInfoObject.Add(dc.ColumnName, (Convert.ToString(dr[dc]) == "") ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                    else if (dc.ColumnName == "SchemeOpted")
                      dbResponseInfoObject.Add(dc.ColumnName, (Convert.ToString(dr[dc]) == "") ? "No" : (Convert.ToBoolean(dr[dc]) == true ? "Yes" : "No"));
                    else
                      dbResponseInfoObject.Add(dc.ColumnName, (Convert.ToString(dr[dc]) == "") ? "" : Convert.ToString(dr[dc]));
                  }
                  dbResponseInfo.Add(dbResponseInfoObject);
                }
                dbResponseInfoObject = new Dictionary<string, object>();
                dbResponseInfoObject.Add("responseData", dbResponseInfo);
                dbResponseInfoObject.Add("Status", "success");
                userdbResponseInfo.Add(dbResponseInfoObject);
                outMessage = jsonSerializer.Serialize(userdbResponseInfo);
                outMessage = outMessage.Replace("\\u0026", "&");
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
        dbResponseInfoObject = new Dictionary<string, object>();
        dbResponseInfoObject.Add("Status", "error");
        dbResponseInfoObject.Add("StatusMsg", ex.Message.ToString());
        dbResponseInfo.Add(dbResponseInfoObject);
        outMessage = jsonSerializer.Serialize(dbResponseInfo);
      }
      return outMessage.Replace("u0026", "&");
    }

    /// <summary>
    /// Deletes one business partner by id after the usual session check. It returns
    /// [{"Status":"success","StatusMsg":"Business Partner successfully deleted."}] on success.
    /// </summary>
    public string BusinessPartner_Delete_By_BusinessPartnerId(string requestData)
    {
      String outMessage = "";
      System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
      List<Dictionary<string, object>> dbResponseInfo = new List<Dictionary<string, object>>();
      Dictionary<string, object> dbResponseInfoObject;
      List<Dictionary<string, object>> userdbResponseInfo = new List<Dictionary<string, object>>();
      try
      {
        DataSet decrypted_DS = convertJsonStringToDataSet(requestData);
        if (decrypted_DS.Tables[0].Rows.Count > 0)
        {
          DataTable inputdataTable = decrypted_DS.Tables[0];
          if (!inputdataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
          if (!inputdataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
          if (!inputdataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
          if (!inputdataTable.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");

          string txt_EmployeeId = Convert.ToString(inputdataTable.Rows[0]["EmployeeId"]);
          string txt_SessionId = Convert.ToString(inputdataTable.Rows[0]["SessionId"]);
          String[] paramKeys11 = { "@EmployeeId" };
          object[] paramValues11 = { txt_EmployeeId };

          List<System.Data.SqlClient.SqlParameter> sqlParams = new List<System.Data.SqlClient.SqlParameter>();
          sqlParams = SqlHelper.Set_SQL_Parameters(paramKeys11, paramValues11);
          object loginString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
          if (loginString != null)
          {
            String[] loginstr = Convert.ToString(loginString).Split('|');
            string sesID = Generate_N_Validate_Session(loginstr[0], loginstr[1]);
            if (sesID == txt_SessionId)
            {
              // The id is converted directly from the row value. An empty or non-numeric
              // BusinessPartnerId throws FormatException, which is reported as an error.
              long BusinessPartnerId = Convert.ToInt64(inputdataTable.Rows[0]["BusinessPartnerId"]);
              String[] paramKeysSelect = { "@BusinessPartnerId" };
              Object[] paramValuesSelect = { BusinessPartnerId };

              sqlParams = new List<System.Data.SqlClient.SqlParameter>();
              sqlParams = SqlHelper.Set_SQL_Parameters(paramKeysSelect, paramValuesSelect);
              // The affected-row count from ExecuteNonQuery is discarded, so an id that matches no
              // partner still produces the success message.
              SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Delete", sqlParams.ToArray());

              // The success reply is built in userdbResponseInfo, while errors go through
              // dbResponseInfo. Both serialize to the same one-element array shape.
              dbResponseInfoObject = new Dictionary<string, object>();
              dbResponseInfoObject.Add("Status", "success");
              dbResponseInfoObject.Add("StatusMsg", "Business Partner successfully deleted.");
              userdbResponseInfo.Add(dbResponseInfoObject);
              outMessage = jsonSerializer.Serialize(userdbResponseInfo);
              outMessage = outMessage.Replace("\\u0026", "&");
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
        dbResponseInfoObject = new Dictionary<string, object>();
        dbResponseInfoObject.Add("Status", "error");
        dbResponseInfoObject.Add("StatusMsg", ex.Message.ToString());
        dbResponseInfo.Add(dbResponseInfoObject);
        outMessage = jsonSerializer.Serialize(dbResponseInfo);
      }
      // Unlike the three query methods, the returned text gets no extra "u0026" replacement at
      // this point.
      return outMessage;
    }
  }
}
