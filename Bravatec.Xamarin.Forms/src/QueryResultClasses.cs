/*
 * Defines shapes that query results are mapped into, made of public fields, auto-properties and
 * simple wrapped properties. Two of the classes derive from News_View and UserUploadsComments and
 * add extra columns to them. The only computed values are FullName, which joins the name parts,
 * and the getters on the c-column wrapper, which turn null text into empty strings.
 */
using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
        public class MultiUserSummary
        {
            public int MultiUserId;
            public int MultiId;
            public int PositionId;
            public int SiteId;
            public int DivisionId;
            public int ParentId;
            public string Title;
            public string Firstname;
            public string Surname;
            public string Position;
            public string SiteName;
            public string Division;
            public int? VirtualUser;

            /// <summary>
            /// Builds the name from whichever parts are non-null, adding a space only before
            /// Surname. Firstname "Ann" with Surname null gives "Ann", Firstname null with Surname
            /// "Lee" gives " Lee", and both null give "".
            /// </summary>
            public string FullName
            {
                get
                {
                    var s = "";
                    if (Firstname != null)
                    {
                        s = Firstname;
                    }
                    if (Surname != null)
                    {
                        s = s + " " + Surname;
                    }
                    return s;
                }
            }
        }

        public class NewsWithReadFlag : News_View
        {
            /// <summary>
            /// Backs HasRead and starts at 0, so an instance counts as unread until a value is
            /// assigned.
            /// </summary>
            private int i_HasRead = 0;
            /// <summary>
            /// Backs ReadDate and stays null until a read date is set.
            /// </summary>
            private DateTime? dt_ReadDate = null;
            public int HasRead
            {
                get { return i_HasRead; }
                set { i_HasRead = value; }
            }
            public DateTime? ReadDate
            {
                get { return dt_ReadDate; }
                set { dt_ReadDate = value; }
            }
            public String Position { get; set; }
            public String Site { get; set; }
            /// <summary>
            /// Has no initializer, so it is null until assigned and callers must check it before
            /// enumerating.
            /// </summary>
            public List<string> ImageUrls { get; set;}
            public string Url { get; set; }
        }

        public class UserUploadsComments_Extended : UserUploadsComments
        {
            public string Commenter { get; set; }
        }

        public class CategoryString
        {
            public string Category { get; set; }
        }

        public class GetUserUploadsSummaryResult
        {
            public int Likes;
            public int Dislikes;            
            public double AverageRating;
        }

        public class GetAuditTrailProfileSummaryResult
        {
            public int Id;
            public string ColumnName;
            public string OldValue;
            public string NewValue;
            public string OldDescription;
            public string NewDescription;
            /// <summary>
            /// Nullable, so a change row may carry no date.
            /// </summary>
            public DateTime? ChangeDate;
        }

        public class IdObj
        {
            public int Id { get; set; }
        }

        public class NewIdObj
        {
            public int NewId { get; set; }
        }

        /// <summary>
        /// Wrapper class for the MIRIVO Mobile Hierarchy Stats query result
        /// </summary>
        public class MIRIVOMobileHierarchyStatsQueryResult
        {
            /// <summary>
            /// Holds the positional columns c1 to c9. Each named property below reads and writes
            /// one of these fields directly, so setting either the field or its property changes
            /// the other.
            /// </summary>
            public int c1;
            public string c2;
            public string c3;
            public string c4;
            public int c5;
            public double c6;
            public double c7;
            public double c8;
            public double c9;

            public int MultiUserId
            {
                get { return c1; }
                set { c1 = value; }
            }

            public string Firstname
            {
                // Returns "" when c2 is null. The setter stores null unchanged, so the field can
                // be null while the property still reads as "".
                get { if (c2 == null) return ""; else return c2; }
                set { c2 = value; }
            }

            public string Surname
            {
                get { if(c3 == null) return ""; else return c3; }
                set { c3 = value; }
            }

            public string Position
            {
                get { if(c4 == null) return ""; else return c4; }
                set { c4 = value; }
            }

            /// <summary>
            /// Passes c5 through unchanged, so a result with no value assigned reads as 0.
            /// </summary>
            public int TotalCourses
            {
                get { return c5; }
                set { c5 = value; }
            }

            /// <summary>
            /// Returns c6 exactly as stored, with no range check, so whatever scale the result uses
            /// comes through unchanged.
            /// </summary>
            public double CompletePercentage
            {
                get { return c6; }
                set { c6 = value; }
            }

            public double FailPercentage
            {
                get { return c7; }
                set { c7 = value; }
            }


            public double PartCompletePercentage
            {
                get { return c8; }
                set { c8 = value; }
            }

            public double NotStartedPercentage
            {
                get { return c9; }
                set { c9 = value; }
            }
        }
    }
