using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Terms and conditions of the user's company, which the user has to agree to before using the app.
	/// The server keeps the terms and who agreed to them (procedures Get_Terms and Agree_Terms).
	/// </summary>
	public class TermsManager
	{
		readonly DataManager _dataManager;

		/// <summary>
		/// Raised when the terms have been loaded: Agreed is false while the user still has to agree
		/// </summary>
		public event EventHandler<TermEventArgs> TermsCompleted;

		/// <summary>
		/// Raised when the server has recorded the user's agreement
		/// </summary>
		public event EventHandler<TermEventArgs> TermsAgreedCompleted;

		public TermsManager(DataManager dataManager)
		{
			_dataManager = dataManager;
		}

		/// <summary>
		/// Loads the current terms and whether the user has agreed to them, then raises TermsCompleted
		/// </summary>
		public void GetTerms()
		{
			var user = _dataManager.MultiUser;
			// With no signed-in user the server is not called. TermsCompleted still fires, with
			// Agreed true and no term.
			if (user == null)
			{
				TermsCompleted?.Invoke(this, NewArgs(null, true));
				return;
			}

			_dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "Get_Terms", new List<Param>
			{
				new Param("MultiId", user.MultiId),
				new Param("MultiUserId", user.MultiUserId)
			}, res =>
			{
				TermEventArgs args;
				try
				{
					// No terms set up for the company: nothing to agree to
					var term = _dataManager.DataAccess.GetList<Term>(res).LastOrDefault();
					args = NewArgs(term, term == null || term.Agreed);
				}
				catch (Exception ex)
				{
					ex.ToString();
					// A failed call reports Agreed false together with Error true, so listeners
					// should check Error before asking the user to agree.
					args = NewArgs(null, false);
					args.Error = true;
				}
				TermsCompleted?.Invoke(this, args);
			});
		}

		/// <summary>
		/// Records that the user agreed to the terms, then raises TermsAgreedCompleted
		/// </summary>
		public void AgreeTerms(MultiUserExtended user, Term term)
		{
			_dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "Agree_Terms", new List<Param>
			{
				new Param("TermId", term.Id),
				new Param("MultiUserId", user.MultiUserId)
			}, res =>
			{
				TermEventArgs args;
				try
				{
					// The result value is unused. Reading it inside the try sends any exception to
					// the failure branch.
					_dataManager.DataAccess.GetObject<StringResult>(res);
					// Updates the caller's Term object in place, so anyone holding it sees the
					// agreement.
					term.Agreed = true;
					args = NewArgs(term, true);
				}
				catch (Exception ex)
				{
					ex.ToString();
					args = NewArgs(term, false);
					args.Error = true;
				}
				TermsAgreedCompleted?.Invoke(this, args);
			});
		}

		/// <summary>
		/// ResourceId mirrors the term's, or is 0 without one.
		/// </summary>
		TermEventArgs NewArgs(Term term, bool agreed)
		{
			return new TermEventArgs
			{
				DataManager = _dataManager,
				Instance = this,
				User = _dataManager.MultiUser,
				CurrentTerm = term,
				ResourceId = term != null ? term.ResourceId : 0,
				Agreed = agreed
			};
		}

		/// <summary>
		/// A version of the terms (row of Get_Terms)
		/// </summary>
		public class Term
		{
			public int Id { get; set; }

			/// <summary>
			/// Text of the terms
			/// </summary>
			public string Value { get; set; }

			/// <summary>
			/// Resource holding the full document ("Read Me"), 0 when there is none
			/// </summary>
			public int ResourceId { get; set; }

			/// <summary>
			/// Whether the user has agreed to this version
			/// </summary>
			public bool Agreed { get; set; }
		}
	}
}
