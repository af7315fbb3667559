/*
 * Exercises the order placement service end to end against a database seeded through the Data
 * helpers: the constructor builds a three-level employee chain, a session, a business partner, a
 * stockist, a product, a scheme and a voucher. The Order helper turns these into a request. Each
 * test sends it to one of the two order methods and then checks the answer, the Orders and
 * OrderProducts rows, the voucher's IsUsed flag or the mail captured through Data.Mail. OrderNo
 * and Lines turn an answer and an order number into strings that can be compared.
 */
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own service and its
        /// own freshly inserted records.
        /// </summary>
        readonly Service1 service = new Service1();
        /// <summary>
        /// The field initializer runs before the constructor body, so zonalManager already holds an
        /// id when the constructor passes it in. Each later Data.Employee call receives the id
        /// created just before it, and the mail test expects both managers in the Cc line.
        /// </summary>
        readonly long zonalManager = Data.Employee(), regionalManager, employee, partner, stockist, product, scheme, voucher;
        readonly string session;

        public OrderTests()
        {
            regionalManager = Data.Employee(zonalManager);
            employee = Data.Employee(regionalManager);
            session = Data.EmployeeSession(employee);
            partner = Data.Partner(employee);
            stockist = Data.Insert("INSERT INTO StockistMaster (StockistName, Email, ContactNo, CreatedDateTime) VALUES ('Pune Distributors', 'pd@st.example', '020', NOW())");
            product = Data.Product(100);
            scheme = Data.Scheme(50000, 1);
            voucher = Data.Voucher(scheme, product);
        }

        string Order(long? tourPlanDetailId, params string[] moreQuantities)
        {
            // The first argument is the request header. The second holds one product line of
            // quantity "12" followed by one line for each extra quantity, all for the same
            // product. The third asks for the scheme with the voucher on that product.
            return Data.Request(
                new { EmployeeId = employee.ToString(), SessionId = session, DeviceID = "d1", StockistId = stockist.ToString(), TourPlanDetailId = tourPlanDetailId.ToString(), TotalAmount = "1300", Remark = "urgent", BusinessPartnerId = partner.ToString() },
                new[] { "12" }.Concat(moreQuantities).Select(qty => new { ProductId = product.ToString(), Qty = qty }),
                new[] { new { SchemeId = scheme.ToString(), ProductId = product.ToString(), SchemeOpted = "true", VoucherId = voucher.ToString() } });
        }

        /// <summary>The order number of a single success answer.</summary>
        static string OrderNo(string answer)
        {
            var entries = JArray.Parse(answer);
            Assert.Equal("success", (string)Assert.Single(entries)["Status"]);
            // Split(' ')[0] keeps only the text up to the first space, which drops any trailing
            // note such as " Mail not sent: ". The number therefore has to follow the colon
            // directly.
            return ((string)entries[0]["StatusMsg"]).Replace("Order has been successfully placed. Order No:", "").Split(' ')[0];
        }

        string Lines(string orderNo)
        {
            // The lines are joined in OrderProductId order, which is insertion order, with a comma
            // between them. Each reads "product xQty at Amount SchemeOpted/VoucherId/SchemeId".
            return (string)Data.Scalar("SELECT GROUP_CONCAT(CONCAT(op.ProductId, ' x', op.Qty, ' at ', op.Amount, ' ', op.SchemeOpted, '/', op.VoucherId, '/', op.SchemeId) ORDER BY op.OrderProductId) " +
                                       "FROM Orders o JOIN OrderProducts op ON op.OrderId = o.OrderId WHERE o.OrderNo = @p0", orderNo);
        }

        string Email(long employeeId)
        {
            // Manager addresses are expected to be the employee's code at a fixed domain.
            return Data.Code(employeeId) + "@corp.example";
        }

        [Fact]
        public void Order_Placed_Via_APP_saves_the_order_and_its_lines_and_mails_it()
        {
            long tour = Data.TourPlan(employee, partner);

            string orderNo = OrderNo(service.Order_Placed_Via_APP(Order(tour)));

            Assert.Equal(1L, Data.Scalar("SELECT COUNT(*) FROM Orders WHERE OrderNo = @p0 AND TourPlanDetailId = @p1 AND BusinessPartnerId = @p2 AND StockistId = @p3 AND TotalAmount = 1300", orderNo, tour, partner, stockist));
            // The request holds one product line and one scheme entry. Two saved lines are
            // expected: the plain line with zeros for the scheme columns, then a line of quantity
            // 1 that carries the voucher and scheme ids.
            Assert.Equal(product + " x12 at 100 0/0/0," + product + " x1 at 100 1/" + voucher + "/" + scheme, Lines(orderNo));
            Assert.Equal(1, Convert.ToInt32(Data.Scalar("SELECT IsUsed FROM SchemeVouchers WHERE VoucherId = @p0", voucher)));
            string mail = Data.Mail("Subject: Your DrareNix Order No: " + orderNo);
            // The expected Cc order is the partner's own address, the regional manager, the zonal
            // manager, then a fixed order-desk address.
            Assert.Contains("Cc: " + Data.Scalar("SELECT EmailId FROM BusinessPartnerMaster WHERE BusinessPartnerId = @p0", partner) +
                            ", " + Email(regionalManager) + ", " + Email(zonalManager) + ", orders@orderdesk.example", mail);
            Assert.Contains(Data.Code(employee) + "</td><td align=\"left\">Asha " + Data.Code(employee) + "</td>", mail);
            Assert.Contains((string)Data.Scalar("SELECT BusinessName FROM BusinessPartnerMaster WHERE BusinessPartnerId = @p0", partner) + "</td>", mail);
            Assert.Contains((string)Data.Scalar("SELECT VoucherCode FROM SchemeVouchers WHERE VoucherId = @p0", voucher), mail);
        }

        [Fact]
        public void An_order_on_another_employees_tour_plan_is_refused()
        {
            // The tour plan belongs to a fresh employee with no link to the one in the request.
            long othersTour = Data.TourPlan(Data.Employee(), partner);

            var answer = Data.Answer(service.Order_Placed_Via_APP(Order(othersTour)));

            Assert.Equal("Something went wrong. Tour Details by Employee does not match", (string)answer["StatusMsg"]);
        }

        [Fact]
        public void Employee_Direct_Order_Placed_Via_APP_4_BPartner_saves_the_partners_order_and_mails_it()
        {
            string orderNo = OrderNo(service.Employee_Direct_Order_Placed_Via_APP_4_BPartner(Order(null)));

            Assert.Equal(1L, Data.Scalar("SELECT COUNT(*) FROM Orders WHERE OrderNo = @p0 AND TourPlanDetailId IS NULL AND BusinessPartnerId = @p1 AND EmployeeId = @p2", orderNo, partner, employee));
            Assert.Equal(product + " x12 at 100 0/0/0," + product + " x1 at 100 1/" + voucher + "/" + scheme, Lines(orderNo));
            // A direct order for a partner is expected with a different subject and is addressed
            // To the employee rather than copied to the managers.
            string mail = Data.Mail("Subject: Your BradetoHealth Order No: " + orderNo);
            Assert.Contains("To: " + Email(employee), mail);
            Assert.Contains(Data.Code(employee) + "</td><td align=\"left\">Asha " + Data.Code(employee) + "</td>", mail);
        }

        [Fact]
        public void Order_numbers_run_on_within_the_fiscal_year_and_start_again_in_a_new_one()
        {
            DateTime now = DateTime.Now;
            // A month before April takes last year's two digits followed by this year's, so the
            // prefix names the fiscal year that started in April.
            string year = now.Month < 4 ? now.AddYears(-1).ToString("yy") + now.ToString("yy") : now.ToString("yy") + now.AddYears(1).ToString("yy");
            // the start of a fiscal year: the latest order is of an earlier year
            Data.Scalar("DELETE op FROM OrderProducts op JOIN Orders o ON o.OrderId = op.OrderId WHERE o.OrderNo LIKE CONCAT(@p0, '/%'); " +
                        "DELETE FROM Orders WHERE OrderNo LIKE CONCAT(@p0, '/%')", year);
            // This row is numbered with an earlier year's prefix and is now the latest order, so
            // numbering must restart at 0001 instead of following on from it.
            Data.Insert("INSERT INTO Orders (OrderNo, EmployeeId, CreatedDateTime) VALUES (@p0, @p1, NOW())", Data.Unique("1920/"), employee);

            Assert.Equal(year + "/0001", OrderNo(service.Employee_Direct_Order_Placed_Via_APP_4_BPartner(Order(null))));
            Assert.Equal(year + "/0002", OrderNo(service.Employee_Direct_Order_Placed_Via_APP_4_BPartner(Order(null))));
        }

        [Fact]
        public void An_order_whose_mail_cannot_be_sent_is_answered_once_as_placed()
        {
            // an employee without an email address: the mail has no valid address
            Data.Scalar("UPDATE EmployeeMaster SET OfficialEmailId = '' WHERE EmployeeId = @p0", employee);

            // The mail fails, yet each answer must still carry a success status and an order
            // number, and exactly one order row must exist for that number.
            string onVisit = service.Order_Placed_Via_APP(Order(Data.TourPlan(employee, partner)));
            string forPartner = service.Employee_Direct_Order_Placed_Via_APP_4_BPartner(Order(null));

            foreach (string answer in new[] { onVisit, forPartner })
            {
                Assert.Contains(" Mail not sent: ", (string)JArray.Parse(answer)[0]["StatusMsg"]);
                Assert.Equal(1L, Data.Scalar("SELECT COUNT(*) FROM Orders WHERE OrderNo = @p0", OrderNo(answer)));
            }
        }

        [Fact]
        public void An_order_with_a_wrong_line_saves_nothing()
        {
            // The third quantity is not a number, and the direct order gets an empty one. Because
            // the count below covers every order of this employee, the valid first lines must not
            // be saved either.
            var onVisit = Data.Answer(service.Order_Placed_Via_APP(Order(Data.TourPlan(employee, partner), "12", "twelve")));
            var forPartner = Data.Answer(service.Employee_Direct_Order_Placed_Via_APP_4_BPartner(Order(null, "")));

            Assert.Equal("error", (string)onVisit["Status"]);
            Assert.Equal("error", (string)forPartner["Status"]);
            Assert.Equal(0L, Data.Scalar("SELECT COUNT(*) FROM Orders WHERE EmployeeId = @p0", employee));
        }

        [Fact]
        public void Orders_placed_at_the_same_time_get_numbers_of_their_own()
        {
            // Even-numbered requests go through a tour plan, and odd ones are direct orders with
            // no tour plan.
            string[] requests = Enumerable.Range(0, 8).Select(i => Order(i % 2 == 0 ? Data.TourPlan(employee, partner) : (long?)null)).ToArray();
            string[] answers = new string[requests.Length];
            // Each thread builds its own Service1, so only the numbering logic is shared between
            // the concurrent calls.
            var threads = Enumerable.Range(0, requests.Length).Select(i => new Thread(() => answers[i] = i % 2 == 0
                ? new Service1().Order_Placed_Via_APP(requests[i])
                : new Service1().Employee_Direct_Order_Placed_Via_APP_4_BPartner(requests[i]))).ToList();
            threads.ForEach(thread => thread.Start());
            threads.ForEach(thread => thread.Join());

            // OrderNo also asserts that every answer succeeded. Eight distinct numbers are
            // required for eight requests.
            Assert.Equal(requests.Length, answers.Select(OrderNo).Distinct().Count());
        }
    }
}
