/*
 * Sends HTML mail through an SMTP server set in appSettings, and builds the HTML bodies for an
 * order notification. Send_Email_Custom_Sender builds a MailMessage from the caller's addresses
 * and hands it to SendEmail, which creates the SmtpClient from config keys.
 * Email_Template_Order_Detail queries the order lines, then calls the stockist, business partner
 * and employee builders and splices their HTML into its own table. Email_Standard_Template wraps
 * any body in the page shell with logo and footer. The template builders catch errors and return
 * "1|" plus the message instead of markup; the mail methods rethrow errors as a plain Exception
 * that carries only the message.
 */
using System;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Net.Mail;
using System.Net;
using System.Data;
using System.Data.SqlClient;


namespace SynoLia
{
    /// <summary>
    /// All members are static and hold no state. Building one order body runs four queries: one in
    /// Email_Template_Order_Detail and one in each of the three detail builders it calls.
    /// </summary>
    public class Helper 
    {

        #region Email Functions

        /// <summary>
        /// sTo goes straight into one MailAddress, so it must be a single address; sCC and sBCC are
        /// semicolon-separated lists. An empty sFromEmailId falls back to SMTP_FromEmail. A null
        /// sFromEmailId throws at the Length check. Every failure, from a malformed address to an
        /// SMTP error, is rethrown as a new Exception with the message only, and the original type
        /// and stack trace are lost.
        /// </summary>
        public static void Send_Email_Custom_Sender(string sTo, string sHTMLBody, string sSubject, string sBCC, string sCC, string sFromEmailId)
        {
            try
            {
                MailMessage mailMsg = new MailMessage();

                mailMsg.Subject = sSubject;
                mailMsg.Body = sHTMLBody;
                mailMsg.To.Add(new MailAddress(sTo));
                if (sFromEmailId.Length == 0)
                {
                    mailMsg.From = new MailAddress(Convert.ToString(ConfigurationManager.AppSettings["SMTP_FromEmail"]));
                }
                else
                {
                    mailMsg.From = new MailAddress(sFromEmailId);
                }

                if (!string.IsNullOrEmpty(sCC))
                {
                    string[] cc = sCC.Split(';');
                    for (int i = 0; i < cc.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(cc[i]))
                        {
                            mailMsg.CC.Add(new MailAddress(cc[i]));
                        }

                    }
                }
                if (!string.IsNullOrEmpty(sBCC))
                {
                    string[] bcc = sBCC.Split(';');
                    for (int i = 0; i < bcc.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(bcc[i]))
                        {
                            mailMsg.Bcc.Add(new MailAddress(bcc[i]));
                        }

                    }
                }

                // The body is always sent as HTML at high priority, which matches the markup the
                // template methods below produce.
                mailMsg.IsBodyHtml = true;
                mailMsg.Priority = MailPriority.High;

