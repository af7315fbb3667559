/*
 * Tests the employee-app endpoints: saving visit statuses with a location, reading an employee's
 * manager and direct reports, and committing the asset policy agreement along with its mail. Each
 * test makes its own employees through Data, takes an app session for the calling employee, and
 * calls Service1 directly. A visit names the tour plan row it belongs to. Results are checked in
 * the answers, in the database, in the system's TCP table, and in the SMTP sink's log.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SynoLia.Tests
{
    public class EmployeeTests
    {
        readonly Service1 service = new Service1();

        /// <summary>
        /// Main row of a visit save. The tour status goes as text, and BMMeetingOptionId and
        /// ParentEmployeeId go empty.
        /// </summary>
        static object Visit(long employeeId, string session, long tourPlanDetailId, int status, string latitude, string longitude)
        {
            return new
            {
                EmployeeId = employeeId.ToString(), SessionId = session, DeviceID = "d1", TourPlanDetailId = tourPlanDetailId.ToString(),
                TourStatus = status.ToString(), Latitude = latitude, Longitude = longitude, BMMeetingOptionId = "", OtherRemark = "on time",
                ParentEmployeeId = ""
            };
        }

        [Fact]
        public void VisitDetail_Save_4_APP_records_the_status_of_a_visit()
        {
            long employee = Data.Employee();
            string session = Data.EmployeeSession(employee);
            long tour = Data.TourPlan(employee, Data.Partner(employee));

            // Status 1 at the first coordinates.
            var answer = Data.Answer(service.VisitDetail_Save_4_APP(Data.Request(Visit(employee, session, tour, 1, "18.5204", "73.8567"))));

            Assert.Equal("Visit Details successfully saved", (string)answer["StatusMsg"]);
            // each save gives its connection back to the pool, so the saves open at most one more connection to the stand-in (port 14330)
            Func<int> connections = () => File.ReadLines("/proc/net/tcp").Count(l => l.Contains(":" + 14330.ToString("X4") + " 01 "));
            // Counts the lines of /proc/net/tcp that carry the port as four hex digits followed by
            // state 01, the established state. The count before the loop is the baseline.
            int open = connections();
            // Twenty more saves with status 3 for the same tour.
            for (int i = 0; i < 20; i++) service.VisitDetail_Save_4_APP(Data.Request(Visit(employee, session, tour, 3, "18.5204", "73.8567")));
            Assert.InRange(connections(), 0, open + 1);
            // Only the first save's status-1 row matches, and it has a tour start time, the
            // latitude as sent and the remark.
            Assert.Equal(1L, Data.Scalar("SELECT COUNT(*) FROM VisitDetailLatitudeLongitudeFromApp WHERE TourPlanDetailId = @p0 " +
                                         "AND VisitStatus = 1 AND Latitude = '18.5204' AND TourStartDateTime IS NOT NULL AND OtherRemark = 'on time'", tour));
        }

        [Fact]
        public void Reaching_the_destination_stores_the_kilometres_from_the_tour_start()
        {
            long employee = Data.Employee();
            string session = Data.EmployeeSession(employee);
            long tour = Data.TourPlan(employee, Data.Partner(employee));
            // This plan never gets a status-1 save.
            long notStarted = Data.TourPlan(employee, Data.Partner(employee));

            service.VisitDetail_Save_4_APP(Data.Request(Visit(employee, session, tour, 1, "18.5204", "73.8567")));
            // A status-2 save for the started tour stores the kilometres from its status-1
            // coordinates.
            service.VisitDetail_Save_4_APP(Data.Request(Visit(employee, session, tour, 2, "19.0760", "72.8777")));
            // A status-2 save with no status-1 save before it.
            service.VisitDetail_Save_4_APP(Data.Request(Visit(employee, session, notStarted, 2, "19.0760", "72.8777")));

            // Pune to Mumbai on the great circle
            Assert.InRange(Convert.ToDouble(Data.Scalar("SELECT KMTravelled FROM VisitDetailLatitudeLongitudeFromApp WHERE TourPlanDetailId = @p0 AND VisitStatus = 2", tour)), 120.0, 120.3);
            // With no tour start to measure from, the stored distance is 0.
            Assert.Equal(0.0, Convert.ToDouble(Data.Scalar("SELECT KMTravelled FROM VisitDetailLatitudeLongitudeFromApp WHERE TourPlanDetailId = @p0", notStarted)));
        }

        [Fact]
        public void Employee_Travel_With_Parent_gives_the_manager()
        {
            long manager = Data.Employee();
            // The employee reports to the manager.
            long employee = Data.Employee(manager);

            var answer = Data.Answer(service.Employee_Travel_With_Parent(Data.Request(new { EmployeeId = employee.ToString(), SessionId = Data.EmployeeSession(employee), DeviceID = "d1" })));

            Assert.Equal("success", (string)answer["Status"]);
            // Here StatusMsg holds a list rather than text; its first entry carries the manager's
            // id and code.
            Assert.Equal(manager, (long)answer["StatusMsg"][0]["ParentEmployeeId"]);
            Assert.Equal(Data.Code(manager), (string)answer["StatusMsg"][0]["EmployeeCode"]);
        }

        [Fact]
        public void Employee_List_Get_By_ParentEmployeeId_lists_the_direct_reports()
        {
            long manager = Data.Employee();
            long first = Data.Employee(manager), second = Data.Employee(manager);
            // A grandchild under first, who must not appear among the manager's direct reports.
            Data.Employee(first);
            // A first name with double quotes and an apostrophe, to check it comes back verbatim.
            Data.Scalar("UPDATE EmployeeMaster SET FirstName = 'Asha \"Ash\" D''Souza' WHERE EmployeeId = @p0", first);

            var answer = Data.Answer(service.Employee_List_Get_By_ParentEmployeeId(Data.Request(new { EmployeeId = manager.ToString(), SessionId = Data.EmployeeSession(manager), DeviceID = "d1" })));

            Assert.Equal("success", (string)answer["Status"]);
            // Only the direct reports, in creation order; the grandchild is absent.
            Assert.Equal(new[] { Data.Code(first), Data.Code(second) }, answer["responseData"].Select(e => (string)e["EmployeeCode"]));
            Assert.Equal("Asha \"Ash\" D'Souza", (string)answer["responseData"][0]["FirstName"]);
        }

        [Fact]
        public void Employee_Asset_Policy_Agreement_Commit_records_the_agreement_and_mails_it()
        {
            long manager = Data.Employee();
            long employee = Data.Employee(manager);
            string serial = Data.Unique("SN");
            // A device with a unique serial lets Data.Mail find this test's mail.
            Data.Insert("INSERT INTO AssetDeviceMaster (EmployeeId, DeviceName, DeviceId, SerialNo) VALUES (@p0, 'Tablet', 'T-1', @p1)", employee, serial);

            var answer = Data.Answer(service.Employee_Asset_Policy_Agreement_Commit(Data.Request(new { EmployeeId = employee.ToString(), SessionId = Data.EmployeeSession(employee), DeviceID = "d1" })));

            Assert.Equal("success", (string)answer["Status"]);
            // The commit sets AssetPolicyAgree to 1.
            Assert.Equal(1, Convert.ToInt32(Data.Scalar("SELECT AssetPolicyAgree FROM EmployeeMaster WHERE EmployeeId = @p0", employee)));
            string mail = Data.Mail(serial);
            // The mail goes to the employee's address, copies the manager and a fixed admin
            // address, and holds an HTML table row with the employee code.
            Assert.Contains("To: " + Data.Code(employee) + "@corp.example", mail);
            Assert.Contains("Cc: " + Data.Code(manager) + "@corp.example, asset.admin@company.example", mail);
            Assert.Contains("<td>Emp code</td><td>" + Data.Code(employee) + "</td>", mail);
        }
    }
}
