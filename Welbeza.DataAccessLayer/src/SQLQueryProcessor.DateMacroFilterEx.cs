/*
 * Turns a named relative-date macro such as TODAY, LAST_WEEK or THIS_QUARTER_TO_DATE into a
 * concrete date filter, with every date worked out from the local clock at the moment of the call.
 * PrepareDateMacroFilterEx picks the calendar bounds for the macro and writes them as DAY, MONTH
 * and YEAR elements, plus HOUR, MINUTE and SECOND for most macros, inside one or two VALUE
 * elements. The field name, the operator and an optional relationship name are written beside
 * those values. The assembled text is parsed into a detached FILTER element, and the operator name
 * is mapped through NSearchCommon.GetSearchOperatorValue. Both are then passed to
 * PrepareDateFilterEx, whose result is returned. No state is kept between calls.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using Microsoft.Data.SqlXml;
using System.Xml;
using Welbeza;

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        /// <summary>
        /// Returns exactly what PrepareDateFilterEx builds from the FILTER element made here.
        /// TempFilterObj is passed through untouched. FieldName is passed on and also fills the
        /// EXPRESSION element. InputFieldValue selects the macro and must equal one of the case
        /// labels exactly, including upper case and underscores. RelationshipName is optional and
        /// is added only when it is non-empty.
        /// </summary>
        public StringBuilder PrepareDateMacroFilterEx(FilterCollection TempFilterObj, String FieldName, String InputFieldValue, String RelationshipName)
        {
            // Holds the operator name for the chosen macro. If InputFieldValue matches no case, it
            // stays null, and that null is the value that reaches GetSearchOperatorValue.
            string LSelectedSearchOperator = null;
            // Receives the converted form of the operator name. This converted value, not the raw
            // name, is what goes to PrepareDateFilterEx. The raw name is also written as text
            // inside the OPERATOR element.
            string OutputFieldValue = null;
            // Collects the inner XML of the FILTER element as plain text. Every case appends
            // complete, balanced elements, because the whole string is parsed in one step when it
            // is assigned to InnerXml at the end.
            StringBuilder LFilterString = null;
            // The start and end of the range in the week and month cases. The quarter and year
            // cases do not use these two; they write fixed day and month numbers and take the year
            // from the clock.
            DateTime LFirstDate;
            DateTime LSecondDate;
            // The clock is read once, so all the bounds built in a call come from the same
            // instant. DateTime.Now is local time, so the macros follow the time zone of the
            // machine that runs this code.
            DateTime LTodayDate = DateTime.Now;
            // This document exists only to create the FILTER element. The element is never
            // appended to it, so the element stays a detached node that is handed on by itself.
            XmlDocument myXmlDocument = null;
            XmlNode myXmlElement = null;
            // LDaysCount holds the number of days to step back from today in the week and month
            // cases.
            int LDaysCount = 0;
            // LMonthStart and LMonthEnd are the first and last month numbers of a quarter, and
            // LDayEnd is the last day of that end month.
            int LMonthStart = 0;
            int LMonthEnd = 0;
            // LMonthCount is the zero-based quarter index computed from today's month.
            int LMonthCount = 0;
            // In the quarter and year cases, LDayCount carries a year number rather than a count
            // of days. It is written straight into the YEAR elements.
            int LDayCount = 0;
            int LDayEnd = 0;

            myXmlDocument = new XmlDocument();
            // Created before the switch, so an unmatched macro still produces a FILTER element. In
            // that case the element simply has no children, because the builder stays empty.
            myXmlElement = myXmlDocument.CreateNode(XmlNodeType.Element, "FILTER", "");
            LFilterString = new StringBuilder();

            // The match is an exact, case-sensitive string comparison. There is no default branch,
            // so unknown text leaves both LFilterString and LSelectedSearchOperator unset, and the
            // method still goes on to the conversion and hand-off below.
            switch (InputFieldValue)
            {
                // An equality test on today's date. Unlike the range cases, no HOUR, MINUTE or
                // SECOND is written here, so the value carries only DAY, MONTH and YEAR.
                case "TODAY":
                    // The same operator name is also written as a literal in the OPERATOR element
                    // below. The two must agree, because one is converted and the other is parsed
                    // into the element.
                    LSelectedSearchOperator = "EQUALTO";
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    LFilterString.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    LFilterString.Append("<EXPRESSIONVALUE>");
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LTodayDate.Day);
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LTodayDate.Month);
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // The same equality layout as TODAY, applied to the previous calendar day.
                case "YESTERDAY":
                    LSelectedSearchOperator = "EQUALTO";
                    // This overwrites LTodayDate for the rest of the call. AddDays carries over
                    // month and year boundaries: on 1 Mar 2024 it gives 29 Feb 2024, and on 1 Jan
                    // 2024 it gives 31 Dec 2023.
                    LTodayDate = DateTime.Now.AddDays(-1);
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    LFilterString.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    LFilterString.Append("<EXPRESSIONVALUE>");
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LTodayDate.Day);
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LTodayDate.Month);
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // The range runs from the Sunday that starts the current week to the following
                // Saturday. It can include days after today.
                case "THIS_WEEK":
                    LSelectedSearchOperator = "INRANGE";
                    // DayOfWeek counts from Sunday as 0 up to Saturday as 6, so this value is the
                    // number of days since the last Sunday. It is 0 when today is a Sunday.
                    LDaysCount = (int)LTodayDate.DayOfWeek;
                    // For example, on Wednesday 14 Feb 2024 the value is 3, which gives Sunday 11
                    // Feb. Adding 6 days then gives Saturday 17 Feb as the end.
                    LFirstDate = LTodayDate.AddDays(-(LDaysCount));
                    LSecondDate = LFirstDate.AddDays(6);

                    // All the INRANGE cases share this layout. The first VALUE is the start at
                    // 00:00:00, and the VALUE marked Order 2 is the end at 23:59:59, so the end
                    // day is included up to its last whole second.
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                               "<OPERATOR>INRANGE</OPERATOR>" +
                                               "<EXPRESSIONVALUE>" +
                                               "<VALUE>" +
                                               "<DAY>{1}</DAY>" +
                                               "<MONTH>{2}</MONTH>" +
                                               "<YEAR>{3}</YEAR>" +
                                               "<HOUR>00</HOUR>" +
                                               "<MINUTE>00</MINUTE>" +
                                               "<SECOND>00</SECOND>" +
                                               "</VALUE>" +
                                               "<VALUE Order=\"2\">" +
                                               "<DAY>{4}</DAY>" +
                                               "<MONTH>{5}</MONTH>" +
                                               "<YEAR>{6}</YEAR>" +
                                               "<HOUR>23</HOUR>" +
                                               "<MINUTE>59</MINUTE>" +
                                               "<SECOND>59</SECOND>" +
                                               "</VALUE>" +
                                               "</EXPRESSIONVALUE>",
                                               FieldName, LFirstDate.Day, LFirstDate.Month, LFirstDate.Year, LSecondDate.Day, LSecondDate.Month, LSecondDate.Year);
                    break;

                // Starts on the same Sunday as THIS_WEEK but ends at today instead of Saturday. On
                // Wednesday 14 Feb 2024 the range is 11 Feb to 14 Feb.
                case "THIS_WEEK_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LDaysCount = (int)LTodayDate.DayOfWeek;
                    // Only the start is computed here. The end VALUE reads today's day, month and
                    // year directly from LTodayDate.
                    LFirstDate = LTodayDate.AddDays(-(LDaysCount));

                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>" +
                                              "<VALUE>" +
                                              "<DAY>{1}</DAY>" +
                                              "<MONTH>{2}</MONTH>" +
                                              "<YEAR>{3}</YEAR>" +
                                              "<HOUR>00</HOUR>" +
                                              "<MINUTE>00</MINUTE>" +
                                              "<SECOND>00</SECOND>" +
                                              "</VALUE>" +
                                              "<VALUE Order=\"2\">" +
                                              "<DAY>{4}</DAY>" +
                                              "<MONTH>{5}</MONTH>" +
                                              "<YEAR>{6}</YEAR>" +
                                              "<HOUR>23</HOUR>" +
                                              "<MINUTE>59</MINUTE>" +
                                              "<SECOND>59</SECOND>" +
                                              "</VALUE>" +
                                              "</EXPRESSIONVALUE>",
                                              FieldName, LFirstDate.Day, LFirstDate.Month, LFirstDate.Year, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;

                // The range covers the whole previous Sunday-to-Saturday week and does not touch
                // the current week.
                case "LAST_WEEK":
                    LSelectedSearchOperator = "INRANGE";
                    LDaysCount = (int)LTodayDate.DayOfWeek;
                    // The extra day steps past the current week's Sunday and lands on the previous
                    // Saturday. Without it, the end bound would be this week's Sunday.
                    LDaysCount = LDaysCount + 1;
                    LSecondDate = LTodayDate.AddDays(-(LDaysCount));
                    // For example, on Wednesday 14 Feb 2024 the step back is 3 + 1 = 4 days, which
                    // gives Saturday 10 Feb as the end. Going back 6 more days gives Sunday 4 Feb
                    // as the start.
                    LFirstDate = LSecondDate.AddDays(-6);
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>" +
                                              "<VALUE>" +
                                              "<DAY>{1}</DAY>" +
                                              "<MONTH>{2}</MONTH>" +
                                              "<YEAR>{3}</YEAR>" +
                                              "<HOUR>00</HOUR>" +
                                              "<MINUTE>00</MINUTE>" +
                                              "<SECOND>00</SECOND>" +
                                              "</VALUE>" +
                                              "<VALUE Order=\"2\">" +
                                              "<DAY>{4}</DAY>" +
                                              "<MONTH>{5}</MONTH>" +
                                              "<YEAR>{6}</YEAR>" +
                                              "<HOUR>23</HOUR>" +
                                              "<MINUTE>59</MINUTE>" +
                                              "<SECOND>59</SECOND>" +
                                              "</VALUE>" +
                                              "</EXPRESSIONVALUE>",
                                              FieldName, LFirstDate.Day, LFirstDate.Month, LFirstDate.Year, LSecondDate.Day, LSecondDate.Month, LSecondDate.Year);
                    break;

                // Starts on the Sunday of the previous week and runs through today. The range
                // therefore covers the whole of last week plus the current week so far.
                case "LAST_WEEK_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LDaysCount = (int)LTodayDate.DayOfWeek;
                    LDaysCount = LDaysCount + 1;
                    // These two steps land on the same Sunday as LAST_WEEK, done in one variable.
                    // On 14 Feb 2024 the range is 4 Feb to 14 Feb.
                    LFirstDate = LTodayDate.AddDays(-(LDaysCount));
                    LFirstDate = LFirstDate.AddDays(-6);

                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>" +
                                              "<VALUE>" +
                                              "<DAY>{1}</DAY>" +
                                              "<MONTH>{2}</MONTH>" +
                                              "<YEAR>{3}</YEAR>" +
                                              "<HOUR>00</HOUR>" +
                                              "<MINUTE>00</MINUTE>" +
                                              "<SECOND>00</SECOND>" +
                                              "</VALUE>" +
                                              "<VALUE Order=\"2\">" +
                                              "<DAY>{4}</DAY>" +
                                              "<MONTH>{5}</MONTH>" +
                                              "<YEAR>{6}</YEAR>" +
                                              "<HOUR>23</HOUR>" +
                                              "<MINUTE>59</MINUTE>" +
                                              "<SECOND>59</SECOND>" +
                                              "</VALUE>" +
                                              "</EXPRESSIONVALUE>",
                                              FieldName, LFirstDate.Day, LFirstDate.Month, LFirstDate.Year, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;

                // The range covers the whole current calendar month, from day 1 to its last day,
                // whatever today's date is.
                case "THIS_MONTH":
                    LSelectedSearchOperator = "INRANGE";
                    LDaysCount = LTodayDate.Day;
                    // Stepping back Day minus 1 days always lands on day 1 of the current month.
                    // On 15 Feb 2024 that is 14 days back, which gives 1 Feb.
                    LDaysCount = LDaysCount - 1;
                    LFirstDate = LTodayDate.AddDays(-(LDaysCount));
                    // Adding one month to day 1 and then subtracting one day gives the true last
                    // day, so month length and leap years are handled. From 1 Feb 2024 this gives
                    // 1 Mar and then 29 Feb.
                    LSecondDate = LFirstDate.AddMonths(1);
                    LSecondDate = LSecondDate.AddDays(-1);

                    // The start DAY is written as a literal 1. Only the month and year of
                    // LFirstDate are used, and its day is 1 anyway.
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                             "<OPERATOR>INRANGE</OPERATOR>" +
                                             "<EXPRESSIONVALUE>" +
                                             "<VALUE>" +
                                             "<DAY>1</DAY>" +
                                             "<MONTH>{1}</MONTH>" +
                                             "<YEAR>{2}</YEAR>" +
                                             "<HOUR>00</HOUR>" +
                                             "<MINUTE>00</MINUTE>" +
                                             "<SECOND>00</SECOND>" +
                                             "</VALUE>" +
                                             "<VALUE Order=\"2\">" +
                                             "<DAY>{3}</DAY>" +
                                             "<MONTH>{4}</MONTH>" +
                                             "<YEAR>{5}</YEAR>" +
                                             "<HOUR>23</HOUR>" +
                                             "<MINUTE>59</MINUTE>" +
                                             "<SECOND>59</SECOND>" +
                                             "</VALUE>" +
                                             "</EXPRESSIONVALUE>",
                                             FieldName, LFirstDate.Month, LFirstDate.Year, LSecondDate.Day, LSecondDate.Month, LSecondDate.Year);
                    break;

                // Runs from day 1 of the current month through today. On 15 Feb 2024 the range is
                // 1 Feb to 15 Feb.
                case "THIS_MONTH_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LDaysCount = LTodayDate.Day;
                    LDaysCount = LDaysCount - 1;
                    // This is the same step back as in THIS_MONTH, so LFirstDate.Day here is 1.
                    LFirstDate = LTodayDate.AddDays(-(LDaysCount));

                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>" +
                                              "<VALUE>" +
                                              "<DAY>{1}</DAY>" +
                                              "<MONTH>{2}</MONTH>" +
                                              "<YEAR>{3}</YEAR>" +
                                              "<HOUR>00</HOUR>" +
                                              "<MINUTE>00</MINUTE>" +
                                              "<SECOND>00</SECOND>" +
                                              "</VALUE>" +
                                              "<VALUE Order=\"2\">" +
                                              "<DAY>{4}</DAY>" +
                                              "<MONTH>{5}</MONTH>" +
                                              "<YEAR>{6}</YEAR>" +
                                              "<HOUR>23</HOUR>" +
                                              "<MINUTE>59</MINUTE>" +
                                              "<SECOND>59</SECOND>" +
                                              "</VALUE>" +
                                              "</EXPRESSIONVALUE>",
                                              FieldName, LFirstDate.Day, LFirstDate.Month, LFirstDate.Year, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;

                // Subtracting the full day count lands on the last day of the previous month,
                // which becomes the end bound. The start is the first day of that month. For
                // example, on 10 Feb 2024 the range is 1 Jan to 31 Jan.
                case "LAST_MONTH":
                    LSelectedSearchOperator = "INRANGE";
                    LDaysCount = LTodayDate.Day;
                    // AddDays crosses year boundaries as well. On 5 Jan 2024, stepping back 5 days
                    // gives 31 Dec 2023 as the end bound.
                    LSecondDate = LTodayDate.AddDays(-(LDaysCount));
                    // Adding 1 minus the day number moves to day 1 of that month. From 31 Dec 2023
                    // that is 30 days back, which gives 1 Dec 2023, so the year comes from the
                    // DateTime and not from today.
                    LFirstDate = LSecondDate.AddDays(1 - LSecondDate.Day);

                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>" +
                                              "<VALUE>" +
                                              "<DAY>{1}</DAY>" +
                                              "<MONTH>{2}</MONTH>" +
                                              "<YEAR>{3}</YEAR>" +
                                              "<HOUR>00</HOUR>" +
                                              "<MINUTE>00</MINUTE>" +
                                              "<SECOND>00</SECOND>" +
                                              "</VALUE>" +
                                              "<VALUE Order=\"2\">" +
                                              "<DAY>{4}</DAY>" +
                                              "<MONTH>{5}</MONTH>" +
                                              "<YEAR>{6}</YEAR>" +
                                              "<HOUR>23</HOUR>" +
                                              "<MINUTE>59</MINUTE>" +
                                              "<SECOND>59</SECOND>" +
                                              "</VALUE>" +
                                              "</EXPRESSIONVALUE>",
                                              FieldName, LFirstDate.Day, LFirstDate.Month, LFirstDate.Year, LSecondDate.Day, LSecondDate.Month, LSecondDate.Year);
                    break;

                // Runs from day 1 of the previous month through today, covering the whole previous
                // month plus the current month so far.
                case "LAST_MONTH_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LDaysCount = LTodayDate.Day;
                    // On 10 Mar 2024 this gives 29 Feb. The next line steps back a further 28 days
                    // to 1 Feb, so the range is 1 Feb to 10 Mar 2024.
                    LFirstDate = LTodayDate.AddDays(-(LDaysCount));
                    LFirstDate = LFirstDate.AddDays(1 - LFirstDate.Day);
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                               "<OPERATOR>INRANGE</OPERATOR>" +
                                               "<EXPRESSIONVALUE>" +
                                               "<VALUE>" +
                                               "<DAY>{1}</DAY>" +
                                               "<MONTH>{2}</MONTH>" +
                                               "<YEAR>{3}</YEAR>" +
                                               "<HOUR>00</HOUR>" +
                                               "<MINUTE>00</MINUTE>" +
                                               "<SECOND>00</SECOND>" +
                                               "</VALUE>" +
                                               "<VALUE Order=\"2\">" +
                                               "<DAY>{4}</DAY>" +
                                               "<MONTH>{5}</MONTH>" +
                                               "<YEAR>{6}</YEAR>" +
                                               "<HOUR>23</HOUR>" +
                                               "<MINUTE>59</MINUTE>" +
                                               "<SECOND>59</SECOND>" +
                                               "</VALUE>" +
                                               "</EXPRESSIONVALUE>",
                                               FieldName, LFirstDate.Day, LFirstDate.Month, LFirstDate.Year, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;

                // The range covers the whole calendar quarter that contains today, in today's
                // year. It can include days after today.
                case "THIS_QUARTER":
                    LSelectedSearchOperator = "INRANGE";
                    // Integer division maps months 1 to 3 to 0, 4 to 6 to 1, 7 to 9 to 2, and 10
                    // to 12 to 3. For example, August gives (8 - 1) / 3 = 2.
                    LMonthCount = (LTodayDate.Month - 1) / 3;

                    // The EXPRESSION and OPERATOR elements and the opening EXPRESSIONVALUE tag are
                    // written before the quarter switch. The matching closing tag is appended
                    // after the VALUE elements.
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                               "<OPERATOR>INRANGE</OPERATOR>" +
                                               "<EXPRESSIONVALUE>", FieldName);
                    // DateTime.Month is always between 1 and 12, so the index is 0 to 3 and one of
                    // these four string labels always matches.
                    switch (LMonthCount.ToString())
                    {
                        case "0":
                            LMonthStart = 1;
                            // The end days are fixed as 31 Mar, 30 Jun, 30 Sep and 31 Dec. These
                            // are the real last days of those months, and no quarter ends in
                            // February, so leap years never change them.
                            LDayEnd = 31;
                            LMonthEnd = 3;
                            break;

                        case "1":
                            LMonthStart = 4;
                            LDayEnd = 30;
                            LMonthEnd = 6;
                            break;

                        case "2":
                            LMonthStart = 7;
                            LDayEnd = 30;
                            LMonthEnd = 9;
                            break;

                        case "3":
                            LMonthStart = 10;
                            LDayEnd = 31;
                            LMonthEnd = 12;
                            break;
                    }
                    // The start is day 1 of the quarter's first month at 00:00:00. The end uses
                    // LDayEnd and LMonthEnd at 23:59:59, and both bounds use today's year.
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LMonthStart.ToString());
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LDayEnd.ToString());
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LMonthEnd.ToString());
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // Runs from day 1 of the current quarter's first month through today. On 20 May
                // 2024 the index is (5 - 1) / 3 = 1, which gives 1 Apr to 20 May 2024.
                case "THIS_QUARTER_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LMonthCount = (LTodayDate.Month - 1) / 3;
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>", FieldName);
                    // Only the start month is needed here, because the end bound is today. That is
                    // why LDayEnd and LMonthEnd are not set in this switch.
                    switch (LMonthCount.ToString())
                    {
                        case "0":
                            LMonthStart = 1;
                            break;

                        case "1":
                            LMonthStart = 4;
                            break;

                        case "2":
                            LMonthStart = 7;
                            break;

                        case "3":
                            LMonthStart = 10;
                            break;
                    }
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LMonthStart.ToString());
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LTodayDate.Day.ToString());
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LTodayDate.Month.ToString());
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // The range covers the whole quarter before the current one. For dates in January
                // to March, it moves back into the last quarter of the previous year.
                case "LAST_QUARTER":
                    LSelectedSearchOperator = "INRANGE";
                    LMonthCount = (LTodayDate.Month - 1) / 3;

                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>", FieldName);
                    switch (LMonthCount.ToString())
                    {
                        // Index 0 is the only case that changes the year. On 15 Feb 2024 the range
                        // is 1 Oct 2023 to 31 Dec 2023.
                        case "0":
                            LMonthStart = 10;
                            LDayEnd = 31;
                            LMonthEnd = 12;
                            LDayCount = LTodayDate.Year - 1;
                            break;

                        // Each remaining index takes the quarter one step earlier in the same
                        // year. For example, index 2 (July to September) yields 1 Apr to 30 Jun.
                        case "1":
                            LMonthStart = 1;
                            LDayEnd = 31;
                            LMonthEnd = 3;
                            LDayCount = LTodayDate.Year;
                            break;

                        case "2":
                            LMonthStart = 4;
                            LDayEnd = 30;
                            LMonthEnd = 6;
                            LDayCount = LTodayDate.Year;
                            break;

                        case "3":
                            LMonthStart = 7;
                            LDayEnd = 30;
                            LMonthEnd = 9;
                            LDayCount = LTodayDate.Year;
                            break;
                    }
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LMonthStart.ToString());
                    // Both bounds take their year from LDayCount, which the switch set. They do
                    // not take it from today, so the year rollover for index 0 affects both ends.
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LDayCount.ToString());
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LDayEnd.ToString());
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LMonthEnd.ToString());
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LDayCount.ToString());
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // Runs from day 1 of the previous quarter through today, covering that whole
                // quarter plus the current quarter so far.
                case "LAST_QUARTER_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LMonthCount = (LTodayDate.Month - 1) / 3;
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                               "<OPERATOR>INRANGE</OPERATOR>" +
                                               "<EXPRESSIONVALUE>", FieldName);
                    switch (LMonthCount.ToString())
                    {
                        // In the first quarter the start moves to 1 Oct of the previous year. On
                        // 15 Feb 2024 the range is 1 Oct 2023 to 15 Feb 2024.
                        case "0":
                            LMonthStart = 10;
                            LDayCount = LTodayDate.Year - 1;
                            break;

                        case "1":
                            LMonthStart = 1;
                            LDayCount = LTodayDate.Year;
                            break;

                        case "2":
                            LMonthStart = 4;
                            LDayCount = LTodayDate.Year;
                            break;

                        case "3":
                            LMonthStart = 7;
                            LDayCount = LTodayDate.Year;
                            break;
                    }
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LMonthStart.ToString());
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LDayCount.ToString());
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    // The end bound is today, read from LTodayDate, so its year can differ from
                    // the start year held in LDayCount.
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LTodayDate.Day);
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LTodayDate.Month);
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // The range covers the whole current calendar year, from 1 Jan at 00:00:00 to 31
                // Dec at 23:59:59. Only the year comes from the clock.
                case "THIS_YEAR":
                    LSelectedSearchOperator = "INRANGE";
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                               "<OPERATOR>INRANGE</OPERATOR>" +
                                               "<EXPRESSIONVALUE>", FieldName);
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>1</MONTH>");
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    LFilterString.AppendFormat("<DAY>31</DAY>");
                    LFilterString.AppendFormat("<MONTH>12</MONTH>");
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // Runs from 1 Jan of the current year through today. On 15 Feb 2024 the range is 1
                // Jan to 15 Feb 2024.
                case "THIS_YEAR_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                              "<OPERATOR>INRANGE</OPERATOR>" +
                                              "<EXPRESSIONVALUE>", FieldName);
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>1</MONTH>");
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LTodayDate.Day.ToString());
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LTodayDate.Month.ToString());
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // The range covers the whole previous calendar year. On any date in 2024 it is 1
                // Jan 2023 to 31 Dec 2023.
                case "LAST_YEAR":
                    LSelectedSearchOperator = "INRANGE";
                    // LDayCount holds the previous year, which is used for both the start and the
                    // end YEAR elements.
                    LDayCount = LTodayDate.Year;
                    LDayCount = LDayCount - 1;
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                               "<OPERATOR>INRANGE</OPERATOR>" +
                                               "<EXPRESSIONVALUE>", FieldName);
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>1</MONTH>");
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LDayCount);
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    LFilterString.AppendFormat("<DAY>31</DAY>", LTodayDate.Day);
                    LFilterString.AppendFormat("<MONTH>12</MONTH>", LTodayDate.Month);
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LDayCount);
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // Runs from 1 Jan of the previous year through today, so it spans more than twelve
                // months. On 15 Feb 2024 the range is 1 Jan 2023 to 15 Feb 2024.
                case "LAST_YEAR_TO_DATE":
                    LSelectedSearchOperator = "INRANGE";
                    LDayCount = LTodayDate.Year;
                    LDayCount = LDayCount - 1;
                    LFilterString.AppendFormat("<EXPRESSION>{0}</EXPRESSION>" +
                                               "<OPERATOR>INRANGE</OPERATOR>" +
                                               "<EXPRESSIONVALUE>", FieldName);
                    LFilterString.Append("<VALUE>");
                    LFilterString.AppendFormat("<DAY>1</DAY>");
                    LFilterString.AppendFormat("<MONTH>1</MONTH>");
                    // The start year is the previous one, but the end YEAR below reads today's
                    // year from LTodayDate.
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LDayCount.ToString());
                    LFilterString.Append("<HOUR>00</HOUR>");
                    LFilterString.Append("<MINUTE>00</MINUTE>");
                    LFilterString.Append("<SECOND>00</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("<VALUE Order=\"2\">");
                    LFilterString.AppendFormat("<DAY>{0}</DAY>", LTodayDate.Day);
                    LFilterString.AppendFormat("<MONTH>{0}</MONTH>", LTodayDate.Month);
                    LFilterString.AppendFormat("<YEAR>{0}</YEAR>", LTodayDate.Year);
                    LFilterString.Append("<HOUR>23</HOUR>");
                    LFilterString.Append("<MINUTE>59</MINUTE>");
                    LFilterString.Append("<SECOND>59</SECOND>");
                    LFilterString.Append("</VALUE>");
                    LFilterString.Append("</EXPRESSIONVALUE>");
                    break;

                // Compares against the start of today, so the last second of yesterday is in.
                case "LESS_THAN_TODAY":
                    LSelectedSearchOperator = "LESSTHAN";
                    // Unlike the range cases, the operator name goes in through the {1}
                    // placeholder. The text is a verbatim string, so the line breaks and
                    // indentation become part of the XML that is parsed.
                    LFilterString.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
                                                  <OPERATOR>{1}</OPERATOR>
                                                  <EXPRESSIONVALUE>
                                                    <VALUE>
                                                        <DAY>{2}</DAY>
                                                        <MONTH>{3}</MONTH>
                                                        <YEAR>{4}</YEAR>
                                                        <HOUR>0</HOUR>
                                                        <MINUTE>0</MINUTE>
                                                        <SECOND>0</SECOND>
                                                    </VALUE>
                                                  </EXPRESSIONVALUE>",
                                               FieldName, LSelectedSearchOperator, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;

                // Uses the last second of today as the bound, so records dated at any whole second
                // of today up to 23:59:59 are included along with everything earlier.
                case "LESS_THAN_EQUALTO_TODAY":
                    LSelectedSearchOperator = "LESSTHANEQUALTO";
                    LFilterString.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
                                                      <OPERATOR>{1}</OPERATOR>
                                                      <EXPRESSIONVALUE>
                                                        <VALUE>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>23</HOUR>
                                                            <MINUTE>59</MINUTE>
                                                            <SECOND>59</SECOND>
                                                        </VALUE>
                                                      </EXPRESSIONVALUE>",
                                               FieldName, LSelectedSearchOperator, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;

                // Uses the last second of today as the bound, so today up to 23:59:59 is left out
                // and the matches begin after that point.
                case "GREATER_THAN_TODAY":
                    LSelectedSearchOperator = "GREATERTHAN";
                    LFilterString.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
                                                      <OPERATOR>{1}</OPERATOR>
                                                      <EXPRESSIONVALUE>
                                                        <VALUE>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>23</HOUR>
                                                            <MINUTE>59</MINUTE>
                                                            <SECOND>59</SECOND>
                                                        </VALUE>
                                                      </EXPRESSIONVALUE>",
                                               FieldName, LSelectedSearchOperator, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;

                // Uses the start of today as the bound, so all of today is included along with
                // everything later.
                case "GREATER_THAN_EQUALTO_TODAY":
                    LSelectedSearchOperator = "GREATERTHANEQUALTO";
                    LFilterString.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
                                                      <OPERATOR>{1}</OPERATOR>
                                                      <EXPRESSIONVALUE>
                                                        <VALUE>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>00</HOUR>
                                                            <MINUTE>00</MINUTE>
                                                            <SECOND>00</SECOND>
                                                        </VALUE>
                                                      </EXPRESSIONVALUE>",
                                               FieldName, LSelectedSearchOperator, LTodayDate.Day, LTodayDate.Month, LTodayDate.Year);
                    break;
            }

            // The relationship element is added after the date parts, as a sibling of EXPRESSION
            // and not inside it. A null or empty RelationshipName adds nothing.
            if (!string.IsNullOrEmpty(RelationshipName))
            {
                LFilterString.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", RelationshipName);
            }
            // Converts the operator name chosen by the switch. For a macro that matched no case,
            // the argument is null.
            OutputFieldValue = NSearchCommon.GetSearchOperatorValue(LSelectedSearchOperator);
            // Setting InnerXml parses the accumulated text as a fragment with several top-level
            // elements. XmlException is raised if the text is not well-formed XML, so every case
            // must write balanced tags.
            myXmlElement.InnerXml = LFilterString.ToString();
            // The FILTER element and the converted operator are handed on together with the
            // untouched TempFilterObj. The StringBuilder that comes back is returned unchanged.
            return PrepareDateFilterEx(TempFilterObj, FieldName, OutputFieldValue, myXmlElement);            
        }
    }
}
