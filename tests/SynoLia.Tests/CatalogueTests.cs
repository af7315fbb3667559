/*
 * Checks the catalogue and scheme endpoints that the partner app and the employees' app call.
 * These cover product details, products by subcategory and keyword, stockists, scheme lists, and
 * scheme vouchers by order value. Partner-app requests come from PartnerRequest, which opens a
 * login session for the partner and merges each test's extra fields into the same main row;
 * employee requests carry an employee session instead. Data seeds fixed descriptions with quotes,
 * apostrophes and angle brackets, so each test can check that text comes back unchanged. File
 * names are expected back prefixed with the configured domain. One test starts the HTTP host and
 * posts over the wire instead of calling Service1 directly.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Products, stockists and schemes, as the partner app and the employees' app ask for them.</summary>
    public class CatalogueTests
    {
        readonly Service1 service = new Service1();
        /// <summary>
        /// Base URL read from the app config; the tests expect image, certificate and photo paths
        /// to come back as this value plus a relative folder.
        /// </summary>
        readonly string domain = ConfigurationManager.AppSettings["domainName"];

        /// <summary>
        /// Builds a partner-app request with the partner id, a session made for that partner and a
        /// device id. Any extra fields are merged in; JObject.Merge adds new keys and overwrites
        /// keys of the same name.
        /// </summary>
        string PartnerRequest(long partnerId, object fields = null)
        {
            var row = JObject.FromObject(new { BusinessPartnerId = partnerId.ToString(), SessionId = Data.PartnerSession(partnerId), DeviceID = "d1" });
            if (fields != null) row.Merge(JObject.FromObject(fields));
            return Data.Request(row);
        }

        [Fact]
        public void BP_Master_ProductDetail_By_ProductId_gives_an_active_product_and_leaves_out_an_inactive_one()
        {
            long partner = Data.Partner(Data.Employee());
            long active = Data.Product(100), inactive = Data.Product(100, active: false);

            var found = Data.Answer(service.BP_Master_ProductDetail_By_ProductId(PartnerRequest(partner, new { ProductId = active.ToString() })));
            // An inactive product is not an error: the answer is success with an empty
            // responseData.
            var left = Data.Answer(service.BP_Master_ProductDetail_By_ProductId(PartnerRequest(partner, new { ProductId = inactive.ToString() })));

            Assert.Equal(Data.Scalar("SELECT ProductName FROM ProductMaster WHERE ProductId = @p0", active), (string)found["responseData"].Single()["ProductName"]);
            // The seeded description, with double quotes, an apostrophe and angle brackets, must
            // come back verbatim.
            Assert.Equal("Pain \"relief\" that's <fast>", (string)found["responseData"].Single()["ProductDescription"]);
            Assert.Equal("success", (string)left["Status"]);
            Assert.Empty(left["responseData"]);
        }

        [Fact]
        public void BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id_gives_the_active_products_with_images_and_certificates()
        {
            long partner = Data.Partner(Data.Employee());
            long category = Data.Insert("INSERT INTO CategoryMaster (CategoryName) VALUES ('Tablets')");
            long subCategory = Data.Insert("INSERT INTO SubCategoryMaster (CategoryId, SubCategoryName) VALUES (@p0, 'Pain')", category);
            long product = Data.Product(100, subCategoryId: subCategory);
            // An inactive product in the same subcategory must not appear, so Single below also
            // checks the Status filter.
            Data.Product(100, active: false, subCategoryId: subCategory);
            // The image name is stored with a trailing space, and the Images URL asserted below
            // has none, so the answer trims it.
            Data.Insert("INSERT INTO ProductImage (ProductId, ProductImageName) VALUES (@p0, 'calmo.jpg ')", product);
            Data.Insert("INSERT INTO ProductCOA (ProductId, COAFileName) VALUES (@p0, 'calmo-coa.pdf')", product);

            // CategoryId and BrandId go as empty strings next to the subcategory and keyword. The
            // answer must still hold just the one active product.
            var answer = Data.Answer(service.BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id(PartnerRequest(partner,
                new { CategoryId = "", SubCategoryId = subCategory.ToString(), BrandId = "", SearchKeyword = "calmo" })));

            var found = answer["responseData"].Single();
            Assert.Equal(product, (long)found["ProductId"]);
            Assert.Equal("Pain", (string)found["subCategoryName"]);
            Assert.Equal("Pain \"relief\" that's <fast>", (string)found["ProductDescription"]);
            // PTR as seeded; Data.Product stored MRP 120 from it.
            Assert.Equal(100.0, (double)found["PTR"]);
            // Images and COA are arrays of full URLs: the domain, then admin/media/product/ or
            // admin/media/coa/, then the stored file name.
            Assert.Equal(domain + "admin/media/product/calmo.jpg", (string)found["Images"].Single());
            Assert.Equal(domain + "admin/media/coa/calmo-coa.pdf", (string)found["COA"].Single());
        }

        [Fact]
        public void BP_Stockist_Get_answers_over_http_with_the_stockists_of_the_partners_employee()
        {
            long employee = Data.Employee();
            long partner = Data.Partner(employee);
            // The name holds double quotes and an SQL-doubled apostrophe, stored as Distributor's.
            // CreatedDateTime 2025-03-04 is expected back day first as 04/03/2025.
            long stockist = Data.Insert("INSERT INTO StockistMaster (StockistName, Email, ContactNo, Address1, CreatedDateTime) VALUES ('Pune \"Best\" Distributor''s', 'pd@st.example', '020', 'Camp', '2025-03-04')");
            // Links the stockist to the partner's employee, through whom the endpoint is expected
            // to find it.
            Data.Scalar("INSERT INTO StockistEmployee VALUES (@p0, @p1)", stockist, employee);
            // Starts the HTTP host; the finally block closes it even when an assertion fails.
            var host = Program.Start();
            try
            {
                var client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Posts a JSON object whose requestData is the request string, to baseAddress plus
                // the operation name.
                string answer = client.UploadString(ConfigurationManager.AppSettings["baseAddress"] + "/BP_Stockist_Get",
                    JsonConvert.SerializeObject(new { requestData = PartnerRequest(partner) }));

                // The HTTP body is a JSON string wrapping the service's JSON text, so it is
                // deserialized once to a string and then parsed by Data.Answer.
                var found = Data.Answer(JsonConvert.DeserializeObject<string>(answer))["responseData"].Single();
                Assert.Equal(stockist, (long)found["StockistId"]);
                Assert.Equal("Pune \"Best\" Distributor's", (string)found["StockistName"]);
                Assert.Equal("04/03/2025", (string)found["CreatedDateTime"]);
                // Address2 was never set, yet it must come back as an empty string rather than
                // null.
                Assert.Equal("", (string)found["Address2"]);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void BP_Scheme_Get_Details_By_Value_gives_the_schemes_with_their_vouchers_to_a_partner_who_opted_in()
        {
            long employee = Data.Employee();
            // Only the opted-in partner gets schemes; the other partner is answered with No
            // Records Found.
            long opted = Data.Partner(employee, schemeOpted: true), notOpted = Data.Partner(employee);
            // A scheme of 30000 with Quantity 2 and three vouchers for it. An order of 35000
            // qualifies, since 30000 is not above 35000.
            long scheme = Data.Scheme(30000, 2), product = Data.Product(100);
            long[] vouchers = { Data.Voucher(scheme, product), Data.Voucher(scheme, product), Data.Voucher(scheme, product) };

            var answer = Data.Answer(service.BP_Scheme_Get_Details_By_Value(PartnerRequest(opted, new { Amount = "35000" })));
            var refused = Data.Answer(service.BP_Scheme_Get_Details_By_Value(PartnerRequest(notOpted, new { Amount = "35000" })));

            // Other tests' schemes share the table, so the scheme is picked out by id rather than
            // with a bare Single.
            var found = answer["Schemes"].Single(s => (long)s["SchemeId"] == scheme);
            // Only the first two vouchers in creation order come back, as many as the scheme's
            // Quantity of 2.
            Assert.Equal(vouchers.Take(2), found["Voucher"].Select(v => (long)v["VoucherId"]));
            Assert.Equal("Scratch 'n' win \"big\"", (string)found["SchemeDescription"]);
            // No scheme priced above the order amount may be offered.
            Assert.DoesNotContain(answer["Schemes"], s => (double)s["EligibilityCriteriaPrice"] > 35000);
            Assert.Equal("No Records Found.", (string)refused["StatusMsg"]);
        }

        [Fact]
        public void BP_Scheme_List_gives_the_schemes_offered_to_the_partners_customer_type()
        {
            short type = Data.CustomerType();
            // A freshly made customer type keeps other tests' schemes out of this partner's list,
            // so Single below holds.
            long partner = Data.Partner(Data.Employee(), customerTypeId: type);
            long scheme = Data.Scheme(40000, 1);
            // The SchemeCustomerType row offers the scheme to that customer type.
            Data.Scalar("INSERT INTO SchemeCustomerType VALUES (@p0, @p1)", scheme, type);

            var found = Data.Answer(service.BP_Scheme_List(PartnerRequest(partner)))["responseData"].Single();

            Assert.Equal(Data.Scalar("SELECT SchemeName FROM SchemeMaster WHERE SchemeId = @p0", scheme), (string)found["SchemeName"]);
            // SchemePrice is the price given to Data.Scheme, stored as EligibilityCriteriaPrice.
            Assert.Equal(40000.0, (double)found["SchemePrice"]);
            Assert.Equal("Scratch 'n' win \"big\"", (string)found["SchemeDescription"]);
            // SchemePhoto is the domain plus img/scheme-imgs/ plus the stored file name.
            Assert.Equal(domain + "img/scheme-imgs/card.png", (string)found["SchemePhoto"]);
            // ValidTo, seeded as tomorrow, comes back as dd/MM/yyyy.
            Assert.Equal(DateTime.Today.AddDays(1).ToString("dd/MM/yyyy"), (string)found["ValidTo"]);
        }

        [Fact]
        public void Scheme_Get_Details_By_Value_gives_the_employee_the_schemes_with_their_vouchers()
        {
            long employee = Data.Employee();
            long scheme = Data.Scheme(20000, 5), product = Data.Product(100);
            long voucher = Data.Voucher(scheme, product);
            // An image for the voucher's product; the voucher's ProductImageName must come back as
            // a full media URL.
            Data.Insert("INSERT INTO ProductImage (ProductId, ProductImageName) VALUES (@p0, 'card.jpg')", product);

            // Employee-app request with a session for the employee. Amount 25000 qualifies for the
            // 20000 scheme.
            var answer = Data.Answer(service.Scheme_Get_Details_By_Value(Data.Request(new { EmployeeId = employee.ToString(), SessionId = Data.EmployeeSession(employee), DeviceID = "d1", Amount = "25000" })));

            var found = answer["Schemes"].Single(s => (long)s["SchemeId"] == scheme)["Voucher"].Single();
            Assert.Equal(voucher, (long)found["VoucherId"]);
            Assert.Equal(domain + "admin/media/product/card.jpg", (string)found["ProductImageName"]);
        }

        [Fact]
        public void Scheme_Get_Details_By_Value_Probability_hints_at_a_scheme_within_30_percent_more()
        {
            // the cheapest scheme of all the tests
            Data.Scheme(1000, 1);
            // The employee and session are made once and shared by both calls below.
            long employee = Data.Employee();
            string session = Data.EmployeeSession(employee);
            // Sends one amount and returns the parsed answer.
            Func<string, JToken> ask = amount => Data.Answer(service.Scheme_Get_Details_By_Value_Probability(
                Data.Request(new { EmployeeId = employee.ToString(), SessionId = session, DeviceID = "d1", Amount = amount })));

            // With 800, the cheapest scheme of 1000 lies within 30% more, since 800 × 1.3 = 1040.
            // The expected text names ₹240, which is 30% of 800.
            Assert.Equal("Add more ₹240 valued Product and you will get scratch card free.", (string)ask("800")["StatusMsg"]);
            // With 700, 700 × 1.3 = 910 falls below 1000, and no scheme of any test is cheaper, so
            // nothing is hinted.
            Assert.Equal("No Records Found.", (string)ask("700")["StatusMsg"]);
        }
    }
}