                SendEmail(mailMsg);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message.ToString());
            }
        }

        /// <summary>
        /// The parameter is typed object but must be a MailMessage. Any other type fails the cast
        /// before the try with an InvalidCastException, which is not rewrapped.
        /// </summary>
        public static void SendEmail(object mailMsg)
        {
            MailMessage thisMessage = (MailMessage)mailMsg;
            try
            {
                // SMTP_Port is parsed with Convert.ToInt16, so a value above 32767 throws
                // OverflowException. The using block disposes the client once Send returns or
                // throws.
                using (SmtpClient smtpClient = new SmtpClient(ConfigurationManager.AppSettings["SMTP_Host"], (int)Convert.ToInt16(ConfigurationManager.AppSettings["SMTP_Port"])))
                {
                    // Credentials are always attached, even when the username and password keys
                    // are missing.
                    NetworkCredential cerditial = new NetworkCredential();
                    cerditial.UserName = Convert.ToString(ConfigurationManager.AppSettings["SMTP_Username"]);
                    cerditial.Password = Convert.ToString(ConfigurationManager.AppSettings["SMTP_Password"]);
                    smtpClient.Credentials = cerditial;
                    // SSL is on only when SMTP_SSL is exactly lowercase "true", because string
                    // equality is case-sensitive; "True" or a missing key leaves it off.
                    smtpClient.EnableSsl = (ConfigurationManager.AppSettings["SMTP_SSL"] == "true" ? true : false);
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtpClient.Send(thisMessage);
                }
            }
            catch (SmtpException smtpException)
            {
                // Only SmtpException is rewrapped here. Other exceptions pass up unchanged, and
                // Send_Email_Custom_Sender then wraps them in a plain Exception as well.
                throw new Exception(smtpException.Message.ToString());
            }
        }


        /// <summary>
        /// Puts sEmailBody, inserted as is without escaping, into the middle row of a fixed 750px
        /// centred table that sits between the logo row and the footer rows. The result is a full
        /// HTML document ready for the Body of a MailMessage.
        /// </summary>
        public static string Email_Standard_Template(string sEmailBody)
        {
            StringBuilder sTemplate = new StringBuilder();
            // The body style sets text-transform uppercase, so all text in the mail, including the
            // inserted body, shows in capitals in clients that apply the head styles.
            sTemplate.Append("<!doctype html><html><head><meta charset=\"utf-8\"><style>body {font-size: 14px;font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif';text-transform: uppercase;padding: 0px;margin: 2px;font-weight: 300;}.customisation-display ul {background: #fff;margin: 0;padding: 0;font-size: 14px;list-style: none;}.customisation-display ul li {float: left;margin-right: 30px;}.customisation-display span {margin-right: 5px;font-weight: 300;}table tr td {border: 1px solid #f7f7f7;padding:5px;}</style></head>");
            sTemplate.Append("<body style=\"background-color: #f7f7f7;\">");
            sTemplate.Append("<table width=\"750\" border=\"0\" align=\"center\" cellpadding=\"0\" cellspacing=\"0\" bgcolor=\"#fff\">");
            sTemplate.Append("<tbody>");
            sTemplate.Append("<tr><td align=\"center\" valign=\"middle\" style=\"padding: 20px\">");
            // The logo URL is domainName joined directly to a relative path, so the configured
            // value must end with a slash for the image path to resolve.
            sTemplate.Append("<img src=\"" + ConfigurationManager.AppSettings["domainName"] + "img/kh-logo-default.png\" alt=\"\" />");
            sTemplate.Append("</td></tr>");
            sTemplate.Append("<tr><td>" + sEmailBody + "</td></tr>");
            sTemplate.Append("<tr><td align=\"center\" style=\"padding: 20px 10px; font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 12px; color: #787878; border-top: 1px solid #efefef\">Unit 1, Sample Building, Example Road, Sample City - 000000</td></tr>");
             sTemplate.Append("<tr><td align=\"center\" style=\"padding: 10px; font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 12px; color: #787878; border-top: 1px solid #efefef\">&copy; 2018 BradetoHealth</td></tr>");
            sTemplate.Append("</body>");
            sTemplate.Append("</html>");
            return sTemplate.ToString();
        }

        /// <summary>
        /// Returns either the finished order markup or the string "1|" plus an exception message.
        /// An error inside a nested builder does not reach this catch: that builder's own "1|" text
        /// is appended into the markup in place of its table.
        /// </summary>
        public static string Email_Template_Order_Detail(long OrderId, string connString)
        {
            string sReturn = "";
            StringBuilder sTemplate = new StringBuilder();
            DataSet ds;
            try
            {
                // The same query result feeds the header, the line rows and the grand total.
                // Header fields are read from the first row, so every row is expected to carry the
                // order-level columns.
                ds = SqlHelper.ExecuteDataset(connString, "Order_Details_Get_By_OrderId", OrderId);
                int Qty = 0;
                sTemplate.Append("<table width=\"100%\" border=\"0\" align=\"center\" cellpadding=\"10\" cellspacing=\"0\" bgcolor=\"#fff\">");
                sTemplate.Append("<tbody>");
                sTemplate.Append("<tr><td>");
                sTemplate.Append("<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">");
                sTemplate.Append("<tr>");
                sTemplate.Append("<td align=\"left\" style=\"padding: 10px 20px; font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 14px; color: #787878\">");
                // An order with no rows throws IndexOutOfRangeException here, and the method
                // returns the "1|" error string instead of markup.
                sTemplate.Append("ORDER NO : #" + Convert.ToString(ds.Tables[0].Rows[0]["OrderNo"]));
                sTemplate.Append("</td>");
                sTemplate.Append("<td align=\"right\" style=\"padding: 10px 20px; font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 14px; color: #787878\">");
                // In a custom format the "/" stands for the current culture's date separator, so
                // under a culture that uses dots the slashes become dots.
                sTemplate.Append("ORDER DATE : " + System.Convert.ToDateTime(ds.Tables[0].Rows[0]["CreatedDateTime"]).ToString("dd/MM/yyyy"));
                sTemplate.Append("</td>");
                sTemplate.Append("</tr>");
                sTemplate.Append("<tr><td colspan=\"2\" align=\"center\" style=\"font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 14px; color: #787878; border-bottom: 1px solid #efefef\">ORDER SUMMARY</td></tr>");
                sTemplate.Append("</table><br>");
                sTemplate.Append("<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" class=\"table\">");
                sTemplate.Append("<thead><tr><td></td><td align=\"left\">Product Name</td><td align=\"left\">Scheme Opted</td><td width=\"80px\" align=\"right\">Qty</td><td width=\"100px\" align=\"right\">Amount</td></tr></thead>");
                sTemplate.Append("<tbody>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    sTemplate.Append("<tr>");
                    // Convert.ToString turns a DBNull column into an empty string, so a missing
                    // image name leaves the src ending at the media folder.
                    sTemplate.Append("<td align=\"center\" valign=\"middle\"><img src=\"" + ConfigurationManager.AppSettings["domainName"] + "admin/media/product/" + Convert.ToString(dr["ProductImageName"]) + "\" style=\"width:150px;\" /></td>");
                    sTemplate.Append("<td align=\"left\">" + Convert.ToString(dr["ProductName"]) + "<p style=\"font-weight: 300;\">" + Convert.ToString(dr["ProductDescription"]) + "</p></td>");
                    // The scheme column is blank when SchemeId is 0 and otherwise reads
                    // "SchemeName|VoucherCode". A DBNull SchemeId makes Convert.ToInt64 throw,
                    // which fails the whole template.
                    sTemplate.Append("<td align=\"left\">" + (Convert.ToInt64(dr["SchemeId"]) == 0 ? "" : Convert.ToString(dr["SchemeName"]) + "|" + Convert.ToString(dr["VoucherCode"])) + "</td>");
                    sTemplate.Append("<td width=\"80px\" align=\"right\">" + Convert.ToString(dr["Qty"]) + "</td>");
                    // The {0:n0} format rounds to a whole number and adds group separators; under
                    // en-US, 1234567.8 prints as "1,234,568".
                    sTemplate.Append("<td width=\"100px\" align=\"right\">" + String.Format("{0:n0}", (System.Convert.ToDouble(dr["PTR"]))) + "</td>");
                    sTemplate.Append("</tr>");
                    // Each line's quantity goes through Convert.ToInt16, so a single line above
                    // 32767 throws OverflowException. The running sum is an int, so the total
                    // itself can exceed that limit.
                    Qty = Qty + Convert.ToInt16(dr["Qty"]);
                }
               // The grand total is the first row's TotalAmount, not a sum of the PTR values
               // listed above, so the two can differ if the query data differs.
               var totalamount = String.Format("{0:n0}", (System.Convert.ToDouble(ds.Tables[0].Rows[0]["TotalAmount"])));

                sTemplate.Append("<tr>");
                sTemplate.Append("<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" class=\"table\"><tbody>");
                sTemplate.Append("<tr><td align=\"right\">Total Qty</td><td align=\"right\" width=\"100px\">" + Qty.ToString() + "</td></tr>");
                sTemplate.Append("<tr><td align=\"right\">Grand Total</td><td align=\"right\" width=\"100px\">" + totalamount + "</td></tr>");
                sTemplate.Append("</tbody></table>");
                sTemplate.Append("</tr>");
                sTemplate.Append("</tbody>");
                sTemplate.Append("</table>");
                sTemplate.Append("</td></tr>");
                sTemplate.Append("<tr><td align=\"left\" style=\"font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 14px; color: #787878; border-bottom: 1px solid #efefef\">Stockist Detail</td></tr>");
                sTemplate.Append("<tr><td>");
                // The stockist markup is inserted exactly as returned; a failed stockist query
                // shows up here as "1|" text.
                sTemplate.Append(Email_Template_Stockist_Detail_By_OrderId(OrderId, connString));
                sTemplate.Append("</td></tr>");
                sTemplate.Append("<tr><td align=\"left\" style=\"font-family:'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 14px; color: #787878; border-bottom: 1px solid #efefef\">Business Partner</td></tr>");
                // Like the stockist section, this inserts the business partner builder's output
                // directly, including an error string if its query failed.
                sTemplate.Append(Email_Template_BusinessPartner_Detail_By_OrderId(OrderId, connString));
                sTemplate.Append("</td></tr>"); 
                sTemplate.Append("<tr><td>");
                sTemplate.Append("<td align=\"left\" style=\"font-family: 'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 14px; color: #787878; border-bottom: 1px solid #efefef\">Employee</td></tr>");

                // The employee builder's output is inserted the same way. After that, only the
                // closing thank-you row and the outer table end remain.
                sTemplate.Append(Email_Template_Employee_Detail_By_OrderId(OrderId, connString));
                sTemplate.Append("</td></tr>");

                sTemplate.Append("<tr><td align=\"left\" style=\"padding-top:20px;font-family:'Myriad Pro', 'DejaVu Sans Condensed', Helvetica, Arial, 'sans-serif'; font-size: 14px; color: #787878;\">Thank You,<br /> Team Bradeto Health</td></tr>");
                sTemplate.Append("</tbody></table>");
                sReturn = sTemplate.ToString();

            }
            catch (Exception Ex)
            {
                sReturn = "1|" + Ex.Message.ToString();
            }
            return sReturn;
        }
        /// <summary>
        /// Renders one table row per stockist returned for the order. If the query returns no rows,
        /// the result is a table with only its header. A failed query returns "1|" plus the
        /// message, which the caller embeds as is.
        /// </summary>
        public static string Email_Template_Stockist_Detail_By_OrderId(long OrderId, string connString)
        {
            string sReturn = "";
            StringBuilder sTemplate = new StringBuilder();
            StringBuilder stemplatefooter = new StringBuilder();
            StringBuilder stemplatebottom = new StringBuilder();
            StringBuilder stemplateTest = new StringBuilder();
            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(connString, "Order_Get_Stockist_By_OrderId", OrderId);

                sTemplate.Append("<br/><h3>Stockist Details</h3><br/>");
                sTemplate.Append("<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" class=\"table\">");
                sTemplate.Append("<thead><tr><td colspan=\"2\" align=\"left\">Stockist Name</td><td align=\"left\">Email Id</td><td colspan=\"2\" width=\"80px\" align=\"left\">ContactNo</td></tr></thead>");
                sTemplate.Append("<tbody>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    sTemplate.Append("<tr>");
                    // Convert.ToString gives an empty string for DBNull columns, so a missing
                    // name, email or contact number renders as an empty cell rather than throwing.
                    sTemplate.Append("<td colspan=\"2\" align=\"left\">" + Convert.ToString(dr["StockistName"]) + "</td>");
                    sTemplate.Append("<td align=\"left\">" + Convert.ToString(dr["Email"]) + "</td>");
                    sTemplate.Append("<td colspan=\"2\" width=\"100px\" align=\"left\">" + Convert.ToString(dr["ContactNo"]) + "</td>");
                    sTemplate.Append("</tr>");
                   
                }
                sTemplate.Append("</tbody>");
                sTemplate.Append("</table>");
              
                sReturn = sTemplate.ToString();

            }
            catch (Exception Ex)
            {
                sReturn = "1|" + Ex.Message.ToString();
            }
            return sReturn;
        }
        /// <summary>
        /// Renders one row per employee record of the order, with code, name, HQ name, email and
        /// designation. No rows gives a header-only table, and on an exception it returns "1|" plus
        /// the message instead of markup.
        /// </summary>
        public static string Email_Template_Employee_Detail_By_OrderId(long OrderId, string connString)
        {
            string sReturn = "";
            StringBuilder sTemplate = new StringBuilder();
            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(connString , "Order_Get_Employee_By_OrderId", OrderId);
               
                sTemplate.Append("<br/><h3>BusinessPartner Details</h3><br/>");
                sTemplate.Append("<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" class=\"table\">");
                sTemplate.Append("<thead><tr><td>EmployeeCode</td><td align=\"left\">Name</td><td align=\"left\">HQ</td><td width=\"80px\" align=\"left\">Email</td><td width=\"150px\" align=\"left\">Designation</td></tr></thead>");
                sTemplate.Append("<tbody>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    sTemplate.Append("<tr>");
                    sTemplate.Append("<td align=\"left\" align=\"left\">" + Convert.ToString(dr["EmployeeCode"]) + "</td>");
                    sTemplate.Append("<td align=\"left\">" + Convert.ToString(dr["Name"]) + "</td>");
                    sTemplate.Append("<td align=\"left\">" + Convert.ToString(dr["HQname"]) + "</td>");
                    sTemplate.Append("<td width=\"80px\" align=\"left\">" + Convert.ToString(dr["Email"]) + "</td>");
                    sTemplate.Append("<td width=\"100px\" align=\"left\">" + Convert.ToString(dr["DesignationName"]) + "</td>");
                    sTemplate.Append("</tr>");
                }
                sTemplate.Append("</tbody>");
                sTemplate.Append("</table>");
                sReturn = sTemplate.ToString();

            }
            catch (Exception Ex)
            {
                sReturn = "1|" + Ex.Message.ToString();
            }
            return sReturn;
        }
        /// <summary>
        /// Renders one row per business partner record of the order. Phone1 and Address1 fill the
        /// contact and address columns. No rows gives a header-only table, and errors come back as
        /// "1|" plus the message.
        /// </summary>
        public static string Email_Template_BusinessPartner_Detail_By_OrderId(long OrderId, string connString)
        {
            string sReturn = "";
            StringBuilder sTemplate = new StringBuilder();
            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(connString, "Order_Get_BusinessPartner_By_OrderId", OrderId);

                sTemplate.Append("<br/><h3>Retailer Details</h3><br/>");
                sTemplate.Append("<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" class=\"table\">");
                sTemplate.Append("<thead><tr><td>BusinessName</td><td align=\"left\">Contact Person</td><td align=\"left\">Email Id</td><td width=\"80px\" align=\"left\">Contact No</td><td width=\"150px\" align=\"left\">Address</td></tr></thead>");
                sTemplate.Append("<tbody>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    sTemplate.Append("<tr>");
                    sTemplate.Append("<td align=\"left\" align=\"left\">" + Convert.ToString(dr["BusinessName"]) + "</td>");
                    // The contact person cell is always written empty, because
                    // Convert.ToString("") returns an empty string whatever the row holds.
                    sTemplate.Append("<td align=\"left\">" + Convert.ToString("") + "</td>");
                    sTemplate.Append("<td align=\"left\">" + Convert.ToString(dr["Email"]) + "</td>");
                    sTemplate.Append("<td width=\"80px\" align=\"left\">" + Convert.ToString(dr["Phone1"]) + "</td>");
                    sTemplate.Append("<td width=\"100px\" align=\"left\">" + Convert.ToString((dr["Address1"])) + "</td>");
                    sTemplate.Append("</tr>");
                }
                sTemplate.Append("</tbody>");
                sTemplate.Append("</table>");
                sReturn = sTemplate.ToString();

            }
            catch (Exception Ex)
            {
                sReturn = "1|" + Ex.Message.ToString();
            }
            return sReturn;
        }
        #endregion
    }
}
