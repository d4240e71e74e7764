/*
 * Holds a survey section, question and answer together as three settable properties, with no
 * logic.
 */
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    internal class SectionQuestionAnswer
    {
        public SurveySectionList currentSection { get; set; }
        public SurveyQuestionList currentQuestion { get; set; }
        public SurveyAnswers currentAnswer { get; set; }
    }
}
