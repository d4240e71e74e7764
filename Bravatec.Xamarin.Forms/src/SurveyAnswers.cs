/*
 * Holds one answer to a survey question, with its assignment and question ids, an active flag, and
 * creator and amender ids with timestamps.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
    public class SurveyAnswers
    {
        public int Id;
        public int SurveyAssignId;
        public int SurveyQuestionId;
        public string Answer;
        public bool Active;
        public int CreateId;
        public int AmendId;
        public DateTime CreateDate;
        public DateTime AmendDate;



    }






}
