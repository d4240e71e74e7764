/*
 * Holds the per-question state that the AppraisalsContent page shares with the lambdas and event
 * handlers it builds for each appraisal question. QuestionScope ties one AppraisalQuestions to its
 * section and page. Its predicates pick answers by question id and by one of the assignment's user
 * ids (employee, ManagerAnswerMuid, line manager or ManagerMultiUserId), or pick related questions
 * such as rating-average questions whose parameters name this question. AnswersScope keeps the
 * answer objects resolved for a question, and ControlsScope keeps the controls built for it.
 * ControlsScope's text-changed handlers resolve an answer on the first edit, copy the editor text
 * into it and pass it to AddToUpdateAppraisalAnswersList. The links question.section.page and
 * answers.question must be set before any predicate or handler runs, because each one goes through
 * them.
 */
using System;
using System.Linq;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Per-question state. Every predicate reads aq and section.page.aav_Assign when it is
        /// called, not when it is created, so changing either field after handing a predicate to
        /// LINQ changes what later calls match.
        /// </summary>
        private sealed class QuestionScope
        {
            /// <summary>
            /// The question this scope serves. Predicates compare against its AppraisalQuestionId,
            /// LinkedQuestionId, AppraisalSectionId or QuestionParameters, so it must be non-null
            /// whenever one of them runs.
            /// </summary>
            public Bravatec.Xamarin.Forms.AppraisalQuestions aq;
            /// <summary>
            /// Route to the page: section.page supplies aav_Assign with its user ids, Navigation,
            /// DataManager and the l_AppraisalAnswers and l_UpdatedAppraisalAnswers lists.
            /// </summary>
            public Bravatec.Xamarin.Shell.AppraisalsContent.SectionScope section;
            /// <summary>
            /// Cached answer predicates. In the code here, cjv fills cfi and cfj and cjw fills cfk
            /// and cfl. Each is built only while still null, and later events reuse it.
            /// </summary>
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfi;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfj;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfk;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfl;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfm;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfn;
            /// <summary>
            /// Question-typed delegates, used to filter the question list rather than the answers.
            /// </summary>
            public System.Func<Bravatec.Xamarin.Forms.AppraisalQuestions, bool> cfo;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalQuestions, bool> cfp;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalQuestions, bool> cfq;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalQuestions, bool> cfr;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfs;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cft;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfu;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfv;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalQuestions, bool> cfw;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfx;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cfy;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalQuestions, bool> cfz;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cga;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgb;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgc;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgd;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cge;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgf;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgg;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgh;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgi;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgj;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgk;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgl;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgm;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgn;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgo;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgp;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgq;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgr;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgs;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgt;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgu;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgv;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgw;
            public System.Func<Bravatec.Xamarin.Forms.AppraisalAnswers, bool> cgx;

            public QuestionScope() {
            }

            /// <summary>
            /// Click handler that opens a GenericPopUp showing aq.Description. The item argument is
            /// ignored, and the task returned by PushAsync is not awaited, so the method returns
            /// before navigation finishes.
            /// </summary>
            internal void cgy(object item) {
                section.page.Navigation.PushAsync(new GenericPopUp(section.page.DataManager, null, "Description", aq.Description, 1, false));
            }

            /// <summary>
            /// Matches this question's answer given by the assignment's employee, keyed on
            /// EmployeeMultiUserId.
            /// </summary>
            internal bool cgz(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId && answer.AppraisalQuestionId == aq.AppraisalQuestionId;
            }

            /// <summary>
            /// Same question, but matches the answer stored under ManagerAnswerMuid.
            /// </summary>
            internal bool cha(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid && answer.AppraisalQuestionId == aq.AppraisalQuestionId;
            }

            /// <summary>
            /// Same question, but matches the answer stored under LineManagerMultiUserId.
            /// </summary>
            internal bool chb(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.MultiUserId == section.page.aav_Assign.LineManagerMultiUserId && answer.AppraisalQuestionId == aq.AppraisalQuestionId;
            }

            /// <summary>
            /// Matches the employee's answer to a different question, whose id is the text after
            /// the first seven characters of aq.QuestionParameters. For example, if that remainder
            /// is 42, an answer with AppraisalQuestionId 42 matches. A parameters string shorter
            /// than seven characters makes Substring throw ArgumentOutOfRangeException, and a null
            /// one throws NullReferenceException.
            /// </summary>
            internal bool chc(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId && answer.AppraisalQuestionId.ToString() == aq.QuestionParameters.Substring(7);
            }

            /// <summary>
            /// Same test as chc.
            /// </summary>
            internal bool chd(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId && answer.AppraisalQuestionId.ToString() == aq.QuestionParameters.Substring(7);
            }

            /// <summary>
            /// Same test as chc.
            /// </summary>
            internal bool che(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId && answer.AppraisalQuestionId.ToString() == aq.QuestionParameters.Substring(7);
            }

            /// <summary>
            /// Reverses chc's user test: it matches any answer to the referenced question whose
            /// MultiUserId is not the employee's, so answers from several other users can match.
            /// </summary>
            internal bool chf(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.MultiUserId != section.page.aav_Assign.EmployeeMultiUserId && answer.AppraisalQuestionId.ToString() == aq.QuestionParameters.Substring(7);
            }

            /// <summary>
            /// Employee's answer to aq.LinkedQuestionId rather than to aq itself.
            /// </summary>
            internal bool chg(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.LinkedQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Any answer to the linked question given by someone other than the employee.
            /// </summary>
            internal bool chh(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.LinkedQuestionId && !(answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId);
            }

            /// <summary>
            /// Employee's answer to this question. It tests the question id first but returns the
            /// same result as cgz.
            /// </summary>
            internal bool chi(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool chj(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Manager's answer to this question, keyed on ManagerAnswerMuid, with the same result
            /// as cha.
            /// </summary>
            internal bool chk(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool chl(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool chm(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool chn(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Selects an employee-target slider-average question that names this question in its
            /// parameters. QuestionType must equal SliderRatingAverage exactly, while the other two
            /// tests are substring checks. For example, question id 4 also matches parameters
            /// containing 14, and any Target containing Employee qualifies. A candidate with null
            /// QuestionParameters or Target throws.
            /// </summary>
            internal bool cho(Bravatec.Xamarin.Forms.AppraisalQuestions question) {
                return question.QuestionType == "SliderRatingAverage" && question.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && question.Target.Contains("Employee");
            }

            /// <summary>
            /// Same test as cho.
            /// </summary>
            internal bool chp(Bravatec.Xamarin.Forms.AppraisalQuestions question) {
                return question.QuestionType == "SliderRatingAverage" && question.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && question.Target.Contains("Employee");
            }

            /// <summary>
            /// Manager-target version of cho: the Target must contain Manager instead of Employee.
            /// </summary>
            internal bool chq(Bravatec.Xamarin.Forms.AppraisalQuestions question) {
                return question.QuestionType == "SliderRatingAverage" && question.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && question.Target.Contains("Manager");
            }

            /// <summary>
            /// Same test as chq.
            /// </summary>
            internal bool chr(Bravatec.Xamarin.Forms.AppraisalQuestions question) {
                return question.QuestionType == "SliderRatingAverage" && question.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && question.Target.Contains("Manager");
            }

            /// <summary>
            /// Manager's answer to this question under ManagerAnswerMuid.
            /// </summary>
            internal bool chs(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool cht(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            /// <summary>
            /// Employee's answer to this question.
            /// </summary>
            internal bool chu(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool chv(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Number-rating version of cho. QuestionType only needs to contain
            /// NumberRatingAverage, and the candidate must also share aq's AppraisalSectionId, so
            /// average questions in other sections are skipped.
            /// </summary>
            internal bool chw(Bravatec.Xamarin.Forms.AppraisalQuestions question) {
                return question.QuestionType.Contains("NumberRatingAverage") && question.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && question.Target.Contains("Employee") && question.AppraisalSectionId == aq.AppraisalSectionId;
            }

            internal bool chx(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool chy(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            /// <summary>
            /// Manager-target version of chw, with the same section restriction.
            /// </summary>
            internal bool chz(Bravatec.Xamarin.Forms.AppraisalQuestions question) {
                return question.QuestionType.Contains("NumberRatingAverage") && question.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString()) && question.Target.Contains("Manager") && question.AppraisalSectionId == aq.AppraisalSectionId;
            }

            internal bool cia(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cib(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Any answer to this question whose MultiUserId differs from the employee's, whether
            /// from the manager, the line manager or anyone else.
            /// </summary>
            internal bool cic(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && !(answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId);
            }

            internal bool cid(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && !(answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId);
            }

            internal bool cie(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cif(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Manager's answer to this question under ManagerAnswerMuid.
            /// </summary>
            internal bool cig(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool cih(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            /// <summary>
            /// Employee's answer that also has a usable AnswerValue: a record whose value is null,
            /// empty or only whitespace is skipped and does not match.
            /// </summary>
            internal bool cii(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId && !string.IsNullOrWhiteSpace(answer.AnswerValue);
            }

            internal bool cij(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cik(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Manager version of cii: it needs ManagerAnswerMuid and a non-blank AnswerValue.
            /// </summary>
            internal bool cil(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid && !string.IsNullOrWhiteSpace(answer.AnswerValue);
            }

            internal bool cim(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool cin(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool cio(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cip(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Uses ManagerMultiUserId, not the ManagerAnswerMuid that the other manager predicates
            /// use. When the assignment holds different values in those two fields, this predicate
            /// and cha select different answers.
            /// </summary>
            internal bool ciq(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerMultiUserId;
            }

            internal bool cir(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerMultiUserId;
            }

            /// <summary>
            /// Employee's answer to this question.
            /// </summary>
            internal bool cis(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cit(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Manager's answer to this question under ManagerAnswerMuid.
            /// </summary>
            internal bool ciu(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool civ(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool ciw(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cix(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            /// <summary>
            /// Matches objectives whose ObjectiveType equals aq.QuestionParameters after every " -
            /// Read-Only" and " - ReadOnly" is removed. For example, parameters "Personal -
            /// Read-Only" match the type "Personal". The comparison after stripping is exact and
            /// case-sensitive.
            /// </summary>
            internal bool ciy(Bravatec.Xamarin.Forms.AppraisalObjectives objective) {
                return objective.ObjectiveType == aq.QuestionParameters.Replace(" - Read-Only", "").Replace(" - ReadOnly", "");
            }

            /// <summary>
            /// Event handler that opens AppraisalObjectiveNew for this question, passing the
            /// DataManager, the assignment, aq and the page itself.
            /// </summary>
            internal void ciz(object sender, System.EventArgs e) {
                section.page.Navigation.PushAsync(new Bravatec.Xamarin.Shell.AppraisalObjectiveNew(section.page.DataManager, section.page.aav_Assign, aq, section.page));
            }

            /// <summary>
            /// Employee's answer to this question.
            /// </summary>
            internal bool cja(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cjb(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cjc(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool cjd(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            /// <summary>
            /// Employee's answer to this question.
            /// </summary>
            internal bool cje(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cjf(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Any non-employee answer to this question, the same test as cic.
            /// </summary>
            internal bool cjg(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && !(answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId);
            }

            internal bool cjh(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && !(answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId);
            }

            /// <summary>
            /// Employee's answer to this question.
            /// </summary>
            internal bool cji(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cjj(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Manager's answer to this question under ManagerAnswerMuid.
            /// </summary>
            internal bool cjk(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            internal bool cjl(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            /// <summary>
            /// Exact string match of a question's id against the whole of aq.QuestionParameters,
            /// unlike chc, which skips seven characters. For example, parameters "42" select
            /// question 42, while " 42" or "42,43" select none.
            /// </summary>
            internal bool cjm(Bravatec.Xamarin.Forms.AppraisalQuestions question) {
                return question.AppraisalQuestionId.ToString() == aq.QuestionParameters;
            }

            /// <summary>
            /// Employee's answer to the linked question, the same test as chg.
            /// </summary>
            internal bool cjn(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.LinkedQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Employee's answer to this question.
            /// </summary>
            internal bool cjo(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            internal bool cjp(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId;
            }

            /// <summary>
            /// Non-employee answer to the linked question, the same test as chh.
            /// </summary>
            internal bool cjq(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.LinkedQuestionId && !(answer.MultiUserId == section.page.aav_Assign.EmployeeMultiUserId);
            }

            /// <summary>
            /// Manager's answer to this question under ManagerAnswerMuid.
            /// </summary>
            internal bool cjr(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

            /// <summary>
            /// Same test as cjr.
            /// </summary>
            internal bool cjs(Bravatec.Xamarin.Forms.AppraisalAnswers answer) {
                return answer.AppraisalQuestionId == aq.AppraisalQuestionId && answer.MultiUserId == section.page.aav_Assign.ManagerAnswerMuid;
            }

        }

        /// <summary>
        /// Holds one question's answers, one per role, and the link back to its QuestionScope. Each
        /// field stays null until code fills it; ControlsScope fills aa_Employee and aa_Manager on
        /// the first edit.
        /// </summary>
        private sealed class AnswersScope
        {
            public Bravatec.Xamarin.Forms.AppraisalAnswers aa_Employee;
            public Bravatec.Xamarin.Forms.AppraisalAnswers aa_Manager;
            public Bravatec.Xamarin.Forms.AppraisalAnswers aa_LineManager;
            /// <summary>
            /// Back-link that the handlers follow to reach aq and the page. It must be set before
            /// any handler fires.
            /// </summary>
            public Bravatec.Xamarin.Shell.AppraisalsContent.QuestionScope question;
            public AnswersScope() {
            }
        }
        private sealed partial class ControlsScope
        {
            /// <summary>
            /// Editors whose text cjv and cjw copy into the employee and manager answers on every
            /// change.
            /// </summary>
            public Bravatec.Xamarin.Forms.EditorAutoHeight ed_EmpTextAnswer;
            public Bravatec.Xamarin.Forms.EditorAutoHeight ed_ManTextAnswer;
            public global::Xamarin.Forms.Label lbl_EmpSliderValueAvg;
            public double d_Max;
            public global::Xamarin.Forms.Label lbl_ManSliderValueAvg;
            public string[] sa_Parameters;
            public Bravatec.Xamarin.Forms.AppraisalSections as_Star;
            public global::Xamarin.Forms.Grid g_TalentGrid;
            public Bravatec.Xamarin.Forms.CustomWebView wb_Results;
            /// <summary>
            /// Link to the per-question answers. Through answers.question the handlers reach the
            /// question and the page.
            /// </summary>
            public Bravatec.Xamarin.Shell.AppraisalsContent.AnswersScope answers;
            public ControlsScope() {
            }

            /// <summary>
            /// TextChanged handler for the employee editor. On the first call it finds the answer
            /// to edit and caches it in aa_Employee. Later keystrokes skip the search and only
            /// update the value.
            /// </summary>
            internal void cjv(object sender, global::Xamarin.Forms.TextChangedEventArgs e) {
                if (answers.aa_Employee == null) {
                    Bravatec.Xamarin.Shell.AppraisalsContent.QuestionScope question = answers.question;
                    if (question.cfi == null) {
                        // The delegate captures this scope's answers field and is stored on the
                        // shared QuestionScope. It reads answers.question.aq and aav_Assign each
                        // time it runs.
                        question.cfi = answer => answer.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && answer.MultiUserId == answers.question.section.page.aav_Assign.EmployeeMultiUserId;
                    }
                    // The updated list is searched first, so an answer already there takes
                    // precedence over the copy in the loaded list.
                    answers.aa_Employee = question.section.page.l_UpdatedAppraisalAnswers.FirstOrDefault(question.cfi);
                    if (answers.aa_Employee == null) {
                        if (question.cfj == null) {
                            question.cfj = answer => answer.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && answer.MultiUserId == answers.question.section.page.aav_Assign.EmployeeMultiUserId;
                        }
                        answers.aa_Employee = question.section.page.l_AppraisalAnswers.FirstOrDefault(question.cfj);
                    }
                    // Neither list had a match, so a new record is built with AppraisalAnswerId 0,
                    // empty Comments and the assignment, question and employee ids. AnswerValue is
                    // set below.
                    if (answers.aa_Employee == null) {
                        answers.aa_Employee = new Bravatec.Xamarin.Forms.AppraisalAnswers {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = question.section.page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = question.aq.AppraisalQuestionId,
                            MultiUserId = question.section.page.aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                }
                // Runs on every change, including the first, so the answer always holds the
                // editor's current text. Every event passes the same cached object, so avoiding
                // duplicate list entries is left to AddToUpdateAppraisalAnswersList.
                answers.aa_Employee.AnswerValue = ed_EmpTextAnswer.Text;
                answers.question.section.page.AddToUpdateAppraisalAnswersList(answers.aa_Employee);
            }

            /// <summary>
            /// Manager version of cjv: same lookup order and new-record defaults, but keyed on
            /// ManagerAnswerMuid, cached in aa_Manager, and using cfk and cfl as predicates.
            /// </summary>
            internal void cjw(object sender, global::Xamarin.Forms.TextChangedEventArgs e) {
                if (answers.aa_Manager == null) {
                    Bravatec.Xamarin.Shell.AppraisalsContent.QuestionScope question = answers.question;
                    if (question.cfk == null) {
                        question.cfk = answer => answer.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && answer.MultiUserId == answers.question.section.page.aav_Assign.ManagerAnswerMuid;
                    }
                    answers.aa_Manager = question.section.page.l_UpdatedAppraisalAnswers.FirstOrDefault(question.cfk);
                    if (answers.aa_Manager == null) {
                        if (question.cfl == null) {
                            question.cfl = answer => answer.AppraisalQuestionId == answers.question.aq.AppraisalQuestionId && answer.MultiUserId == answers.question.section.page.aav_Assign.ManagerAnswerMuid;
                        }
                        answers.aa_Manager = question.section.page.l_AppraisalAnswers.FirstOrDefault(question.cfl);
                    }
                    if (answers.aa_Manager == null) {
                        // The new record is stored under ManagerAnswerMuid, the same id the
                        // lookups use. Once it is in a list, cfk or cfl can find it there.
                        answers.aa_Manager = new Bravatec.Xamarin.Forms.AppraisalAnswers {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = question.section.page.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = question.aq.AppraisalQuestionId,
                            MultiUserId = question.section.page.aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                }
                // Copies the text of ed_ManTextAnswer, then hands the same cached answer to the
                // page on every change, as cjv does.
                answers.aa_Manager.AnswerValue = ed_ManTextAnswer.Text;
                answers.question.section.page.AddToUpdateAppraisalAnswersList(answers.aa_Manager);
            }
        }

    }
}
