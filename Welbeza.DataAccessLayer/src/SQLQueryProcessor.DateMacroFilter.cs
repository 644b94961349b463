/*
 * Turns a named relative-date macro such as TODAY, LAST_WEEK or THIS_QUARTER_TO_DATE into a
 * concrete date filter for one field. PrepareDateMacroFilter reads the clock once and picks a case
 * by the macro name. That case builds an XML fragment holding the field, an operator name and one
 * or two values made of day, month and year, plus hour, minute and second in most cases. An
 * optional relationship element is then appended, and the fragment is parsed into a detached
 * FILTER element. The operator name is mapped through NSearchCommon.GetSearchOperatorValue, and
 * PrepareDateFilter receives the field, the mapped operator and the FILTER node; its result is
 * returned.
 */
using System;
using System.Text;
using System.Xml;
using Welbeza;

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor:QueryProcessor
    {


        /// <summary>
        /// Overrides the QueryProcessor hook for date macros. InputFieldValue must equal one of the
        /// case labels exactly, upper case included, because a string switch compares ordinally. A
        /// null or unknown value matches no case: the fragment then holds at most the relationship
        /// element, and strOperator is still null when it reaches GetSearchOperatorValue. FieldName
        /// is copied verbatim into the EXPRESSION element text and is also passed on to
        /// PrepareDateFilter.
        /// </summary>
        public override System.Text.StringBuilder PrepareDateMacroFilter(string FieldName, string InputFieldValue, string RelationshipName)
        {
            // Set by every case. It is written as text into the OPERATOR element and later mapped
            // into strSearchOperator; it stays null when no case runs.
            string strOperator = null;
            // Holds the mapped form of strOperator. Only this value, not strOperator itself, is
            // handed to PrepareDateFilter as the operator argument.
            string strSearchOperator = null;
            // Accumulates the children of FILTER as plain text. Every case appends EXPRESSION,
            // then OPERATOR, then EXPRESSIONVALUE, in that order, and the relationship element may
            // follow after the switch.
            StringBuilder sbMacroFilterExpression = null;
            // date1 and date2 are the computed lower and upper days of a range. Only their Day,
            // Month and Year reach the XML, so the time of day carried over from DateTime.Now
            // never affects the output; the hours are written as literals instead.
            DateTime date1;
            DateTime date2;
            // This is the one clock reading every case uses. YESTERDAY overwrites it with the
            // previous day, so after the switch dtToday does not always hold today.
            DateTime dtToday = DateTime.Now;
            // The document exists only to create the FILTER element. That node is not appended to
            // the document here, so it is passed on as a standalone element whose children come
            // from InnerXml.
            XmlDocument oFilterDoc = null;
            XmlNode oMacroFilterExpressionNode = null;
            // Cast from DayOfWeek, so Sunday is 0 and Saturday is 6. Subtracting it as a day count
            // steps back to the Sunday that starts the current week.
            int intDayOfWeek = 0;
            // Reused three ways: as a day offset in the month cases, as the quarter index 0 to 3,
            // and then as the first month of the chosen quarter.
            int intStartMonth = 0;
            // In the quarter cases intEndMonth holds the last day number of the quarter and
            // intEndtYear its last month number. They are written into the DAY and MONTH elements
            // of the upper bound respectively.
            int intEndMonth = 0;
            // Holds the year written for both bounds in LAST_QUARTER and LAST_YEAR. In
            // LAST_QUARTER_TO_DATE and LAST_YEAR_TO_DATE it is used for the lower bound only.
            int intStartYear = 0;
            int intEndtYear = 0;

            oFilterDoc = new XmlDocument();
            oMacroFilterExpressionNode = oFilterDoc.CreateNode(XmlNodeType.Element, "FILTER", "");
            // Starts empty. If no case matches and RelationshipName is empty, the empty string is
            // parsed into FILTER, which leaves the node with no children.
            sbMacroFilterExpression = new StringBuilder();

            // Exactly one case runs, or none. Each case sets strOperator and appends a complete
            // fragment, and the relationship element, operator mapping and parsing all happen
            // after the switch. A new macro therefore only has to set strOperator and append its
            // own elements.
            switch (InputFieldValue)
            {
                // EQUALTO with a single VALUE that holds only day, month and year. No HOUR, MINUTE
                // or SECOND element is written, unlike in the range and comparison cases.
                case ("TODAY"):
                    strOperator = "EQUALTO";
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Subtracts one day from a fresh clock reading, so the value carries the previous
                // calendar day. AddDays handles month and year rollover; for example, day 1 of
                // month 1 becomes day 31 of month 12 of the prior year.
                case ("YESTERDAY"):
                    strOperator = "EQUALTO";
                    DateTime dtYesterday = DateTime.Now;
                    dtToday = dtYesterday.AddDays(-1);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Builds a Sunday-to-Saturday week. On a Wednesday the 17th (DayOfWeek 3), date1
                // is Sunday the 14th and date2, six days later, is Saturday the 20th. On a Sunday
                // the offset is 0, so date1 is today.
                case ("THIS_WEEK"):
                    strOperator = "INRANGE";
                    intDayOfWeek = (int)dtToday.DayOfWeek;
                    date1 = dtToday.AddDays(-intDayOfWeek);
                    date2 = date1.AddDays(6);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date1.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date1.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date1.Year);
                    // The first VALUE starts at 00:00:00, and the second, marked Order="2", ends
                    // at 23:59:59. INRANGE therefore covers whole days at both ends, and every
                    // later range case uses this same two-value layout.
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date2.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date2.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date2.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Uses the same Sunday start as THIS_WEEK, but the upper VALUE is the end of
                // today, so later days of the week are left out. On a Sunday both bounds fall on
                // today.
                case ("THIS_WEEK_TO_DATE"):
                    strOperator = "INRANGE";
                    intDayOfWeek = (int)dtToday.DayOfWeek;
                    date1 = dtToday.AddDays(-intDayOfWeek);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date1.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date1.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date1.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Covers the previous Sunday-to-Saturday week. Adding 1 to the weekday number
                // makes the offset land on the Saturday just before this week's Sunday. On
                // Wednesday the 17th the offset is 4, giving date2 as Saturday the 13th and date1
                // as Sunday the 7th. On a Sunday the offset is 1, so date2 is yesterday.
                case ("LAST_WEEK"):
                    strOperator = "INRANGE";
                    intDayOfWeek = (int)dtToday.DayOfWeek;
                    intDayOfWeek += 1;
                    date2 = dtToday.AddDays(-intDayOfWeek);
                    date1 = date2.AddDays(-6);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date1.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date1.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date1.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date2.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date2.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date2.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // The lower bound is the same previous Sunday as in LAST_WEEK, computed in two
                // steps on date1 alone; date2 is not used. The upper bound is the end of today, so
                // Wednesday the 17th yields Sunday the 7th through the 17th, which spans the
                // previous week and the current week so far.
                case ("LAST_WEEK_TO_DATE"):
                    strOperator = "INRANGE";
                    intDayOfWeek = (int)dtToday.DayOfWeek;
                    intDayOfWeek += 1;
                    date1 = dtToday.AddDays(-intDayOfWeek);
                    date1 = date1.AddDays(-6);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date1.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date1.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date1.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Stepping back Day minus one days reaches day 1; on day 17 the offset is 16.
                // Adding one month to day 1 and then subtracting a day gives the month's last day.
                // The month length therefore comes from the calendar, for example 29 for month 2
                // in a leap year.
                case ("THIS_MONTH"):
                    strOperator = "INRANGE";
                    intStartMonth = dtToday.Day;
                    intStartMonth-=1;
                    date1 = dtToday.AddDays(-intStartMonth);
                    date2 = date1.AddMonths(1);
                    date2 = date2.AddDays(-1);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    // The lower DAY is the literal 1 with today's month and year, which are the
                    // same values date1 holds. Here date1 serves only to derive date2.
                    sbMacroFilterExpression.AppendFormat("<DAY>1</DAY>");
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date2.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date2.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date2.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Uses the same day-1 computation as THIS_MONTH, but the upper bound is the end of
                // today. On day 1 of a month, both bounds fall on the same day.
                case ("THIS_MONTH_TO_DATE"):
                    strOperator = "INRANGE";
                    intStartMonth = dtToday.Day;
                    intStartMonth -= 1;
                    date1 = dtToday.AddDays(-intStartMonth);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date1.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date1.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date1.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Going back Day days from today always lands on the last day of the previous
                // month. On day 17 of month 3, date2 is day 28 or 29 of month 2. In month 1 it
                // lands on day 31 of month 12 of the previous year, which is why the years are
                // written from date1 and date2 rather than from dtToday.
                case ("LAST_MONTH"):
                    strOperator = "INRANGE";
                    intStartMonth = dtToday.Day;
                    date2 = dtToday.AddDays(-intStartMonth);
                    // The start is the first day of that month.
                    date1 = date2.AddDays(1 - date2.Day);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date1.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date1.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date1.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date2.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date2.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date2.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // The start is the first day of the previous month, as in LAST_MONTH. The upper
                // bound is the end of today, so the range spans from the start of the previous
                // month through today.
                case ("LAST_MONTH_TO_DATE"):
                    strOperator = "INRANGE";
                    intStartMonth = dtToday.Day;
                    // Applies the two LAST_MONTH steps to date1 alone. It goes back Day days to
                    // the previous month's last day, then back to that month's day 1; for example,
                    // day 17 of month 1 gives day 1 of month 12 of the prior year.
                    date1 = dtToday.AddDays(-intStartMonth);
                    date1 = date1.AddDays(1 - date1.Day);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", date1.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", date1.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", date1.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Integer division maps months 1-3, 4-6, 7-9 and 10-12 to quarter index 0, 1, 2
                // and 3; for example, month 5 gives 4 / 3 = 1. Because Month is always 1 to 12,
                // the index always hits one of the four branches below.
                case ("THIS_QUARTER"):
                    strOperator = "INRANGE";
                    intStartMonth = (dtToday.Month - 1) / 3;
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    // The index is matched as text. Each branch sets the quarter's first month and
                    // the fixed last day and month of that quarter. The day counts, 31 for months
                    // 3 and 12 and 30 for months 6 and 9, fit those months in every year, so the
                    // upper bound is never an impossible date.
                    switch (intStartMonth.ToString())
                    {
                        case "0":
                            intStartMonth = 1;
                            intEndMonth = 31;
                            intEndtYear = 3;
                            break;
                        case "1":
                            intStartMonth = 4;
                            intEndMonth = 30;
                            intEndtYear = 6;
                            break;
                        case "2":
                            intStartMonth = 7;
                            intEndMonth = 30;
                            intEndtYear = 9;
                            break;
                        case "3":
                            intStartMonth = 10;
                            intEndMonth = 31;
                            intEndtYear = 12;
                            break;
                    }
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>1</DAY>");
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", intStartMonth.ToString());
                    // Both bounds take today's year, since the current quarter always lies inside
                    // the current year.
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", intEndMonth.ToString());
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", intEndtYear.ToString());
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Uses the same quarter index and start month as THIS_QUARTER, but only the start
                // is looked up and the upper bound is the end of today. For example, day 17 of
                // month 8 gives day 1 of month 7 through day 17 of month 8.
                case ("THIS_QUARTER_TO_DATE"):
                    strOperator = "INRANGE";
                    intStartMonth = (dtToday.Month - 1) / 3;
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    switch (intStartMonth.ToString())
                    {
                        case "0":
                            intStartMonth = 1;
                            break;
                        case "1":
                            intStartMonth = 4;
                            break;
                        case "2":
                            intStartMonth = 7;
                            break;
                        case "3":
                            intStartMonth = 10;
                            break;
                    }
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>1</DAY>");
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", intStartMonth.ToString());
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Uses the current quarter index to pick the previous quarter. Index 0 (months
                // 1-3) wraps to months 10-12 of the prior year, while the other indexes stay in
                // this year. For example, month 5 (index 1) gives day 1 of month 1 through day 31
                // of month 3.
                case ("LAST_QUARTER"):
                    strOperator = "INRANGE";
                    intStartMonth = ((dtToday.Month - 1) / 3);
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    switch (intStartMonth.ToString())
                    {
                        case "0":
                            intStartMonth = 10;
                            intEndMonth = 31;
                            intEndtYear = 12;
                            intStartYear = dtToday.Year - 1;
                            break;
                        case "1":
                            intStartMonth = 1;
                            intEndMonth = 31;
                            intEndtYear = 3;
                            intStartYear = dtToday.Year;
                            break;
                        case "2":
                            intStartMonth = 4;
                            intEndMonth = 30;
                            intEndtYear = 6;
                            intStartYear = dtToday.Year;
                            break;
                        case "3":
                            intStartMonth = 7;
                            intEndMonth = 30;
                            intEndtYear = 9;
                            intStartYear = dtToday.Year;
                            break;
                    }
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>1</DAY>");
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", intStartMonth.ToString());
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", intStartYear.ToString());
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", intEndMonth.ToString());
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", intEndtYear.ToString());
                    // intStartYear is written into the upper bound too. This holds because a whole
                    // quarter lies within one year, including the wrapped quarter for index 0.
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", intStartYear.ToString());
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Starts at day 1 of the previous quarter, with the same year wrap for index 0,
                // and ends at the end of today. The range therefore covers the whole previous
                // quarter plus the current quarter so far; for example, day 10 of month 2 gives
                // day 1 of month 10 of last year through today.
                case ("LAST_QUARTER_TO_DATE"):
                    strOperator = "INRANGE";
                    intStartMonth = (dtToday.Month - 1) / 3;
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    switch (intStartMonth.ToString())
                    {
                        case "0":
                            intStartMonth = 10;
                            intStartYear = dtToday.Year - 1;
                            break;
                        case "1":
                            intStartMonth = 1;
                            intStartYear = dtToday.Year;
                            break;
                        case "2":
                            intStartMonth = 4;
                            intStartYear = dtToday.Year;
                            break;
                        case "3":
                            intStartMonth = 7;
                            intStartYear = dtToday.Year;
                            break;
                    }
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>1</DAY>");
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", intStartMonth.ToString());
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", intStartYear.ToString());
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Uses fixed bounds from day 1 of month 1 to day 31 of month 12 of today's year.
                // No date arithmetic is needed because both days exist in every year.
                case ("THIS_YEAR"):
                    strOperator = "INRANGE";
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>",1);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", 1);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);                    
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", 31);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", 12);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // Runs from day 1 of month 1 of this year through the end of today. On the first
                // day of the year, both bounds fall on the same day.
                case ("THIS_YEAR_TO_DATE"):
                    strOperator = "INRANGE";
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", 1);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", 1);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // intStartYear is today's year minus one and supplies the year for both the first
                // and the last day of that year.
                case ("LAST_YEAR"):
                    strOperator = "INRANGE";
                    intStartYear = dtToday.Year;
                    intStartYear -= 1;
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", 1);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", 1);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", intStartYear);
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", 31);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", 12);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", intStartYear);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                // The lower bound is day 1 of month 1 of the previous year, and the upper bound is
                // the end of today in the current year. The range thus spans the whole previous
                // year plus this year so far.
                case ("LAST_YEAR_TO_DATE"):
                    strOperator = "INRANGE";
                    intStartYear = dtToday.Year;
                    intStartYear -= 1;
                    sbMacroFilterExpression.AppendFormat("<EXPRESSION>{0}</EXPRESSION>", FieldName);
                    sbMacroFilterExpression.Append("<OPERATOR>" + strOperator + "</OPERATOR>");
                    sbMacroFilterExpression.Append("<EXPRESSIONVALUE>");
                    sbMacroFilterExpression.Append("<VALUE>");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", 1);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", 1);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", intStartYear.ToString());
                    sbMacroFilterExpression.Append("<HOUR>00</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>00</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>00</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("<VALUE Order=\"2\">");
                    sbMacroFilterExpression.AppendFormat("<DAY>{0}</DAY>", dtToday.Day);
                    sbMacroFilterExpression.AppendFormat("<MONTH>{0}</MONTH>", dtToday.Month);
                    sbMacroFilterExpression.AppendFormat("<YEAR>{0}</YEAR>", dtToday.Year);
                    sbMacroFilterExpression.Append("<HOUR>23</HOUR>");
                    sbMacroFilterExpression.Append("<MINUTE>59</MINUTE>");
                    sbMacroFilterExpression.Append("<SECOND>59</SECOND>");
                    sbMacroFilterExpression.Append("</VALUE>");
                    sbMacroFilterExpression.Append("</EXPRESSIONVALUE>");
                    break;
                case ("LESS_THAN_TODAY"):
                    strOperator = "LESSTHAN";
                    // LESSTHAN today at 00:00:00 matches every instant before today, the last
                    // second of yesterday included.
                    // This verbatim template includes line breaks and indentation between the
                    // elements. When InnerXml parses the fragment, these become whitespace between
                    // elements, unlike the other cases, which are built with no whitespace.
                    sbMacroFilterExpression.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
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
                                                  </EXPRESSIONVALUE>", FieldName, strOperator, dtToday.Day, dtToday.Month, dtToday.Year);
                    break;
                // A single VALUE at 23:59:59 today with LESSTHANEQUALTO matches every instant up
                // to the end of today, today included. Like the other verbatim templates, this
                // fragment carries whitespace between its elements.
                case ("LESS_THAN_EQUALTO_TODAY"):
                    strOperator = "LESSTHANEQUALTO";
                    sbMacroFilterExpression.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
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
                                                      </EXPRESSIONVALUE>", FieldName, strOperator, dtToday.Day, dtToday.Month, dtToday.Year);
                    break;
                // GREATERTHAN against 23:59:59 today matches only from the next day onward, so
                // today itself is excluded.
                case ("GREATER_THAN_TODAY"):
                    strOperator = "GREATERTHAN";
                    sbMacroFilterExpression.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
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
                                                      </EXPRESSIONVALUE>", FieldName, strOperator, dtToday.Day, dtToday.Month, dtToday.Year);
                    break;
                // GREATERTHANEQUALTO against 00:00:00 today includes all of today and every later
                // instant.
                case ("GREATER_THAN_EQUALTO_TODAY"):
                    strOperator = "GREATERTHANEQUALTO";
                    sbMacroFilterExpression.AppendFormat(@"<EXPRESSION>{0}</EXPRESSION>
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
                                                      </EXPRESSIONVALUE>", FieldName, strOperator, dtToday.Day, dtToday.Month, dtToday.Year);
                    break;
            }

            // The relationship element is appended after the case's EXPRESSIONVALUE, so it becomes
            // the last child of FILTER. A null or empty RelationshipName omits it, and when no
            // case matched it is the only child.
            if (!String.IsNullOrEmpty(RelationshipName))
            {
                sbMacroFilterExpression.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", RelationshipName);
            }

            // strOperator was already written as text into the OPERATOR element. Only the value
            // returned by this call reaches PrepareDateFilter, so the two can differ.
            strSearchOperator = NSearchCommon.GetSearchOperatorValue(strOperator);
            // Setting InnerXml parses the text as the children of FILTER, and several sibling
            // elements are accepted. Text that is not well-formed XML, such as a FieldName or
            // RelationshipName containing '<' or '&', makes the setter throw XmlException before
            // PrepareDateFilter is reached.
            oMacroFilterExpressionNode.InnerXml = sbMacroFilterExpression.ToString();
            // The field name goes to PrepareDateFilter both as its own argument and inside the
            // EXPRESSION element of the FILTER node. Whatever PrepareDateFilter builds is returned
            // unchanged as this method's result.
            return PrepareDateFilter(FieldName, strSearchOperator, oMacroFilterExpressionNode);
        }

    }
}
