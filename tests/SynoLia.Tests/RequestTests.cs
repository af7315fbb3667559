/*
 * Checks the request validation that the service methods run before their work: the session check,
 * the required-field check and the handling of an empty Data table. The Data helpers build each
 * request and parse each answer.
 */
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>What every job checks in a request before it does its work.</summary>
    public class RequestTests
    {
        readonly Service1 service = new Service1();

        [Fact]
        public void A_wrong_SessionId_or_an_employee_without_a_login_is_refused()
        {
            // This employee reports to another and gets a session, so only the SessionId value in
            // the request is wrong.
            long employee = Data.Employee(Data.Employee());
            Data.EmployeeSession(employee);

            var wrong = Data.Answer(service.Employee_Travel_With_Parent(Data.Request(new { EmployeeId = employee.ToString(), SessionId = "wrong", DeviceID = "d1" })));
            // This employee never got a session, which yields a different message from the
            // wrong-session case.
            var noLogin = Data.Answer(service.Employee_Travel_With_Parent(Data.Request(new { EmployeeId = Data.Employee().ToString(), SessionId = "wrong", DeviceID = "d1" })));

            Assert.Equal("error", (string)wrong["Status"]);
            Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)wrong["StatusMsg"]);
            Assert.Equal("Invalid SessionId or EmployeeId.", (string)noLogin["StatusMsg"]);
        }

        [Fact]
        public void A_request_without_a_required_field_is_refused_with_its_name()
        {
            long employee = Data.Employee();

            // The request has no TourPlanDetailId, and the refusal names that field.
            var answer = Data.Answer(service.VisitDetail_Save_4_APP(Data.Request(new { EmployeeId = employee.ToString(), SessionId = Data.EmployeeSession(employee), DeviceID = "d1" })));

            Assert.Equal("TourPlanDetailId Missing", (string)answer["StatusMsg"]);
        }

        [Fact]
        public void An_empty_request_table_is_answered_with_the_request_itself()
        {
            // With an empty Data array, the error message echoes the raw request string unchanged.
            var answer = Data.Answer(service.BusinessPartner_Get_List_All("{\"Data\":[]}"));

            Assert.Equal("error", (string)answer["Status"]);
            Assert.Equal("{\"Data\":[]}", (string)answer["StatusMsg"]);
        }
    }
}
