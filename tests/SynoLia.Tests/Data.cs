/*
 * Shared helpers for the service tests. They write seed rows straight into MariaDB, build the JSON
 * requests the apps send, parse the service's answers, and read mails from the SMTP sink's log.
 * Scalar opens a new connection per call and binds positional values as @p0, @p1 and so on. Insert
 * builds on Scalar and appends LAST_INSERT_ID to return the new key, and the seed helpers for
 * employees, partners, tour plans, products, schemes and vouchers build on Insert. Unique yields
 * names that differ within a run, and a session is an encrypted string naming a LoginMaster row.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The order numbers and the schemes are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SynoLia.Tests
{
    /// <summary>
    /// The rows a test puts into MariaDB, the requests the apps send and the mails that reach the SMTP sink.
    /// </summary>
    static class Data
    {
        /// <summary>
        /// Every helper opens its own connection with this string.
        /// </summary>
        const string MariaDb = "Server=127.0.0.1;Port=3307;Database=synolia;User ID=synolia;Password=synolia";
        /// <summary>
        /// The mask keeps the low 20 bits of the tick count, so the start is non-negative and at
        /// most 1048575 and differs between runs started at different times.
        /// </summary>
        static int counter = Environment.TickCount & 0xFFFFF;

        /// <summary>
        /// Appends the next counter value to the prefix; Interlocked makes each call within a run
        /// get a different number.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + Interlocked.Increment(ref counter);
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(MariaDb))
            {
                connection.Open();
                var command = new MySqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                return command.ExecuteScalar();
            }
        }

        public static long Insert(string sql, params object[] values)
        {
            // LAST_INSERT_ID is per connection, so it must run in the same command and connection
            // as the INSERT for the new key to be read back.
            return Convert.ToInt64(Scalar(sql + "; SELECT LAST_INSERT_ID()", values));
        }

        /// <summary>An employee whose code is also the last name and the start of the email address.</summary>
        public static long Employee(long? managerId = null)
        {
            // A null managerId stores a NULL ParentEmployeeId; otherwise the new employee reports
            // to that employee.
            string code = Unique("E");
            return Insert("INSERT INTO EmployeeMaster (EmployeeCode, FirstName, LastName, OfficialEmailId, ParentEmployeeId, DesignationName, DepartmentName, HQName, HQCode) " +
                          "VALUES (@p0, 'Asha', @p0, CONCAT(@p0, '@corp.example'), @p1, 'Sales Officer', 'Sales', 'Pune', 'PUN')", code, managerId);
        }

        public static string Code(long employeeId)
        {
            // Tests read the code back to predict employee codes and mail addresses in the
            // answers.
            return (string)Scalar("SELECT EmployeeCode FROM EmployeeMaster WHERE EmployeeId = @p0", employeeId);
        }

        /// <summary>The employee's app login and the SessionId the app holds for it.</summary>
        public static string EmployeeSession(long employeeId)
        {
            // Opens an app login for the employee; PartnerSession does the same for a partner.
            return Session("EmployeeId", employeeId);
        }

        public static string PartnerSession(long partnerId)
        {
            return Session("BusinessPartnerId", partnerId);
        }

        static string Session(string owner, long id)
        {
            // When the insert hits an existing key, LAST_INSERT_ID(LoginId) makes the existing
            // LoginId the returned key, so a repeated call reuses that login instead of failing.
            long loginId = Insert("INSERT INTO LoginMaster (DataSourceId, " + owner + ", CreatedDateTime) VALUES ('DS', @p0, NOW()) " +
                                "ON DUPLICATE KEY UPDATE LoginId = LAST_INSERT_ID(LoginId)", id);
            // The session is "DS|" plus the login id, encrypted by the same CryptorEngine the
            // service uses to read it.
            return CryptorEngine.Encrypt("DS|" + loginId, true);
        }

        public static short CustomerType()
        {
            // Adds a type with the next id after the current maximum, 1 when the table is empty.
            // Tests run one at a time, so no other insert comes between this and the read below.
            Scalar("INSERT INTO CustomerTypeMaster SELECT IFNULL(MAX(CustomerTypeId), 0) + 1, 'Retailer' FROM CustomerTypeMaster");
            return Convert.ToInt16(Scalar("SELECT MAX(CustomerTypeId) FROM CustomerTypeMaster"));
        }

        public static long Partner(long employeeId, string businessName = null, short? customerTypeId = null, bool schemeOpted = false)
        {
            // A null businessName gets a unique one, and a null customer type stores NULL. The
            // email is the partner's code at bp.example.
            return Insert("INSERT INTO BusinessPartnerMaster (Code, BusinessName, CustomerTypeId, SchemeOpted, EmployeeId, EmailId, Phone1, Address1, CreatedDateTime) " +
                          "VALUES (@p0, @p1, @p2, @p3, @p4, CONCAT(@p0, '@bp.example'), '999', 'MG Road', NOW())",
                          Unique("B"), businessName ?? Unique("Partner "), customerTypeId, schemeOpted, employeeId);
        }

        public static long TourPlan(long employeeId, long partnerId)
        {
            // A tour plan for today; the returned id is the TourPlanDetailId the visit tests send.
            return Insert("INSERT INTO TourPlanDetail (EmployeeId, BusinessPartnerId, TourDate) VALUES (@p0, @p1, CURDATE())", employeeId, partnerId);
        }

        public static long Product(double ptr, bool active = true, long? subCategoryId = null)
        {
            // MRP is stored as PTR × 1.2, so 100 gives 120. The name is Calmo plus the unique
            // code, and active goes into Status.
            return Insert("INSERT INTO ProductMaster (SubCategoryId, ProductCode, ProductName, ProductDescription, Pack, MRP, PTR, Status) " +
                          "VALUES (@p0, @p1, CONCAT('Calmo ', @p1), 'Pain \"relief\" that''s <fast>', '10x10', @p2 * 1.2, @p2, @p3)", subCategoryId, Unique("P"), ptr, active);
        }

        public static long Scheme(double price, short quantity)
        {
            // Valid from yesterday to tomorrow, so the scheme is current on the day the test runs.
            // price becomes EligibilityCriteriaPrice.
            return Insert("INSERT INTO SchemeMaster (SchemeName, SchemeDescription, SchemePhoto, EligibilityCriteriaPrice, Quantity, ValidFrom, ValidTo) " +
                          "VALUES (@p0, 'Scratch ''n'' win \"big\"', 'card.png', @p1, @p2, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY)", Unique("Scheme "), price, quantity);
        }

        public static long Voucher(long schemeId, long productId)
        {
            // Each voucher gets a unique code.
            return Insert("INSERT INTO SchemeVouchers (SchemeId, ProductId, VoucherCode) VALUES (@p0, @p1, @p2)", schemeId, productId, Unique("V-"));
        }

        /// <summary>A request as the apps send it: the main row, then the order's product and scheme rows.</summary>
        public static string Request(object main, object products = null, object schemes = null)
        {
            // Null products or schemes are left out of the JSON, so a plain request carries only
            // Data, an array holding the one main row.
            return JsonConvert.SerializeObject(new { Data = new[] { main }, ProductDetails = products, SchemeDetails = schemes },
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// The service answers with the text of a JSON array; tests read its first element.
        /// </summary>
        public static JToken Answer(string answer)
        {
            return JArray.Parse(answer)[0];
        }

        /// <summary>The last mail the SMTP sink printed that holds the text, headers and decoded body.</summary>
        public static string Mail(string text)
        {
            // The log is read from the SYNOLIA_RUN folder, or from /tmp/synolia when that variable
            // is unset.
            string log = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("SYNOLIA_RUN") ?? "/tmp/synolia", "smtp.log"));
            // Messages are split on the sink's banner and walked newest first, so the latest
            // matching mail wins.
            foreach (string message in log.Split(new[] { "---------- MESSAGE FOLLOWS ----------" }, StringSplitOptions.None).Reverse())
            {
                // Carriage returns are dropped, and the first blank line splits the headers from
                // the body.
                string[] parts = message.Replace("\r", "").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
                // The body stops at the end marker; a message with no blank line gets an empty
                // body.
                string body = parts.Length > 1 ? parts[1].Split(new[] { "------------ END MESSAGE" }, StringSplitOptions.None)[0] : "";
                if (parts[0].Contains("Content-Transfer-Encoding: base64"))
                    body = Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", "")));
                if ((parts[0] + body).Contains(text)) return parts[0] + "\n\n" + body;
            }
            return null;
        }
    }
}
