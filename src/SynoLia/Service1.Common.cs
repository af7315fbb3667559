/*
 * Holds the helpers that the partial Service1 shares: settings read when an instance is built, the
 * parsing of a request into a DataSet, a session value, a distance, and the lookup of state, city
 * and area ids through stored procedures run by SqlHelper.
 */
using System;
using System.Configuration;
using System.Data;
using Newtonsoft.Json;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// A missing connString entry throws NullReferenceException here, as each Service1 is
        /// built, so no operation can run.
        /// </summary>
        string connString = ConfigurationManager.ConnectionStrings["connString"].ConnectionString;
        string sDomainName = ConfigurationManager.AppSettings["domainName"];

        /// <summary>
        /// The request is a JSON object whose properties are tables, each an array of row objects.
        /// </summary>
        protected DataSet convertJsonStringToDataSet(string requestData)
        {
            return JsonConvert.DeserializeObject<DataSet>(requestData);
        }

        /// <summary>
        /// The session of a login: the value that a caller's SessionId must equal.
        /// </summary>
        protected string Generate_N_Validate_Session(string DataSourceId, string LoginId)
        {
            // Nothing is stored: the value is computed from the two ids joined by a bar, so
            // DataSourceId 3 and LoginId 7 give the encryption of "3|7".
            return CryptorEngine.Encrypt(DataSourceId + "|" + LoginId, true);
        }

        /// <summary>
        /// Great-circle (haversine) distance between two positions, in kilometres.
        /// </summary>
        protected double CalculateDistanceInKms(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // 6371 is the Earth's mean radius in km; one degree of latitude along a meridian gives
            // about 111.19 km.
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        #region State, City and Area
        protected long State_Id_Get_By_StateName(string StateName, long EmployeeId)
        {
            // When no row comes back, the null result converts to 0; a NULL id gives DBNull, which
            // throws InvalidCastException.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "StateMaster_Get_Id_By_StateName", StateName, EmployeeId));
        }

        protected long City_Id_Get_By_CityName(string CityName, long StateId, long EmployeeId)
        {
            return Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "CityMaster_Get_Id_By_CityName", CityName, StateId, EmployeeId));
        }

        protected long CityArea_Id_Get_By_CityAreaName(string CityAreaName, long CityId, long EmployeeId)
        {
            return Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "CityAreaMaster_Get_Id_By_CityAreaName", CityAreaName, CityId, EmployeeId));
        }
        #endregion
    }
}
