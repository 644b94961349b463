/*
 * Turns a named relative-date macro, such as TODAY, LAST_WEEK or THIS_QUARTER_TO_DATE, into a
 * concrete date filter and hands it to PrepareDateFilter. PrepareDateMacroFilter reads the clock
 * once and picks a case by the macro name. Each case writes an XML fragment of FIELDNAME, OPERATOR
 * and a FIELDVALUE, plus an optional NAVIGATIONPATH copied from the input filter. FIELDVALUE holds
 * either one VALUE or a start VALUE followed by an end VALUE marked Order="2". Range cases pin the
 * start to 00:00:00 and the end to 23:59:59 so that whole days are covered. The fragment becomes
 * the children of a detached FILTER element, the operator name is mapped through
 * NSearchCommon.GetSearchOperatorValue, and PrepareDateFilter's result is returned.
 */
using System;
using System.Text;
using System.Xml;
using System.Data.SqlClient;

namespace Welbeza.DataAccessLayer
{
    public partial class SQLQueryProcessor : QueryProcessor
    {
        #region Functions handling Date Macros

        /// <summary>
        /// FieldName is copied into FIELDNAME. InputFieldValue must equal one of the case labels
        /// exactly, since a C# string switch compares ordinally and is case-sensitive. InputFilter
        /// is read only for its NAVIGATIONPATH child. For a value that matches no case, Operator
        /// stays null, the builder stays empty and FILTER gets no children, and those are passed on
        /// unchanged. InputFilter is dereferenced only inside a matched case, so a null InputFilter
        /// throws NullReferenceException there but not for an unmatched value.
        /// </summary>
        public StringBuilder PrepareDateMacroFilter(string FieldName, string InputFieldValue, XmlNode InputFilter)
        {
            // Operator is the operator name chosen by the case. In the range and equality cases,
            // the OPERATOR element text is a separate literal, so a change to one must be mirrored
            // in the other. In the four comparison cases at the end, the text comes from this
            // variable through the {1} placeholder.
            string Operator = null;
            // InputOperator receives whatever NSearchCommon.GetSearchOperatorValue returns for
            // Operator. This mapped value, not the OPERATOR text inside the fragment, is what
            // PrepareDateFilter gets as its operator argument.
            string InputOperator = null;
            // The fragment is accumulated here as text and parsed only once, at the end, so
            // nothing is checked as XML until the InnerXml assignment.
            StringBuilder OutuputFilterXML = null;
            // StartDate and EndDate keep DateTime's default value unless a case sets them. Only
            // their day, month and year are ever written, so the time of day carried over from Now
            // never reaches the output.
            DateTime StartDate = new DateTime();
            DateTime EndDate = new DateTime();

            
            // Now is read once, and every case except YESTERDAY derives all its dates from this
            // one value. Because of that, the start and end of a range cannot come from two clock
            // reads that straddle midnight. Now is local time, so "today" follows the machine's
            // time zone.
            DateTime FieldDate = System.DateTime.Now;

            // FilterDoc only serves as the owner document that FilterNode is created in.
            XmlDocument FilterDoc = null;
            XmlNode FilterNode = null;
            // NavigationPath holds the optional NAVIGATIONPATH child of InputFilter, or null when
            // there is none.
            XmlNode NavigationPath = null;

            // These are scratch values shared by the cases. DayNo is a day offset and QuarterNo is
            // 0 to 3. In the quarter cases MonthNo holds a year, and in the year cases qStartMonth
            // holds a year.
            int DayNo = 0;
            int MonthNo = 0;
            int QuarterNo = 0;
            int qStartMonth = 0;
            int qEndMonth = 0;
            int qEndday = 0;

            FilterDoc = new XmlDocument();
            // FILTER is created in FilterDoc but never appended to it. It stays a detached node
            // whose children come from the fragment built below.
            FilterNode = FilterDoc.CreateNode(XmlNodeType.Element, "FILTER", "");
            OutuputFilterXML = new StringBuilder();

            // Exactly one case runs, and there is no default branch. Every case ends with the same
            // optional NAVIGATIONPATH step before break.
            switch (InputFieldValue)
            {
                // TODAY produces an EQUALTO filter with a single VALUE of day, month and year.
                // Unlike the range cases, it has no HOUR, MINUTE or SECOND elements.
                case "TODAY":
                    {
                        Operator = "EQUALTO";
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        // Day, month and year are formatted as plain integers without padding, so
                        // day 5 is written as 5, not 05.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        // SelectSingleNode with a bare name searches InputFilter's child elements
                        // named NAVIGATIONPATH. It returns the first one in document order, or
                        // null when there is none.
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        // When found, the element's text is appended after FIELDVALUE, so the
                        // fragment order is FIELDNAME, OPERATOR, FIELDVALUE, NAVIGATIONPATH.
                        // Without it the element is simply left out.
                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);

                        break;
                    }
                // YESTERDAY has the same single-value EQUALTO shape as TODAY, one calendar day
                // earlier.
                case "YESTERDAY":
                    {
                        Operator = "EQUALTO";
                        // This reads the clock again instead of using the value taken at entry.
                        // AddDays(-1) rolls the month and year as needed, so on day 1 of month 1
                        // it gives day 31 of month 12 of the previous year.
                        FieldDate = System.DateTime.Now.AddDays(-1);
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // THIS_WEEK covers the Sunday-to-Saturday week that contains today.
                case "THIS_WEEK":
                    {
                        Operator = "INRANGE";
                        // DayOfWeek numbers Sunday as 0 through Saturday as 6. That number is
                        // therefore also the count of days since the most recent Sunday.
                        DayNo = (int)FieldDate.DayOfWeek;
                        // On a Wednesday, DayNo is 3, so StartDate is three days back (the Sunday)
                        // and EndDate is six days after that (the Saturday). On a Sunday, DayNo is
                        // 0 and the week starts today. Month and year roll through AddDays when
                        // the week crosses a month end.
                        StartDate = FieldDate.AddDays(-DayNo);
                        EndDate = StartDate.AddDays(6);

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", StartDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", StartDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", StartDate.Year);
                        // The time parts are fixed strings rather than values from StartDate, so
                        // the range always opens at the very beginning of the start day.
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        // The second VALUE carries Order="2", which marks it as the range end; the
                        // first VALUE has no attribute.
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", EndDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", EndDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", EndDate.Year);
                        // Closing at 23:59:59 on the end day lets that whole day count.
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);





                        break;
                    }
                // THIS_WEEK_TO_DATE has the same Sunday start as THIS_WEEK, but the range ends
                // today instead of on Saturday.
                case "THIS_WEEK_TO_DATE":
                    {
                        Operator = "INRANGE";
                        DayNo = (int)FieldDate.DayOfWeek;
                        // No EndDate is computed here; the end VALUE reads FieldDate directly. On
                        // a Sunday, start and end fall on the same day, giving a one-day range.
                        StartDate = FieldDate.AddDays(-DayNo);

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", StartDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", StartDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", StartDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        // The end is today's date at 23:59:59, so records stamped later today
                        // still fall inside the range.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);





                        break;
                    }
                // LAST_WEEK covers the full Sunday-to-Saturday week before the current one.
                case "LAST_WEEK":
                    {
                        Operator = "INRANGE";
                        DayNo = (int)FieldDate.DayOfWeek;
                        // Adding one to the day of the week steps back past the current week's
                        // Sunday to the Saturday before it.
                        DayNo = DayNo + 1;
                        // On a Wednesday, DayNo becomes 4, so EndDate is the Saturday four days
                        // back and StartDate is the Sunday six days before that. On a Sunday,
                        // DayNo is 1, so the end is yesterday.
                        EndDate = FieldDate.AddDays(-DayNo);
                        StartDate = EndDate.AddDays(-6);

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", StartDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", StartDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", StartDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", EndDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", EndDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", EndDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // LAST_WEEK_TO_DATE starts on the Sunday of last week, as LAST_WEEK does, but runs
                // to today. It therefore spans all of last week plus the days of this week so far.
                case "LAST_WEEK_TO_DATE":
                    {
                        Operator = "INRANGE";
                        DayNo = (int)FieldDate.DayOfWeek;
                        DayNo = DayNo + 1;
                        // StartDate goes back through the previous Saturday and then six more
                        // days, landing on the same Sunday as LAST_WEEK's StartDate. EndDate is
                        // not used in this case.
                        StartDate = FieldDate.AddDays(-DayNo);
                        StartDate = StartDate.AddDays(-6);

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", StartDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", StartDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", StartDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // THIS_MONTH covers the whole current month.
                case "THIS_MONTH":
                    {
                        Operator = "INRANGE";

                        DayNo = FieldDate.Day;
                        // Stepping back Day - 1 days always lands on day 1. For example, on day 17
                        // DayNo is 16.
                        DayNo = DayNo - 1;
                        StartDate = FieldDate.AddDays(-DayNo);
                        // Adding a month to day 1 gives day 1 of the next month, and going back
                        // one day gives this month's last day. This yields 28, 29, 30 or 31
                        // without a table. In month 12 this returns to day 31 of the same year.
                        EndDate = StartDate.AddMonths(1);
                        EndDate = EndDate.AddDays(-1);

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        // The start day is written as the literal 1, with month and year taken
                        // from FieldDate. These match StartDate, which lies in the same month.
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        // EndDate supplies the end's day, month and year, so for a 30-day month
                        // the end is day 30 at 23:59:59.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", EndDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", EndDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", EndDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // THIS_MONTH_TO_DATE runs from day 1 of this month to today, with StartDate found
                // the same way as in THIS_MONTH.
                case "THIS_MONTH_TO_DATE":
                    {
                        Operator = "INRANGE";
                        DayNo = FieldDate.Day;
                        DayNo = DayNo - 1;
                        // On day 1 of a month, DayNo is 0, so the start is today and the range is
                        // a single day.
                        StartDate = FieldDate.AddDays(-DayNo);

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", StartDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", StartDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", StartDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        // The end is today at 23:59:59, so all of the current day counts.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // LAST_MONTH covers the whole previous month, including the move back into the
                // previous year when today is in month 1.
                case "LAST_MONTH":
                    {
                        Operator = "INRANGE";
                        DayNo = FieldDate.Day;
                        // Going back Day days from any date lands on the previous month's last
                        // day. For example, on day 17, going back 17 days gives the last day of
                        // the month before. In month 1 it gives day 31 of month 12 of the previous
                        // year.
                        EndDate = FieldDate.AddDays(-DayNo);
                        // The start is the first day of that end date's month.
                        StartDate = EndDate.AddDays(1 - EndDate.Day);

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        // Month and year come from StartDate and EndDate rather than FieldDate,
                        // which is what makes the month 1 case report the previous year. For an
                        // end on day 30, AddDays(1 - 30) goes back 29 days to day 1.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", StartDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", StartDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", StartDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", EndDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", EndDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", EndDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // LAST_MONTH_TO_DATE runs from day 1 of the previous month to today.
                case "LAST_MONTH_TO_DATE":
                    {
                        Operator = "INRANGE";
                        DayNo = FieldDate.Day;
                        // The first step lands on the last day of the previous month, and the
                        // second moves back to its day 1. For example, from day 10 it goes back 10
                        // days to day 31 of the previous month, then back 30 days to day 1.
                        StartDate = FieldDate.AddDays(-DayNo);
                        StartDate = StartDate.AddDays(1 - StartDate.Day);
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", StartDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", StartDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", StartDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        // The end is today rather than the end of last month, so the range covers
                        // all of last month plus this month so far.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // THIS_QUARTER covers the calendar quarter containing today: months 1–3, 4–6, 7–9
                // or 10–12 of the current year.
                case "THIS_QUARTER":
                    {
                        Operator = "INRANGE";
                        // Integer division maps months 1–3 to 0, 4–6 to 1, 7–9 to 2 and 10–12 to
                        // 3. For month 5, (5 - 1) / 3 = 1.
                        QuarterNo= (FieldDate.Month - 1) / 3;

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        // Month is always 1 to 12, so QuarterNo is always one of the four labels
                        // and the start month, end day and end month are always set. The number is
                        // matched in its string form.
                        switch (QuarterNo.ToString())
                        {
                            case "0":
                                qStartMonth = 1;
                                // The end days 31, 30, 30 and 31 are the last days of months 3, 6,
                                // 9 and 12, which do not change in leap years.
                                qEndday = 31;
                                qEndMonth = 3;
                                break;
                            case "1":
                                qStartMonth = 4;
                                qEndday = 30;
                                qEndMonth = 6;
                                break;
                            case "2":
                                qStartMonth = 7;
                                qEndday = 30;
                                qEndMonth = 9;
                                break;
                            case "3":
                                qStartMonth = 10;
                                qEndday = 31;
                                qEndMonth = 12;
                                break;
                        }

                        // The start is always day 1 of qStartMonth. For month 8, QuarterNo is 2,
                        // so the range runs from day 1 of month 7 to day 30 of month 9.
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", qStartMonth.ToString());
                        // Both ends use FieldDate.Year, since the current quarter never crosses a
                        // year boundary.
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", qEndday.ToString());
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", qEndMonth.ToString());
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // THIS_QUARTER_TO_DATE runs from the first day of the current quarter to today, so
                // only the start month has to be looked up.
                case "THIS_QUARTER_TO_DATE":
                    {
                        Operator = "INRANGE";
                        // This uses the same quarter index as THIS_QUARTER. For month 12, (12 - 1)
                        // / 3 = 3, so the start month is 10.
                        QuarterNo = (FieldDate.Month - 1) / 3;

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        switch (QuarterNo.ToString())
                        {
                            case "0":
                                qStartMonth = 1;
                                break;
                            case "1":
                                qStartMonth = 4;
                                break;
                            case "2":
                                qStartMonth = 7;
                                break;
                            case "3":
                                qStartMonth = 10;
                                break;
                        }
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", qStartMonth.ToString());
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>",FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        // The end is today at 23:59:59. On the first day of a quarter, this gives
                        // a one-day range.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // LAST_QUARTER covers the full quarter before the current one.
                case "LAST_QUARTER":
                    {
                        Operator = "INRANGE";
                        // QuarterNo is the current quarter; the inner switch maps it to the months
                        // and year of the quarter before it.
                        QuarterNo = (FieldDate.Month - 1) / 3;
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        switch (QuarterNo.ToString())
                        {
                            // In quarter 0, the previous quarter is months 10–12 of the year
                            // before. MonthNo, used here as the year, is therefore FieldDate.Year
                            // - 1. In the other three quarters it is the current year.
                            case "0":
                                qStartMonth = 10;
                                qEndday = 31;
                                qEndMonth = 12;
                                MonthNo = FieldDate.Year - 1;
                                break;
                            case "1":
                                qStartMonth = 1;
                                qEndday = 31;
                                qEndMonth = 3;
                                MonthNo = FieldDate.Year;
                                break;
                            case "2":
                                qStartMonth = 4;
                                qEndday = 30;
                                qEndMonth = 6;
                                MonthNo = FieldDate.Year;
                                break;
                            case "3":
                                qStartMonth = 7;
                                qEndday = 30;
                                qEndMonth = 9;
                                MonthNo = FieldDate.Year;
                                break;
                        }

                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", qStartMonth.ToString());
                        // Both VALUE elements take their year from MonthNo, so the prior-year rule
                        // applies to the start and the end alike.
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", MonthNo.ToString());
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", qEndday.ToString());
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", qEndMonth.ToString());
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", MonthNo.ToString());
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // LAST_QUARTER_TO_DATE runs from the start of the previous quarter to today.
                case "LAST_QUARTER_TO_DATE":
                    {
                        Operator = "INRANGE";
                        QuarterNo = (FieldDate.Month - 1) / 3;
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        switch (QuarterNo.ToString())
                        {
                            // For month 2, QuarterNo is 0, so the start is day 1 of month 10 of
                            // the previous year while the end is today. The range then crosses a
                            // year boundary.
                            case "0":
                                qStartMonth = 10;
                                MonthNo = FieldDate.Year - 1;
                                break;
                            case "1":
                                qStartMonth = 1;
                                MonthNo = FieldDate.Year;
                                break;
                            case "2":
                                qStartMonth = 4;
                                MonthNo = FieldDate.Year;
                                break;
                            case "3":
                                qStartMonth = 7;
                                MonthNo = FieldDate.Year;
                                break;
                        }
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", qStartMonth.ToString());
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", MonthNo.ToString());
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        // The end comes from FieldDate, not MonthNo, so its year is always the
                        // current one.
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);

                        break;
                    }
                // THIS_YEAR runs from day 1 of month 1 to day 31 of month 12. Both ends are
                // written as literals, with only the year taken from FieldDate.
                case "THIS_YEAR":
                    {
                        Operator = "INRANGE";
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>1</MONTH>");
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>31</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>12</MONTH>");
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // THIS_YEAR_TO_DATE runs from day 1 of month 1 of this year to today at 23:59:59.
                case "THIS_YEAR_TO_DATE":
                    {
                        Operator = "INRANGE";
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>1</MONTH>");
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // LAST_YEAR covers the whole previous calendar year.
                case "LAST_YEAR":
                    {
                        Operator = "INRANGE";
                        // In this case qStartMonth holds a year, FieldDate.Year - 1, and it is
                        // used for both ends.
                        qStartMonth = FieldDate.Year;
                        qStartMonth = qStartMonth - 1;

                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>1</MONTH>");
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", qStartMonth);
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        // The end is a fixed day 31 of month 12 of the previous year. FieldDate
                        // does not affect this text, because these format strings contain no
                        // placeholder.
                        OutuputFilterXML.AppendFormat("<DAY>31</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>12</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", qStartMonth);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);




                        break;
                    }
                // LAST_YEAR_TO_DATE runs from day 1 of month 1 of the previous year to today,
                // spanning all of last year plus this year so far.
                case "LAST_YEAR_TO_DATE":
                    {
                        Operator = "INRANGE";
                        // As in LAST_YEAR, qStartMonth is the previous year's number; here it is
                        // formatted through ToString.
                        qStartMonth = FieldDate.Year;
                        qStartMonth = qStartMonth - 1;
                        OutuputFilterXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                        OutuputFilterXML.Append("<OPERATOR>INRANGE</OPERATOR>");
                        OutuputFilterXML.Append("<FIELDVALUE>");
                        OutuputFilterXML.Append("<VALUE>");
                        OutuputFilterXML.AppendFormat("<DAY>1</DAY>");
                        OutuputFilterXML.AppendFormat("<MONTH>1</MONTH>");
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", qStartMonth.ToString());
                        OutuputFilterXML.Append("<HOUR>00</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>00</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>00</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("<VALUE Order=\"2\">");
                        OutuputFilterXML.AppendFormat("<DAY>{0}</DAY>", FieldDate.Day);
                        OutuputFilterXML.AppendFormat("<MONTH>{0}</MONTH>", FieldDate.Month);
                        OutuputFilterXML.AppendFormat("<YEAR>{0}</YEAR>", FieldDate.Year);
                        OutuputFilterXML.Append("<HOUR>23</HOUR>");
                        OutuputFilterXML.Append("<MINUTE>59</MINUTE>");
                        OutuputFilterXML.Append("<SECOND>59</SECOND>");
                        OutuputFilterXML.Append("</VALUE>");
                        OutuputFilterXML.Append("</FIELDVALUE>");

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);

                        break;
                    }
                case "LESS_THAN_TODAY":
                    {
                        // LESSTHAN is compared against today at 00:00:00, so every instant before
                        // today is in.
                        Operator = "LESSTHAN";

                        // The verbatim string writes line breaks and indentation between the
                        // elements into the fragment as written. Its {1} fills OPERATOR from
                        // Operator, so the element text and the mapped operator come from one
                        // value here.
                        OutuputFilterXML.AppendFormat(@"<FIELDNAME>{0}</FIELDNAME>
                                                  <OPERATOR>{1}</OPERATOR>
                                                  <FIELDVALUE>
                                                    <VALUE>
                                                        <DAY>{2}</DAY>
                                                        <MONTH>{3}</MONTH>
                                                        <YEAR>{4}</YEAR>
                                                        <HOUR>0</HOUR>
                                                        <MINUTE>0</MINUTE>
                                                        <SECOND>0</SECOND>
                                                    </VALUE>
                                                  </FIELDVALUE>", FieldName, Operator, FieldDate.Day, FieldDate.Month, FieldDate.Year);

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
                // The boundary is today at 23:59:59, so under LESSTHANEQUALTO the whole of today
                // counts, along with every earlier day.
                case "LESS_THAN_EQUALTO_TODAY":
                    {
                        Operator = "LESSTHANEQUALTO";
                        OutuputFilterXML.AppendFormat(@"<FIELDNAME>{0}</FIELDNAME>
                                                      <OPERATOR>{1}</OPERATOR>
                                                      <FIELDVALUE>
                                                        <VALUE>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>23</HOUR>
                                                            <MINUTE>59</MINUTE>
                                                            <SECOND>59</SECOND>
                                                        </VALUE>
                                                      </FIELDVALUE>", FieldName, Operator, FieldDate.Day, FieldDate.Month, FieldDate.Year);

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);




                        break;
                    }
                case "GREATER_THAN_TODAY":
                    {
                        // The boundary is the last second of today, so under GREATERTHAN no time
                        // of today lies past it and the filter starts with tomorrow.
                        Operator = "GREATERTHAN";

                        OutuputFilterXML.AppendFormat(@"<FIELDNAME>{0}</FIELDNAME>
                                                      <OPERATOR>{1}</OPERATOR>
                                                      <FIELDVALUE>
                                                        <VALUE>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>23</HOUR>
                                                            <MINUTE>59</MINUTE>
                                                            <SECOND>59</SECOND>
                                                        </VALUE>
                                                      </FIELDVALUE>", FieldName, Operator, FieldDate.Day, FieldDate.Month, FieldDate.Year);

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);

                        break;
                    }
                case "GREATER_THAN_EQUALTO_TODAY":
                    {
                        // The boundary is today at 00:00:00, so under GREATERTHANEQUALTO all of
                        // today and every later day are included.
                        Operator = "GREATERTHANEQUALTO";

                        OutuputFilterXML.AppendFormat(@"<FIELDNAME>{0}</FIELDNAME>
                                                      <OPERATOR>{1}</OPERATOR>
                                                      <FIELDVALUE>
                                                        <VALUE>
                                                            <DAY>{2}</DAY>
                                                            <MONTH>{3}</MONTH>
                                                            <YEAR>{4}</YEAR>
                                                            <HOUR>00</HOUR>
                                                            <MINUTE>00</MINUTE>
                                                            <SECOND>00</SECOND>
                                                        </VALUE>
                                                      </FIELDVALUE>", FieldName, Operator, FieldDate.Day, FieldDate.Month, FieldDate.Year);

                        NavigationPath = null;
                        NavigationPath = InputFilter.SelectSingleNode("NAVIGATIONPATH");

                        if (NavigationPath != null)
                            OutuputFilterXML.AppendFormat("<NAVIGATIONPATH>{0}</NAVIGATIONPATH>", NavigationPath.InnerText);


                        break;
                    }
            }
            // Operator is mapped only after the switch. For an unmatched macro it is still null at
            // this point.
            InputOperator = NSearchCommon.GetSearchOperatorValue(Operator);
           
            // Assigning InnerXml parses the built fragment as the children of FILTER. FieldName
            // and the navigation path text are inserted as they are, so markup characters in them
            // affect how the fragment parses. FIELDVALUE becomes the EXPRESSIONVALUE that
            // PrepareDateFilter reads the values from.
            FilterNode.InnerXml = OutuputFilterXML.ToString().Replace("FIELDVALUE>", "EXPRESSIONVALUE>");

            // PrepareDateFilter receives the original FieldName, the mapped operator, and the
            // FILTER node whose EXPRESSIONVALUE holds the VALUE elements. Its result is returned
            // unchanged.
            return (PrepareDateFilter(FieldName, InputOperator, FilterNode));
        }

        #endregion 
    }
}
