/*
 * A report of login activity for the caller's company within a date range. GetData reads the
 * AuditTrails rows for the "Login" page whose CompanyID matches the caller's claim. It groups them
 * in memory by message and returns one LoginAuditReportModel per group, sorted by name. Both date
 * filters default to today, and the dropdown and dynamic-data hooks return null.
 */
using Peach.Core.DatabaseContext;
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Peach.Core;
using Microsoft.AspNetCore.Mvc.Rendering;
using PeachReporting.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Peach.Core.Views.Reports
{
    public class LoginAuditReport : PeachReporting.Core.ReportData
    {
        [DisplayName("From Date")]
        [Filterable]
        public DateTime FromDate { get; set; }

        [DisplayName("To Date")]
        [Filterable]
        public DateTime ToDate { get; set; }
        private readonly IHttpContextAccessor _httpContextAccessor;
        private IPeachCoreDBContext context { get; set; }
        public LoginAuditReport(
            IPeachCoreDBContext dbContext,
            IWebHostEnvironment webHostEnvironment,
            
            IHttpContextAccessor httpContextAccessor
            )
        {
            context = dbContext;
            _httpContextAccessor = httpContextAccessor;
            ReportName = "LoginAuditReport";
            ReportTitle = "Login Audit Report";
            GroupName = "Audit";
            ReportDescription = "";
            _Orientation = ReportOrientation.Portrait;
        }
        public override object GetData()
        {
            var datalist = new List<LoginAuditReportModel>();
            // CompanyID throws when the claim is missing. The range runs from strictly after
            // FromDate to before midnight after ToDate, so a row at 23:59 on ToDate is included,
            // while one at exactly FromDate is not. ToArray loads the rows before grouping.
            foreach (var datum in
                    context.AuditTrails.Where(x=>x.CompanyID == UserAuthExtentions.CompanyID(_httpContextAccessor.HttpContext.User) && x.Page== "Login")
                    .Where(x => x.CreatedDate > FromDate && x.CreatedDate < ToDate.AddDays(1))
                    .ToArray().GroupBy(x => x.Message))
            {
                // Name is the message with "logged in successfully." removed, count is the number
                // of rows in the group, and LastLogin is the latest CreatedDate. Messages without
                // that phrase keep their full text as the name.
                datalist.Add(
                    new LoginAuditReportModel()
                    {
                        Name = datum.Key.Replace("logged in successfully.", ""),
                        count = datum.Count(),
                        LastLogin = datum.OrderBy(x => x.CreatedDate).Last().CreatedDate.ToString("yyyy/MM/dd HH:mm")
                    });
            }
            return datalist.OrderBy(x => x.Name).ToList();
        }
        public override dynamic GetDefaultData(string FieldName)
        {
            if (FieldName == "FromDate" || FieldName == "ToDate")
            {
                // Both dates default to today's date as yyyy-MM-dd text, so the default range is
                // just today.
                return DateTime.Now.ToString("yyyy-MM-dd");
            }
            return null;
        }
        public override IEnumerable<SelectListItem> GetDropwdownData(string FieldName)
        {
            return null;
        }
        public override dynamic GetDynamicData(string FieldName, string value)
        {
            return null;
        }
        public override string GetTextFromValue(string FieldName)
        {
            // Only the "Date" field has text: FromDate's month and year.
            if (FieldName == "Date")
                return FromDate.ToString("MMMM yyyy");

            return null;
        }
    }

    public class LoginAuditReportModel
    {
        public string Name { get; set; }
        public int count { get; set; }
        public string LastLogin { get; set; }
    }
}
