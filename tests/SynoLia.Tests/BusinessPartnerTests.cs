/*
 * Exercises the business-partner endpoints of Service1 against the database. Each test seeds rows
 * through Data, sends a JSON request built by Data.Request, and reads the first element of the
 * returned JSON array with Data.Answer. One employee and one app session per class instance
 * identify every request. Registration builds the full app-side registration row, and Identify
 * builds the short row used for lookups and deletion. Save tests check the stored rows with direct
 * SQL, while the list, detail and delete tests check what the service sends back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SynoLia.Tests
{
    public class BusinessPartnerTests
    {
        readonly Service1 service = new Service1();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own employee. The list
        /// tests depend on this, because they expect to see only the partners they create for this
        /// employee.
        /// </summary>
        readonly long employee = Data.Employee();
        readonly string session;

        public BusinessPartnerTests()
        {
            // Set in the constructor rather than in a field initializer, because it reads the
            // employee field, which a C# field initializer cannot do.
            session = Data.EmployeeSession(employee);
        }

        /// <summary>
        /// Builds the main row of an app registration for this employee's session. It has a fresh
        /// Code, fixed personal, contact and location values, and the business name, place names
        /// and customer type passed in. BusinessPartnerId "0" is what the save tests send to create
        /// a partner.
        /// </summary>
        Dictionary<string, object> Registration(string businessName, string state, string city, string area, short customerTypeId)
        {
            // RegistrationDate is day first: the first save test finds "01/02/2025" stored as
            // 2025-02-01, and the details test gets it back unchanged. SchemeOpted "Yes" is stored
            // as 1.
            var row = new Dictionary<string, object>
            {
                { "EmployeeId", employee.ToString() }, { "SessionId", session }, { "DeviceID", "d1" }, { "BusinessPartnerId", "0" },
                { "Code", Data.Unique("C") }, { "FirstName", "Vik" }, { "MiddleName", "" }, { "LastName", "Shah" },
                { "CustomerTypeId", customerTypeId.ToString() }, { "RegistrationDate", "01/02/2025" }, { "SchemeOpted", "Yes" },
                { "BusinessName", businessName }, { "StateName", state }, { "CityName", city }, { "CityAreaName", area },
                { "EmailId", "shah@bp.example" }, { "Classification", "A" }, { "Latitude", "18.5" }, { "Longitude", "73.8" }
            };
            // The optional fields are sent as empty strings, so every key is present in the
            // request JSON even when it has no value.
            foreach (string field in new[] { "Phone1", "Phone2", "Address1", "Address2", "Landmark", "PinCode", "PANCardNo", "DLNo", "BestDaytoVisit", "BusinessCapacity", "CreditDays", "CreditLimit", "SiteLocation" })
                row[field] = "";
            return row;
        }

        /// <summary>
        /// Shortest request the lookups accept: employee, session, device and one partner id. The
        /// list-all tests pass 0 because they want all of the employee's partners.
        /// </summary>
        string Identify(long partnerId)
        {
            return Data.Request(new { EmployeeId = employee.ToString(), SessionId = session, DeviceID = "d1", BusinessPartnerId = partnerId.ToString() });
        }

        [Fact]
        public void BusinessPartner_Save_Via_App_adds_new_places_once_and_reuses_them()
        {
            // Unique place names keep these rows apart from other tests and earlier runs, so the
            // counts below see only the two registrations made here.
            string state = Data.Unique("State "), city = Data.Unique("City "), area = Data.Unique("Area ");
            short type = Data.CustomerType();

            var first = Data.Answer(service.BusinessPartner_Save_Via_App(Data.Request(Registration(Data.Unique("Shah Medicals "), state, city, area, type))));
            // The second registration sends the state name upper-cased. The assertion expects it
            // to land on the same StateId, so the state lookup must ignore case.
            var second = Data.Answer(service.BusinessPartner_Save_Via_App(Data.Request(Registration(Data.Unique("Rao Pharma "), state.ToUpper(), city, area, type))));

            Assert.Equal("Business Partner successfully created", (string)first["StatusMsg"]);
            Assert.Equal("Business Partner successfully created", (string)second["StatusMsg"]);
            // Expected "1|1|1|2|2": one distinct state, one city and one area across both
            // partners, two partner rows, and two LoginMaster rows joined to them, i.e. a login
            // per registered partner. The filter also proves SchemeOpted was stored as 1 and the
            // date as 2025-02-01.
            Assert.Equal("1|1|1|2|2", Data.Scalar(
                "SELECT CONCAT(COUNT(DISTINCT b.StateId), '|', COUNT(DISTINCT b.CityId), '|', COUNT(DISTINCT b.CityAreaId), '|', COUNT(*), '|', COUNT(l.LoginId)) " +
                "FROM BusinessPartnerMaster b JOIN StateMaster s ON s.StateId = b.StateId LEFT JOIN LoginMaster l ON l.BusinessPartnerId = b.BusinessPartnerId " +
                "WHERE s.StateName = @p0 AND b.CustomerTypeId = @p1 AND b.SchemeOpted = 1 AND b.RegistrationDate = '2025-02-01'", state, type));
        }

        [Fact]
        public void A_partner_with_the_same_name_is_refused_in_the_same_state_and_city_only()
        {
            string name = Data.Unique("Shah Medicals "), state = Data.Unique("State ");
            short type = Data.CustomerType();
            // Creates the partner in Pune; this answer is not checked.
            service.BusinessPartner_Save_Via_App(Data.Request(Registration(name, state, "Pune", "Kothrud", type)));

            // Same name, state and city but a different area is refused, so the duplicate check
            // keys on name, state and city, not on area.
            var sameCity = Data.Answer(service.BusinessPartner_Save_Via_App(Data.Request(Registration(name, state, "Pune", "Aundh", type))));
            // The same name and state in another city is accepted.
            var otherCity = Data.Answer(service.BusinessPartner_Save_Via_App(Data.Request(Registration(name, state, "Nashik", "Aundh", type))));

            Assert.Equal("Business Partner already exists for selected State and City", (string)sameCity["StatusMsg"]);
            Assert.Equal("success", (string)otherCity["Status"]);
        }

        [Fact]
        public void A_failing_procedure_reaches_the_app_with_the_database_message()
        {
            // Customer type 32000 fits in a short, but the test expects no CustomerTypeMaster row
            // with that id. The insert then fails on a foreign key, and the service must return
            // Status "error" with the database's own text.
            var answer = Data.Answer(service.BusinessPartner_Save_Via_App(Data.Request(Registration(Data.Unique("Shah "), "Goa", "Panaji", "", 32000))));

            Assert.Equal("error", (string)answer["Status"]);
            Assert.Contains("foreign key constraint fails", (string)answer["StatusMsg"]);
        }

        [Fact]
        public void BusinessPartner_Get_List_pages_the_partners_that_match_the_search()
        {
            string prefix = Data.Unique("Kumar");
            // Twelve matching partners whose names hold an apostrophe and double quotes, numbered
            // 00 to 11 so they sort in creation order. The extra partner below does not match the
            // search.
            for (int i = 0; i < 12; i++) Data.Partner(employee, prefix + " O'Neil \"Store\" " + i.ToString("D2"));
            Data.Partner(employee, Data.Unique("Other "));
            // Sends one search request for the given page; PageIndex is 1-based, as pages 1 and 2
            // show.
            Func<int, string> page = index => service.BusinessPartner_Get_List(Data.Request(new
            {
                EmployeeId = employee.ToString(), SessionId = session, DeviceID = "d1", BusinessPartnerId = "0", SearchText = prefix, PageIndex = index.ToString()
            }));

            var first = Data.Answer(page(1));
            var second = Data.Answer(page(2));

            // 12 matches at 10 per page: page 1 holds 10 rows, and page 2 the last two, 10 and 11.
            // TotalRecords comes back as a string.
            Assert.Equal("12", (string)first["TotalRecords"]);
            Assert.Equal(10, first["responseData"].Count());
            Assert.Equal(new[] { prefix + " O'Neil \"Store\" 10", prefix + " O'Neil \"Store\" 11" }, second["responseData"].Select(p => (string)p["BusinessName"]));
        }

        [Fact]
        public void BusinessPartner_Get_List_All_lists_the_employees_partners_with_their_area()
        {
            string area = Data.Unique("Area \"O'Hara\" ");
            // Builds a fresh state, a city named Pune in it, and an area whose name holds quotes,
            // so the returned AreaName can be checked verbatim.
            long city = Data.Insert("INSERT INTO CityMaster (StateId, CityName, CreatedDateTime) VALUES (@p0, 'Pune', NOW())",
                Data.Insert("INSERT INTO StateMaster (StateName, CreatedDateTime) VALUES (@p0, NOW())", Data.Unique("State ")));
            long partner = Data.Partner(employee);
            // Data.Partner sets no CityAreaId, so the partner is moved into the new area by a
            // direct UPDATE.
            Data.Scalar("UPDATE BusinessPartnerMaster SET CityAreaId = @p0 WHERE BusinessPartnerId = @p1",
                Data.Insert("INSERT INTO CityAreaMaster (CityId, CityAreaName, CreatedDateTime) VALUES (@p0, @p1, NOW())", city, area), partner);

            // With Identify(0) the answer is all of this employee's partners; there is exactly
            // one, so Single holds.
            var answer = Data.Answer(service.BusinessPartner_Get_List_All(Identify(0)));

            Assert.Equal(partner, (long)answer["responseData"].Single()["BusinessPartnerId"]);
            Assert.Equal(area, (string)answer["responseData"].Single()["AreaName"]);
        }

        [Fact]
        public void BusinessPartner_Get_List_By_BusinessPartnerId_gives_the_partners_details()
        {
            string name = Data.Unique("Shah's \"Medicals\" ");
            service.BusinessPartner_Save_Via_App(Data.Request(Registration(name, "Goa", "Panaji", "Miramar", Data.CustomerType())));
            // The save's answer is not checked; the new partner's id is found through its unique
            // business name.
            long partner = Convert.ToInt64(Data.Scalar("SELECT BusinessPartnerId FROM BusinessPartnerMaster WHERE BusinessName = @p0", name));

            // responseData[0] is the detail row. The assertions check that the date comes back day
            // first as sent, SchemeOpted comes back as "Yes", and the area name is resolved from
            // its id.
            var details = Data.Answer(service.BusinessPartner_Get_List_By_BusinessPartnerId(Identify(partner)))["responseData"][0];

            Assert.Equal(name, (string)details["BusinessName"]);
            Assert.Equal("01/02/2025", (string)details["RegistrationDate"]);
            Assert.Equal("Yes", (string)details["SchemeOpted"]);
            Assert.Equal("Miramar", (string)details["CityAreaName"]);
        }

        [Fact]
        public void BusinessPartner_Delete_By_BusinessPartnerId_takes_the_partner_off_the_lists()
        {
            // Two partners, so the list after deletion shows the other partner is untouched.
            long kept = Data.Partner(employee), deleted = Data.Partner(employee);

            var answer = Data.Answer(service.BusinessPartner_Delete_By_BusinessPartnerId(Identify(deleted)));

            Assert.Equal("Business Partner successfully deleted.", (string)answer["StatusMsg"]);
            // After the delete, the employee's list holds only the kept partner.
            Assert.Equal(new[] { kept }, Data.Answer(service.BusinessPartner_Get_List_All(Identify(0)))["responseData"].Select(p => (long)p["BusinessPartnerId"]));
        }
    }
}
