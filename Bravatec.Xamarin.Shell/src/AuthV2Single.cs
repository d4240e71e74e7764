using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using PCLStorage;
using Plugin.DownloadManager;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SlideOverKit;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// used to select individual auhorisation 
	/// </summary>
	public class AuthV2Single : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
		#region Local Vars...

		/// <summary>
		/// Shared session and cache holder: session id, signed-in user, options, and the lists
		/// l_UserAssigns, l_DescendantAssigns and l_ResourceIdsViewed, which this page reads and
		/// also changes in place.
		/// </summary>
		private DataManager dataManager;
		/// <summary>
		/// The assignment shown on this page; its AuthorisationAssignId keys the server calls, the
		/// evidence filter and the lookups into the cached lists.
		/// </summary>
		private Bravatec.Xamarin.Forms.AuthorisationsAssign_View Authorisation;

		/// <summary>
		/// Root layout with two auto rows: the header panel in row 0 and the activity panel in row
		/// 1.
		/// </summary>
		private Grid g_Main;

		// flags to say who can see page
		private bool b_ManagerView;
		/// <summary>
		/// Set in the constructor as exact opposites of each other, so exactly one of the two view
		/// flags is true for the page's lifetime.
		/// </summary>
		private bool b_EmployeeView;

		/// <summary>
		/// Text of the status badge; the constructor sets its first value and
		/// SelfAuthorisationCompleted changes it later.
		/// </summary>
		private Label lbl_Title;
		private Label lbl_Status;
		/// <summary>
		/// The outer box is 132x32 and the inner 130x30 with a 2-unit side margin, so with both
		/// drawn in one cell the outer colour shows as a border around the inner one.
		/// </summary>
		private BoxView bv_Outer;
		private BoxView bv_Inner;

		/// <summary>
		/// Number of resources the fetch chain still expects; lowered by one whenever a lookup does
		/// not return exactly one row, so the chain can finish without that resource.
		/// </summary>
		private int i_Count;
		/// <summary>
		/// Holds the header row and one grid per resource; OpenBookshelfItem finds rows here by
		/// ClassId.
		/// </summary>
		private StackLayout sl_Resources;
		/// <summary>
		/// Rebuilt from scratch by each DrawActivity call.
		/// </summary>
		private StackLayout sl_Activity;

		/// <summary>
		/// One checkbox serves both the assignee's self-authorisation and the manager's
		/// authorisation, depending on which handler the constructor attaches. Its ClassId is the
		/// assignment id, and the handlers also read marker suffixes from it.
		/// </summary>
		private Bravatec.Xamarin.Forms.Controls.Checkbox sw_SelfAuth;
		/// <summary>
		/// Stays null unless the assignment has a ShowNAOption value, so every use checks it for
		/// null first.
		/// </summary>
		private Bravatec.Xamarin.Forms.Controls.Checkbox sw_NAAuth;
		/// <summary>
		/// The resource and the evidence link tapped last; they bridge the asynchronous storage URL
		/// request, and GetAzureStorageUrlCompleted reads one of them depending on EvidenceType.
		/// </summary>
		private Bravatec.Xamarin.Forms.Resources r_ClickedResource;
		private Bravatec.Xamarin.Forms.GenericLink gl_Clicked;

		/// <summary>
		/// Resources returned by the fetch chain, in the order their replies arrived.
		/// </summary>
		private List<Bravatec.Xamarin.Forms.Resources> l_ResourcesConfig = new List<Bravatec.Xamarin.Forms.Resources>();

		// generic: Similar gets used in pathway item
		private List<AuthActivity> l_AuthActivities = new List<AuthActivity>();

		/// <summary>
		/// Resource ids still to fetch; the chain always requests the first entry and removes an id
		/// once its reply is handled.
		/// </summary>
		private List<int> l_ResourceIds = new List<int>();

		/// <summary>
		/// Dependency rows passed in by the caller; may be null, which SelfAuthToggled treats as no
		/// dependencies.
		/// </summary>
		private List<Bravatec.Xamarin.Forms.Generic_Dependency> l_DependencyItems = new List<Bravatec.Xamarin.Forms.Generic_Dependency>();
		
		/// <summary>
		/// The caller's list of assignment rows, shared by reference, so the changes
		/// SelfAuthToggled makes to a row are visible to the caller.
		/// </summary>
		private List<Bravatec.Xamarin.Forms.AuthorisationsAssign_View> l_DrawnAuthorisationsList = new List<Bravatec.Xamarin.Forms.AuthorisationsAssign_View>();

		/// <summary>
		/// Filled only by GetComments, which replaces the list with each reply.
		/// </summary>
		private List<Bravatec.Xamarin.Forms.AuthorisationAssignComment> l_AuthComments = new List<Bravatec.Xamarin.Forms.AuthorisationAssignComment>();

		/// <summary>
		/// Downloaded files reported by IntentHandler, collected whether the download finished or
		/// failed.
		/// </summary>
		private List<PCLStorage.IFile> _filesToRemoveOnAppearing = new List<PCLStorage.IFile>();

		/// <summary>
		/// True when the parent page lists this authorisation in l_ResourceNeedUpload; it controls
		/// whether the Upload Evidence button is shown.
		/// </summary>
		private bool b_UploadResource;
		/// <summary>
		/// Backing field for OverlayController.
		/// </summary>
		private ILoadingOverlayControl _overlayController;
		/// <summary>
		/// Bytes of the current image still to send; UploadNextChunk removes from the front of this
		/// list until it is empty.
		/// </summary>
		private List<byte> l_BytesToUpload = new List<byte>();
		/// <summary>
		/// Sign-off gate: SelfAuthToggled refuses a tick while this is false. It is true at once
		/// when there are no linked resources, otherwise it is recomputed after drawing and after
		/// each view.
		/// </summary>
		private bool b_AllResourcesViewed;
		/// <summary>
		/// Second sign-off gate: true when evidence is required but none is linked yet, cleared
		/// after a successful upload.
		/// </summary>
		private bool b_EvidenceStillNeeded;
		/// <summary>
		/// Chunk size in bytes (45 x 1024). A 100000-byte image goes as chunks of 46080, 46080 and
		/// 7840 bytes.
		/// </summary>
		private int i_UploadChunkSize = 46080;
		/// <summary>
		/// True when the last tap was on evidence, false when it was on a resource; it picks the
		/// branch in GetAzureStorageUrlCompleted.
		/// </summary>
		private bool EvidenceType;

		/// <summary>
		/// The page that opened this one; it supplies l_ResourceNeedUpload and l_AuthEvidence, and
		/// new evidence is appended to its l_AuthEvidence.
		/// </summary>
		private AuthsV2Main ParentPage;
		public ILoadingOverlayControl OverlayController
		{
			get
			{
				// Resolved from the DependencyService on first access and cached for later calls.
				return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
			}
		}

		/// <summary>
		/// For re-uploading
		/// </summary>
		private List<FileUpload> fileUploads;
		/// <summary>
		/// Set to true when InsertDocument starts a registration and to false when a new image is
		/// queued.
		/// </summary>
		private bool isUploading;
		/// <summary>
		/// The upload in progress; its UploadId is filled from the InsertDocument reply and used by
		/// every chunk and the end call.
		/// </summary>
		private FileUpload _currentFileUpload;
		/// <summary>
		/// Increased before each chunk is sent, so the first chunk goes out as number 1.
		/// </summary>
		private int i_CurrentChunkNo;
		/// <summary>
		/// Reply of InsertDocument; EndDocumentUploadCompleted reads the new document id from its
		/// first element.
		/// </summary>
		private List<Bravatec.Xamarin.Forms.NewIdObj> documentId;


		#endregion

		#region Constructors	
		/// <summary>
		/// Builds the whole page at once; l_depend may be null. The resource fetch and the activity
		/// list start here, so the page works without any later setup call.
		/// </summary>
		public AuthV2Single(DataManager dm, Bravatec.Xamarin.Forms.AuthorisationsAssign_View aav, AuthsV2Main Parent, List<Bravatec.Xamarin.Forms.AuthorisationsAssign_View> l_drawn, List<Bravatec.Xamarin.Forms.Generic_Dependency> l_depend = null) : base (false)
		{
			dataManager = dm;
			// Kept as the page's assignment; the handlers read its ids and names later.
			Authorisation = aav;

			// The viewer is the assignee when the assignment's MultiUserId equals the signed-in
			// user's id, and a manager otherwise.
			b_ManagerView = !(aav.MultiUserId == ((Bravatec.Xamarin.Forms.MultiUser)dm.MultiUser).MultiUserId);
			b_EmployeeView = aav.MultiUserId == ((Bravatec.Xamarin.Forms.MultiUser)dm.MultiUser).MultiUserId;
			// Must be set before the upload check below, which reads the parent's lists.
			ParentPage = Parent;

			#region  Constructor vars and data

			// check if resources need to be uploaded for this auth
			b_UploadResource = ParentPage.l_ResourceNeedUpload.Where(c => c.Parent_Id == aav.AuthorisationId).Count() > 0;

			// save list of dependent tables
			l_DependencyItems = l_depend;

			// save list of drawn auth items
			l_DrawnAuthorisationsList = l_drawn;

			// Add Allocation
			ActivityView av = dataManager.l_ActivityEvents.FirstOrDefault(t => t.Action.Contains("Type_Id\": \"14") && t.Action.Contains(aav.AuthorisationId.ToString()));
			// The allocation event is found by a substring match on the event's Action text for a
			// type marker and the authorisation id; the first match wins, and no match means no
			// allocation entry.
			if (av != null)
        {
				// Allocation entries have no initials; DrawActivity still draws an avatar for them
				// unless their Type is the enum's default value.
				l_AuthActivities.Add(new AuthActivity()
				{
					EntryDate = av.UTC_Create_Date,
					Type = EntryType.Allocation,
					EntryContent = "",
					BGColour = Color.White,
					HeaderColour = Color.Gray,
					EntryHeading = "You were allocated this authorisation"
				});
			}

			// Add Authorisations that were already there
			if (aav.SelfAuthDate != null)
			{
				// Self-authorisation entry, which stores the assignee id in EntryContent. Taking
				// the first letter of each name needs both names to be non-empty.
				l_AuthActivities.Add(new AuthActivity()
				{
					EntryDate = (DateTime)aav.SelfAuthDate,
					Type = EntryType.Authorisation,
					EntryContent = aav.MultiUserId.ToString(),
					BGColour = Color.FromHex("FFDCAD"),
					HeaderColour = Color.FromHex("FF9508"),
					EntryHeading = aav.Firstname + " " + aav.Surname + " marked as authorised",
					EntryInitials = aav.Firstname[0].ToString() + aav.Surname[0].ToString()
				});
			}

			// A manager entry is added whenever AuthorisedDate is set, whether or not the assignee
			// signed first.
			if (aav.AuthorisedDate != null)
			{
				// EntryContent holds ManagerMultiUserId; ManagerAuthToggled later removes the
				// entry by matching Type and this value.
				l_AuthActivities.Add(new AuthActivity()
				{
					EntryDate = (DateTime)aav.AuthorisedDate,
					Type = EntryType.Authorisation,
					EntryContent = aav.ManagerMultiUserId.ToString(),
					BGColour = Color.FromHex("ADE3D0"),
					HeaderColour = Color.FromHex("32B989"),
					EntryHeading = aav.AuthoriserFirstname + " " + aav.AuthoriserSurname + " marked as authorised",
					EntryInitials = aav.AuthoriserFirstname[0].ToString() + aav.AuthoriserSurname[0].ToString()
				});
			}

			// Add evidence if any
			if (ParentPage.l_AuthEvidence.Where(t => t.Object_Id == aav.AuthorisationAssignId).Count() > 0)
			{
				// One entry per evidence link on the parent page whose Object_Id is this
				// assignment; EvidenceId keeps the link id so a tap can find the link again.
				foreach (Bravatec.Xamarin.Forms.GenericLink gl in ParentPage.l_AuthEvidence.Where(t => t.Object_Id == aav.AuthorisationAssignId))
				{
					// The heading names the assignee as uploader for every evidence link, whoever
					// created the link.
					l_AuthActivities.Add(new AuthActivity()
					{
						EntryDate = gl.Create_Date,
						Type = EntryType.Evidence,
						EntryContent = gl.Link_Description,
						BGColour = Color.FromHex("FAFAFB"),
						HeaderColour = Color.Black,
						EntryHeading = aav.Firstname + " " + aav.Surname + " uploaded evidence",
						EntryInitials = aav.Firstname[0].ToString() + aav.Surname[0].ToString(),
						EvidenceId= gl.Link_Id
					});
				}
			}
			#endregion

			#region PAGE CONTENT
			// Page background comes from the shared options.
			g_Main = new Grid()
			{
				BackgroundColor = dm.Options.PageBackground
			};

			// Both rows size to their content, and the whole grid sits in a ScrollView set up at
			// the end of the constructor.
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			// Header panel: title, status badge, sign-off row and, when present, the resources
			// section.
			var g_Panel = new Grid()
			{
				Margin = new Thickness(10),
				BackgroundColor = Color.White
			};

			// Activity panel: heading, activity list, comment entry and upload button.
			var g_Panel2 = new Grid()
			{
				Margin = new Thickness(10),
				BackgroundColor = Color.White
			};

			g_Main.Children.Add(g_Panel, 0, 0);
			g_Main.Children.Add(g_Panel2, 0, 1);

			// Header rows: auto title, 40-unit status, 70-unit sign-off row; the resources section
			// adds rows 3 and 4 later.
			g_Panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
			g_Panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) });

			// TITLE
			lbl_Title = new Label()
			{
				Text = Bravatec.Xamarin.Forms.StringExtentions.ConvertUnicode(aav.AuthorisationDescription),
				FontSize = 20,
				FontFamily = dm.Options.TextFamilyBold,
				Margin = new Thickness(20, 15),
				TextColor = Color.Black
			};

			// The status badge sits in a single 140-unit column, wide enough for the 132-unit
			// outer box.
			var g_Status = new Grid()
			{
				Margin = new Thickness(20, 0)
			};

			g_Status.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140, GridUnitType.Absolute) });


			// Placeholder text; the status checks below replace it in every branch.
			lbl_Status = new Label()
			{
				Text = "Not Started",
				BackgroundColor = Color.Transparent,
				TextColor = Color.Gray,
				Margin = new Thickness(0, 0),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 14
			};

			bv_Outer = new BoxView()
			{
				CornerRadius = 5,
				HeightRequest = 32,
				WidthRequest = 132,
				Color = Color.Gray,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0),
			};

			bv_Inner = new BoxView()
			{
				CornerRadius = 5,
				HeightRequest = 30,
				WidthRequest = 130,
				Color = Color.White,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(2, 0)
			};

			// Title goes in row 0 of the header panel.
			g_Panel.Children.Add(lbl_Title,0,0);

			// Added in this order into one cell, so the label is drawn over the inner box, which
			// is drawn over the outer box.
			g_Status.Children.Add(bv_Outer,0,0);
			g_Status.Children.Add(bv_Inner,0,0);
			g_Status.Children.Add(lbl_Status, 0, 0);

			// Status badge in row 1 of the header panel.
			g_Panel.Children.Add(g_Status, 0, 1);

			// Sign-off row columns: checkbox 50, Authorise label 90, gap 20, not-applicable
			// checkbox 50, not-applicable label taking the rest.
			var g_Sign = new Grid()
			{
				Margin = new Thickness(20, 12),
			};

			g_Sign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
			g_Sign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Absolute) });
			g_Sign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
			g_Sign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
			g_Sign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// Rounded bar spanning columns 0 and 1, drawn behind the checkbox and the Authorise
			// label.
			BoxView bv_Line = new BoxView()
			{
				Color = Color.FromHex("3F3D56"),
				CornerRadius = 5
			};

			// Spans from column 0 up to column 2 (not included), in row 0.
			g_Sign.Children.Add(bv_Line, 0, 2, 0, 1);

			// ClassId carries the assignment id; SelfAuthToggled strips marker suffixes from it
			// and ManagerAuthToggled matches it against cached rows.
			sw_SelfAuth = new Bravatec.Xamarin.Forms.Controls.Checkbox()
			{
				ClassId = aav.AuthorisationAssignId.ToString(),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 36,
				HeightRequest = 36,
				IsChecked = false
			};

			// Since the two view flags are opposites, only one handler is ever attached to the
			// checkbox.
			if (b_EmployeeView)
			{
				sw_SelfAuth.OnCheckChanged += SelfAuthToggled;
			} 
			else if (b_ManagerView)
			{
				sw_SelfAuth.OnCheckChanged += ManagerAuthToggled;
			}

			// Added without a position, so it lands in cell 0,0 under the checkbox, filling the
			// box behind it.
			g_Sign.Children.Add(new BoxView() { Color = Color.White, HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center });
			g_Sign.Children.Add(sw_SelfAuth);

			// The label uses white text to show on the bar and spans one column, column 1.
			g_Sign.Children.Add(new Label()
			{
				Text = "Authorise",
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 14
			}, 1, 0);


			// Any ShowNAOption value, including zero, shows the option; only null hides it.
			if (aav.ShowNAOption != null)
			{
				sw_NAAuth = new Bravatec.Xamarin.Forms.Controls.Checkbox()
				{
					ClassId = aav.AuthorisationAssignId.ToString(),
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 35,
					IsChecked = false
				};

				// Checked from the stored NA value; only NA equal to 1 counts as checked.
				sw_NAAuth.IsChecked = aav.NA == 1 ? true : false;

				// Attached after the starting value is set, so that value cannot reach NAToggled.
				sw_NAAuth.OnCheckChanged += NAToggled;

				g_Sign.Children.Add(sw_NAAuth, 3, 0);
				g_Sign.Children.Add(new Label()
				{
					Text = "Not Applicable",
					BackgroundColor = Color.Transparent,
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Start
				}, 4, 0);
			}

			// Done when both dates are present or not-applicable is ticked; Not Started when
			// neither date is present; any other case has exactly one date and becomes Awaiting
			// Manager.
			if ((aav.SelfAuthDate != null && aav.AuthorisedDate != null) || (sw_NAAuth != null && sw_NAAuth.IsChecked))
			{
				sw_SelfAuth.IsChecked = true;
				lbl_Status.Text = "Done";
				lbl_Status.TextColor = Color.FromHex("32B989");
				bv_Inner.Color = Color.FromHex("ADE3D0");
				bv_Outer.Color = Color.FromHex("32B989");
			}
			else if (aav.SelfAuthDate == null && aav.AuthorisedDate == null)
			{
				sw_SelfAuth.IsChecked = false;
				lbl_Status.Text = "Not Started";
				lbl_Status.TextColor = Color.FromHex("B5B5B5");
				bv_Inner.Color = Color.FromHex("FFFFFF");
				bv_Outer.Color = Color.FromHex("B5B5B5");
			}
			//  Check if employee sign off was done by us or assumed for an authorisation
			else
			{
				// With only SelfAuthDate set, the assignee sees the box ticked and the manager
				// sees it unticked, so the manager's tick is what records their authorisation.
				if (b_EmployeeView)
				{
					sw_SelfAuth.IsChecked = true;
				}
				else
				{
					sw_SelfAuth.IsChecked = false;
				}

				// The same waiting state is shown when only the manager's date is present.
				lbl_Status.Text = "Awaiting Manager";
				lbl_Status.TextColor = Color.FromHex("FF9508");
				bv_Inner.Color = Color.FromHex("FFDCAD");
				bv_Outer.Color = Color.FromHex("FF9508");
			}

			#region ADD IN RESOURCES IF NEEDED

			// Sign-off row goes in row 2 of the header panel.
			g_Panel.Children.Add(g_Sign, 0, 2);

			#region  Resources

			// The resources section is built only when the shared config has rows whose Parent_Id
			// is this authorisation.
			if (dm.l_MultiAuthResourceConfig.Where(c => c.Parent_Id == aav.AuthorisationId).Count() > 0)
			{
				g_Panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				g_Panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				// Thin separator placed at the bottom of row 2, under the sign-off row.
				g_Panel.Children.Add(new BoxView() { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Color = Color.FromHex("E5E5E5") }, 0, 2);
				g_Panel.Children.Add(new Label()
				{
					Text = "Resources",
					FontSize = 20,
					FontFamily = dm.Options.TextFamilyBold,
					Margin = new Thickness(10, 20),
					TextColor = Color.Black
				}, 0, 3);


				// A stack layout with zero spacing, so the dividers drawn at the top of each row
				// are what separates the rows.
				sl_Resources = new StackLayout()
				{
					Orientation = StackOrientation.Vertical,
					Spacing = 0
				};

				// Header row with a 50-unit Type column over the icons and a Name column over the
				// descriptions.
				var g_ResourceTableTitles = new Grid()
				{
					HeightRequest = 40
				};

				g_ResourceTableTitles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
				g_ResourceTableTitles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

				g_ResourceTableTitles.Children.Add(new Label()
				{
					Text = "Type",
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 12,
					TextColor = dm.Options.DarkGrey
				}, 0, 0);

				g_ResourceTableTitles.Children.Add(new Label()
				{
					Text = "Name",
					Margin = new Thickness(10, 0),
					FontSize = 12,
					TextColor = dm.Options.DarkGrey
				}, 1, 0);

				sl_Resources.Children.Add(g_ResourceTableTitles);

				// Resource list in row 4 of the header panel.
				g_Panel.Children.Add(sl_Resources, 0, 4);

				// Each config Value is parsed as an int resource id; a value that is not a number
				// throws here, inside the constructor.
				l_ResourceIds = dataManager.l_MultiAuthResourceConfig.Where(w => w.Parent_Id == aav.AuthorisationId)
					.Select(s => Int32.Parse(s.Value)).ToList();
				// The chain compares the number of fetched resources against this count to know
				// when to stop.
				i_Count = l_ResourceIds.Count;
				// Requests only the first id; GetResourcesCompleted asks for each next id until
				// all have been handled, then draws the rows.
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetResourceById",
						new List<Bravatec.Xamarin.Forms.Param>
						{
							new Bravatec.Xamarin.Forms.Param("ResourceId", l_ResourceIds.First())
						},
						GetResourcesCompleted
					);
			}
			else
			{
				// No linked resources means nothing to view, so the resources gate is open from
				// the start.
				b_AllResourcesViewed = true;
			}

			#endregion

			#endregion

			#region  Activity

			// Four auto rows: heading, activity list, comment entry and upload button.
			g_Panel2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Panel2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Panel2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Panel2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			// Added without a position, so the heading goes in row 0.
			g_Panel2.Children.Add(new Label()
			{
				Text = "Activity",
				FontSize = 20,
				FontFamily = dm.Options.TextFamilyBold,
				Margin = new Thickness(10, 20),
				TextColor = Color.Black
			});

			sl_Activity = new StackLayout() 
			{
				BackgroundColor = Color.Transparent, 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = 10	
			};		

			g_Panel2.Children.Add(sl_Activity, 0, 1);

			// Display actions that are related to the Authorisation
			if ((aav.AllowComments ?? 0) == 3 || ((aav.AllowComments ?? 0) == 1 && b_ManagerView) || ((aav.AllowComments ?? 0) == 2 && b_EmployeeView))
			{
				// Commenting depends on AllowComments: 3 shows the entry to everyone, 1 only to
				// managers, 2 only to the assignee, and null is read as 0, which hides it.
				var g_PostingComment = new Grid();
				g_PostingComment.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g_PostingComment.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

				// Comment text box in the wider star column, with the Post button in the 50-unit
				// column beside it.
				var e_PostComment = new Entry()
				{
					Placeholder = "Type Comment...",
					BackgroundColor = Color.White,
					PlaceholderColor = Color.Gray,
					TextColor = dataManager.Options.DarkText
				};


				g_PostingComment.Children.Add(e_PostComment, 0, 0);

				var b_Post = new Button()
				{
					Text = "Post",
					BackgroundColor = dataManager.Options.Primary,
					TextColor = Color.White,
					CornerRadius = 4
				};

				// The post action runs through a tap gesture on the button; blank or
				// whitespace-only text is never sent.
				b_Post.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() =>
					{
						if (!String.IsNullOrWhiteSpace(e_PostComment.Text))
						{
							// Posts with Archived 0 and the signed-in user as Amend_Id; the reply
							// goes to CreateCommentCompleted. The entry's text is left as it is.
							dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_AuthorisationAssign_Comment",
							new List<Bravatec.Xamarin.Forms.Param>
							{
							new Bravatec.Xamarin.Forms.Param("AuthorisationId", Authorisation.AuthorisationAssignId),
							new Bravatec.Xamarin.Forms.Param("Comment", e_PostComment.Text),
							new Bravatec.Xamarin.Forms.Param("Archived", 0),
							new Bravatec.Xamarin.Forms.Param("Amend_Id", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId)
							},
							CreateCommentCompleted
							);
						}
					})
				});


				g_PostingComment.Children.Add(b_Post, 1, 0);

				g_Panel2.Children.Add(g_PostingComment, 0, 2);
			}

			// The Upload Evidence button is shown only when this authorisation needs an upload.
			if (b_UploadResource)
			{
				var b_Upload = new Button()
				{
					Text = "Upload Evidence",
					TextColor = Color.White,
					BackgroundColor = dataManager.Options.Primary
				};
				g_Panel2.Children.Add(b_Upload, 0, 3);
				// Evidence counts as still needed only when no evidence link for this assignment
				// exists yet; it stays false when no upload is required.
				b_EvidenceStillNeeded = ParentPage.l_AuthEvidence.Where(t => t.Object_Id == aav.AuthorisationAssignId).Count() == 0;
				b_Upload.Clicked += (object sender, EventArgs e) => UploadEvidence();
            }

			// First draw of the activity list from the entries gathered above; DrawActivity sorts
			// them by date.
			DrawActivity();

			#endregion

			var sv_Scroll = new ScrollView()
			{
				Content = g_Main
			};

			// The page's content is a ScrollView around the root grid, so both panels scroll
			// together.
			Content = sv_Scroll;

			#endregion
		}
		#endregion

		#region  Upload Events
		/// <summary>
		/// Shows a notice, then a Camera or Gallery sheet. Cancel or dismissing the sheet matches
		/// no case, so nothing happens.
		/// </summary>
		private async void UploadEvidence()
		{
			await Application.Current.MainPage.DisplayAlert("Notice", "You can only upload images from the app", "OK");
			var action = await Application.Current.MainPage.DisplayActionSheet("Attach image", "Cancel", null, new string[] { "Camera", "Gallery" });
			switch (action)
			{
				case "Gallery":
					// Initialize is awaited before the capability flags are read.
					await CrossMedia.Current.Initialize();
					if (!CrossMedia.Current.IsPickPhotoSupported)
					{
						await Application.Current.MainPage.DisplayAlert("Notice", "Cannot access device gallery!", "Close");
						return;
					}

					// Medium size at quality 50; a cancelled pick returns null, which
					// AttachImageSelection ignores.
					MediaFile imageGallery = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Medium, CompressionQuality = 50 });
					AttachImageSelection(imageGallery);
					break;
				case "Camera":
					await CrossMedia.Current.Initialize();
					// Both a camera and photo-taking support are needed, or the method stops after
					// a notice.
					if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
					{
						await Application.Current.MainPage.DisplayAlert("Notice", "Cannot access device camera", "Close");
						return;
					}
					// When camera permission is missing, a rationale may be shown first, then
					// permission is requested and the status is read again from the request's
					// results.
					var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
					if (status != PermissionStatus.Granted)
					{
						if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
						{
							await Application.Current.MainPage.DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
						}
						var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
						status = results[Permission.Camera];
					}
					// Still not granted after the request, so the method stops after a notice.
					if (status != PermissionStatus.Granted)
					{
						await Application.Current.MainPage.DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
						return;
					}
					// The photo is saved in a "messages" directory and to the album, taken with
					// the rear camera at quality 50 and no cropping.
					MediaFile imageCamera = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
					{
						Directory = "messages",
						SaveToAlbum = true,
						DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
						CompressionQuality = 50
						, AllowCropping = false
					});
					AttachImageSelection(imageCamera);
					break;
			}
		}
#endregion
		#region  Gets
		/// <summary>
		/// One step of the resource fetch chain. Example with ids [5, 9, 12]: 5 returns one row,
		/// which is stored and its id removed, and 1 &lt; 3 so id 9 is requested; 9 returns no
		/// rows, so it is dropped and the count becomes 2; 12 returns a row, and with 2 stored out
		/// of 2 the rows are drawn.
		/// </summary>
		private void GetResourcesCompleted(IAsyncResult result)
		{
			try
			{
				List<Bravatec.Xamarin.Forms.Resources> l_RL = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result);
				// Exactly one row counts as found; zero or several rows are treated as not found.
				if (l_RL.Count == 1)
				{
					// A new Resources object is built field by field from the returned row.
					l_ResourcesConfig.Add(
						new Bravatec.Xamarin.Forms.Resources
						{
							Active = l_RL[0].Active,
							AmendDate = l_RL[0].AmendDate,
							MultiId = l_RL[0].MultiId,
							ResourceType = l_RL[0].ResourceType,
							FileName = l_RL[0].FileName,
							DefaultMedia = l_RL[0].DefaultMedia,
							ThumbnailResourceId = l_RL[0].ThumbnailResourceId,
							Description = l_RL[0].Description,
							Category = l_RL[0].Category,
							ResourceCategoryId = l_RL[0].ResourceCategoryId,
							DisplayOrder = l_RL[0].DisplayOrder,
							ReviewMonths = l_RL[0].ReviewMonths,
							ResourceId = l_RL[0].ResourceId,
						}
					);
					// IMPORTANT! Need to remove so next one can query the list and not cuase problem when more than one resource requested
					l_ResourceIds.Remove(Convert.ToInt32(l_RL[0].ResourceId));
				}
				else
				{
					// The id just requested was the first in the list, so dropping the head
					// removes that id, and lowering the count keeps the stop test reachable.
					l_ResourceIds.RemoveAt(0);
					i_Count--;
				}
				// Get next resource
				if (l_ResourcesConfig.Count < i_Count)
				{
					// Requests the next id left at the head of the list; this method runs again
					// with that reply.
					dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetResourceById",
							new List<Bravatec.Xamarin.Forms.Param>
							{
							new Bravatec.Xamarin.Forms.Param("ResourceId", l_ResourceIds.First())
							},
							GetResourcesCompleted
						);
				}
				else
				{
					// Drawing touches the layout, so it is queued on the main thread.
					Device.BeginInvokeOnMainThread(() => {
						DrawResources(l_ResourcesConfig);
					});
				}

			}
			catch (System.Exception ex)
			{
				// Failures anywhere in the step go to the shared fault handler, and the chain
				// stops there.
				dataManager.GenericFaultHandling(ex);
			}

		}
#endregion
		#region Functions
		/// <summary>
		/// Maps a lowercased resource type or file extension to the base name of an embedded SVG
		/// icon, for example "mp4" to icon_video; unknown or empty values get icon_pdf.
		/// </summary>
		private string ResourceIcon(string fileType)
		{
			string icon = "";
			switch (fileType)
			{
				// Images
				case "bmp":
				case "image":
				case "jpg":
				case "jpeg":
				case "png":
				case "gif":
					icon = "icon_img";
					break;
				case "audio":
				case "wma":
				case "mp3":
				case "wav":
					icon = "icon_audio";
					break;
				case "wmv":
				case "mp4":
					icon = "icon_video";
					break;
				case "ppt":
				case "pptx":
					icon = "icon_ppt";
					break;
				case "url":
					icon = "icon_link";
					break;
				default:
					icon = "icon_pdf";
					break;
				}

			return icon;
		}

		/// <summary>
		/// Draw all auths assigned to user
		/// </summary>
		private void DrawResources(List<Bravatec.Xamarin.Forms.Resources> l_List)
		{
			// Check if all resources viewed
			b_AllResourcesViewed = dataManager.l_ResourceIdsViewed.Where(t => Bravatec.Xamarin.Forms.CollectionExtentions.In(t.ResourceId, l_List.Select(s => (int)s.ResourceId).ToArray())).Count() == l_List.Count();

			// b_AllResourcesViewed was just set to true only when the number of viewed records
			// whose ids are among these resources equals the resource count. Rows are drawn in
			// ResourceId order.
			foreach (Bravatec.Xamarin.Forms.Resources r in l_List.OrderBy(o => o.ResourceId))
			{

				// A resource counts as viewed when the shared viewed list has any record with its
				// id.
				bool b_Viewed = dataManager.l_ResourceIdsViewed.Count(c => c.ResourceId == r.ResourceId) > 0;

				// ClassId holds the resource id so OpenBookshelfItem can find this row and tick it
				// after a view.
				var g_Res = new Grid()
				{
					BackgroundColor = Color.White,
					HeightRequest = 60,
					ClassId = r.ResourceId.ToString()
				};

				// Columns: 50-unit icon, description, 50-unit tick mark.
				g_Res.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				g_Res.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
				g_Res.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g_Res.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

				// The icon name comes from ResourceType, lowercased, which must not be null.
				g_Res.Children.Add(new SvgCachedImage()
				{
					Source = SvgImageSource.FromResource($"Bravatec.Xamarin.Shell.Images.{ResourceIcon(r.ResourceType.ToLower())}.svg"),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(5, 5),
					DownsampleToViewSize = true,
					HeightRequest = 25,
					WidthRequest = 25,
				});

				g_Res.Children.Add(new Label()
				{
					Text = r.Description,
					FontSize = 14,
					HorizontalOptions = LayoutOptions.Start,
					TextColor = dataManager.Options.DarkText,
					LineBreakMode = LineBreakMode.WordWrap,
					FontAttributes = FontAttributes.None,
					FontFamily = dataManager.Options.TextFamilyBold,
					VerticalOptions = LayoutOptions.Center
				}, 1, 0);

				// Viewed rows get a tick and keep the default background; unviewed rows get a
				// shaded background instead, which OpenBookshelfItem uses later to decide whether
				// to add a tick.
				if (b_Viewed)
				{
					g_Res.Children.Add(new CachedImageExtended()
					{
						Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Tick.png"),
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						Margin = new Thickness(5, 5),
						DownsampleToViewSize = true,
						HeightRequest = 15,
						WidthRequest = 15
					}, 2, 0);
				}
				else
				{
					g_Res.BackgroundColor = Color.FromHex("F5F5F5");
				}

				// Divider at the top of the row, spanning all three columns.
				g_Res.Children.Add(new BoxView() { Color = Color.FromHex("E5E5E5"), HeightRequest = 1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand }, 0, 3, 0, 1);

				// Tapping records the resource in r_ClickedResource and clears EvidenceType before
				// anything asynchronous starts, so the URL callback opens this resource.
				g_Res.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command((x) =>
					{
						EvidenceType = false;
						r_ClickedResource = r;
						if (r.FileName.ToLower().StartsWith("http://", StringComparison.Ordinal) || r.FileName.ToLower().StartsWith("https://", StringComparison.Ordinal))
						{
							OpenBookshelfItem(Convert.ToInt32(r.ResourceId), r.FileName, r.Description);
						}
						else
						{
							// The storage name is the resource id, an underscore and the file
							// name, for example "42_guide.pdf" in the "documents" container.
							dataManager.DataAccess.GetData("GetAzureStorageUrl",
							new List<Bravatec.Xamarin.Forms.Param> {
								new Bravatec.Xamarin.Forms.Param("Session", dataManager.SessionId),
								new Bravatec.Xamarin.Forms.Param("ContainerName", "documents"),
								new Bravatec.Xamarin.Forms.Param("FileName", Convert.ToInt32(r.ResourceId)+ "_" +r.FileName)
							},
							GetAzureStorageUrlCompleted);
						}
					})
				});

				((StackLayout)sl_Resources).Children.Add(g_Res);
			}
		}

		/// <summary>
		/// Fetches comments for this assignment, sending its id as a one-element list parameter.
		/// The reply adds one Comment entry per row to the activity list but does not redraw, so
		/// they appear on the next DrawActivity.
		/// </summary>
		private void GetComments()
		{
			#region Get Comments
			dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_AuthorisationAssign_Comment",
							new List<Bravatec.Xamarin.Forms.Param> {
								new Bravatec.Xamarin.Forms.Param("AuthorisationAssignIdList", "BigIdList", new []{ Authorisation.AuthorisationAssignId }, "Input")
							},
							CommentResult =>
							{
								// Replaces l_AuthComments with the comments in this reply.
								l_AuthComments = dataManager.DataAccess.GetDataSet<Bravatec.Xamarin.Forms.AuthorisationAssignComment>(CommentResult);

								foreach (Bravatec.Xamarin.Forms.AuthorisationAssignComment ac in l_AuthComments)
								{
									// Initials are the first characters of both names; the char
									// plus string gives a two-letter string, and empty names would
									// throw.
									l_AuthActivities.Add(new AuthActivity()
									{
										Type = EntryType.Comment,
										EntryContent = ac.Comment,
										EntryDate = ac.Create_Date,
										EntryHeading = ac.Firstname + " " + ac.Surname,
										EntryInitials = ac.Firstname[0] + ac.Surname[0].ToString(),
										BGColour = Color.White,
										HeaderColour = Color.Black
									}); ;
								}
							});
			#endregion
		}

		/// <summary>
		/// Draw information about the authorisation.
		/// Type = Activity Type, SubType = Authorisation Type or Comment Type, Content can = Comment, AuthStatus or Resource
		/// </summary>
		private void DrawActivity()
		{
			// Rebuilds the list from scratch so repeated calls never duplicate rows.
			sl_Activity.Children.Clear();

			// Sorting gives a new list, which replaces the field, so later additions go to the
			// sorted list.
			l_AuthActivities = l_AuthActivities.OrderBy(t => t.EntryDate).ToList();
			// Draw activity
			foreach (var Entry in l_AuthActivities)
			{
				#region  Draw Entries..
				// Each entry is a grid with a 50-unit avatar column, a star column for text and a
				// 60-unit date column, in two auto rows.
				var g = new Grid();

				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });

				g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


				// The background box spans all three columns and both rows, tinted by the entry's
				// colour.
				g.Children.Add(new BoxView()
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Color = Entry.BGColour,
					CornerRadius = 2
				}, 0, 3, 0, 2);
				// Date in the form "07 Mar", right-aligned in the top-right cell.
				g.Children.Add(new Label() { Text = Entry.EntryDate.ToString("dd MMM"), TextColor = Color.Gray, FontFamily = dataManager.Options.TextFamily, FontSize = 14, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(5, 0) }, 2, 3, 0, 1);

				// Entries whose Type equals default(EntryType) get no avatar circle or initials.
				if (Entry.Type != default(EntryType))
				{
					g.Children.Add(new BoxView()
					{
						BackgroundColor = Color.FromHex("C9005C"),
						CornerRadius = 20,
						Margin = 5,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center
					}, 0, 1, 0, 1);

					// Added without a position, so the initials land in cell 0,0 over the circle.
					g.Children.Add(new Label()
					{
						Text = Entry.EntryInitials,
						BackgroundColor = Color.Transparent,
						TextColor = Color.White,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalTextAlignment = TextAlignment.Center
					});

				}

				// Heading in the top row of the middle column, coloured by the entry's header
				// colour.
				g.Children.Add(new Label() { Text = Entry.EntryHeading, TextColor = Entry.HeaderColour, FontFamily = dataManager.Options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center }, 1, 2, 0, 1);
				// Comment text spans the middle and date columns in the second row.
				if (Entry.Type == EntryType.Comment)
				{
					g.Children.Add(new Label() { Text = Entry.EntryContent, TextColor = Color.Black, FontFamily = dataManager.Options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center }, 1, 3, 1, 2);
				}
				if (Entry.Type == EntryType.Evidence)
				{
					// Evidence card: 100 units tall, an 80-unit icon column and a name column.
					var g_Ev = new Grid()
					{
						BackgroundColor = Color.White,
						Margin = new Thickness(3)
					};

					g_Ev.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Absolute) });
					g_Ev.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
					g_Ev.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

					// Added without a position, so this box fills cell 0,0 behind the icon.
					g_Ev.Children.Add(new BoxView()
					{
						Color = Color.FromHex("F2F2F9"),
						Margin = 5,
						CornerRadius = 2
					});
					// The icon uses the text after the last dot; "MobileUpload.jpg" gives "jpg"
					// and icon_img. With no dot, LastIndexOf gives -1, plus one is 0, so the whole
					// text is used.
					g_Ev.Children.Add(new SvgCachedImage()
					{
						Source = SvgImageSource.FromResource($"Bravatec.Xamarin.Shell.Images.{ResourceIcon(Entry.EntryContent.Substring(Entry.EntryContent.LastIndexOf('.') + 1).ToLower())}.svg"),
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						Margin = new Thickness(5, 5),
						DownsampleToViewSize = true,
						HeightRequest = 25,
						WidthRequest = 25,
					});
					// File name at size 20 in the second column.
					g_Ev.Children.Add(new Label() { Text = Entry.EntryContent, TextColor = Color.Black, FontSize = 20, VerticalTextAlignment = TextAlignment.Center }, 1, 0);

					// Tapping looks the link up again by EvidenceId in the parent's list, marks
					// the request as evidence and asks storage for "{Link_Id}_{EntryContent}", for
					// example "311_MobileUpload.jpg". Nothing happens when the link is no longer
					// in the list.
					g_Ev.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							gl_Clicked = ParentPage.l_AuthEvidence.FirstOrDefault(t => t.Link_Id == Entry.EvidenceId);
							if (gl_Clicked != null)
							{
								EvidenceType = true;
								dataManager.DataAccess.GetData("GetAzureStorageUrl",
								new List<Bravatec.Xamarin.Forms.Param> {
									new Bravatec.Xamarin.Forms.Param("Session", dataManager.SessionId),
									new Bravatec.Xamarin.Forms.Param("ContainerName", "documents"),
									new Bravatec.Xamarin.Forms.Param("FileName", gl_Clicked.Link_Id + "_" + Entry.EntryContent)
								},
								GetAzureStorageUrlCompleted);
							}
						})
					});

					// The card fills the middle and date columns of the entry's second row.
					g.Children.Add(g_Ev, 1, 3, 1, 2);

				}


				// Added in the sorted order, so the oldest entry is at the top.
				sl_Activity.Children.Add(g);
				#endregion
			}
		}

		#region Resource Open
		/// <summary>
		/// Shared reply handler for both kinds of tap; it opens whichever item was tapped most
		/// recently, as chosen by EvidenceType.
		/// </summary>
		private void GetAzureStorageUrlCompleted(IAsyncResult result)
		{
			try
			{
				// The reply's Value is the URL used to open the file.
				string FileURI = dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;
				if (EvidenceType)
				{
					// Evidence opens through OpenItem, using the link's description as page title
					// and for its extension.
					OpenItem(Convert.ToInt32(gl_Clicked.Link_Id), FileURI, gl_Clicked.Link_Description);
				}
				else
				{
					// Resources go through OpenBookshelfItem, which also marks them viewed.
					OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), FileURI, r_ClickedResource.Description);
				}
			}
			catch (Exception ex)
			{
				dataManager.GenericFaultHandling(ex);
			}
		}
		/// <summary>
		/// for auth evidence
		/// </summary>
		private void OpenItem(int DocumentId, string Url, string Description)
		{
			// The extension includes the dot and is lowercased: "Scan.JPG" gives ".jpg"; a null
			// description or one without a dot gives "".
			string s_Extension = (Description ?? "").Contains(".") ? Description.Substring(Description.LastIndexOf('.')).ToLower() : "";
			// Only .png and .jpg open as an HTML page showing the image at full width.
			if (new string[] { ".png", ".jpg" }.Contains(s_Extension))
			{
				Device.BeginInvokeOnMainThread(() => {
					var ExternalPage = new ContentPage()
					{
						Title = Description,
						BackgroundColor = dataManager.Options.PageBackground,
					};
					var webview = new Bravatec.Xamarin.Forms.CustomWKWebView()
					{
						BackgroundColor = dataManager.Options.PageBackground
					};
					// The page is pushed before the web view gets its source and before it is set
					// as the page content.
					Navigation.PushAsync(ExternalPage);
					// The image source goes through HelperMethods.GetUrl before being placed in
					// the src attribute.
					var startHtml = "<html>" +
						"<head>" +
						"<style type=\"text/css\">" +
						" html,body {" +
						" margin:0;" +
						" padding:0;" +
						" background: " + "#FFFFFF" + ";" +
						" color: " + "#242424" + ";" +
						" font-size:13px;" +
						" font-family: Verdana, Geneva, sans-serif;" +
						" }" +
						"</style></head>" +
						"<body>" +
						"<div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url) + "\" /></div>" +
						"</body>" +
						"</html>";
					webview.Source = new global::Xamarin.Forms.HtmlWebViewSource()
					{
						Html = startHtml
					};
					ExternalPage.Content = webview;
				});
			}
			else
			if (Device.RuntimePlatform == Device.Android)
			{
				// On Android, anything other than .mov, .wmv or .mp4 is handed to the system to
				// open; those video types play in a pushed web view page.
				if (!new string[] { ".mov", ".wmv", ".mp4" }.Contains(s_Extension))
				{
					Device.OpenUri(new Uri(Url));
				}
				else
				{
					Device.BeginInvokeOnMainThread(() => {
						var ExternalPage = new ContentPage()
						{
							Title = Description,
							BackgroundColor = dataManager.Options.PageBackground,
						};
						var webview = new global::Xamarin.Forms.WebView()
						{
							BackgroundColor = dataManager.Options.PageBackground
						};
						ExternalPage.Content = webview;
						Navigation.PushAsync(ExternalPage);
						webview.Source =
							Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
					});
				}
			}
			else
			{
				// Other platforms show any non-image evidence in a plain web view page.
				Device.BeginInvokeOnMainThread(() => {
					var ExternalPage = new ContentPage()
					{
						Title = Description,
						BackgroundColor = dataManager.Options.PageBackground,
					};
					var webview = new global::Xamarin.Forms.WebView()
					{
						BackgroundColor = dataManager.Options.PageBackground
					};
					ExternalPage.Content = webview;
					Navigation.PushAsync(ExternalPage);
					webview.Source =
						Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
				});
			}
		}

		/// <summary>
		/// Marks the resource viewed on the server and in the local cache, opens it in a way chosen
		/// by type and platform, and then updates the page's gate and the resource row.
		/// </summary>
		private void OpenBookshelfItem(int ResourceId, string Url, string Description)
		{
			#region Mark the resource as viewed..
			// The viewed mark is recorded against the assignment's MultiUserId, not the signed-in
			// user's, and its reply goes to dataManager's handler.
			dataManager.DataAccess.CallProcedure(dataManager.SessionId, "MarkResourceViewed",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("MultiUserId", Authorisation.MultiUserId),
						new Bravatec.Xamarin.Forms.Param("ResourceId", ResourceId)
					},
					dataManager.MarkResourceViewedCompleted
				);
			// Check if all resources viewed
			if (dataManager.l_ResourceIdsViewed.Where(c => c.ResourceId == ResourceId).Count() == 0)
			{
				// Adds a local viewed record only when none exists for this id, so the gate check
				// can see the view before the server replies.
				dataManager.l_ResourceIdsViewed.Add(new Bravatec.Xamarin.Forms.GetMultiUserResourcesViewedResult
				{
					ResourceId = ResourceId
				});
			}

			#endregion

			// Only the exact type "Image" uses the HTML image page; any other spelling falls
			// through to the platform branches.
			if (r_ClickedResource.ResourceType == "Image")
			{
				Device.BeginInvokeOnMainThread(() => {
					var ResourcesPage = new ContentPage()
					{
						Title = Description,
						BackgroundColor = dataManager.Options.PageBackground
					};
					var webview = new Bravatec.Xamarin.Forms.CustomWKWebView()
					{
						BackgroundColor = dataManager.Options.PageBackground
					};
					// Pushed before the web view's HTML source and the page content are set.
					Navigation.PushAsync(ResourcesPage);
					var startHtml = "<html>" +
						"<head>" +
						"<style type=\"text/css\">" +
						" html,body {" +
						" margin:0;" +
						" padding:0;" +
						" background: " + "#FFFFFF" + ";" +
						" color: " + "#242424" + ";" +
						" font-size:13px;" +
						" font-family: Verdana, Geneva, sans-serif;" +
						" }" +
						"</style></head>" +
						"<body>" +
						"<div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url) + "\" /></div>" +
						"</body>" +
						"</html>";
					webview.Source = new global::Xamarin.Forms.HtmlWebViewSource()
					{
						Html = startHtml
					};
					ResourcesPage.Content = webview;
				});
			}
			else
			if (Device.RuntimePlatform == Device.Android)
			{
				// On Android, non-video resources open by file type: PDFs go through the device
				// service, other files open with the system.
				if (r_ClickedResource.ResourceType != "Video")
				{
					if(FileTypeExtentions.GetFileType(Url) == FileType.Pdf)
					{
						Bravatec.Xamarin.Forms.IDevice device = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>();
						if (device != null)
						{
							// On older Android API levels the PDF is handed to the device's
							// document intent, but only once storage permission is granted;
							// without it the user is asked to grant it in Settings.
							if (device.OldAPILevel())
							{
								try
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										// Storage permission is only checked here, not requested.
										var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
										if (status != PermissionStatus.Granted)
										{
											await DisplayAlert("Allow Access", "Go to Settings and allow access to Storage permission in order to download files", "OK");
										}
										else
										{
											// IntentHandler receives the download progress and the
											// file for later clean-up.
											DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>().IntentDocument(ResourceId, Url, IntentHandler, r_ClickedResource.ResourceType);
										}
									});

								}
								catch { }
							}
							else
							{
								// Newer levels open the link in a new page after encoding
								// non-ASCII characters and turning spaces into %20, so "my
								// file.pdf" becomes "my%20file.pdf".
								Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(Bravatec.Xamarin.Forms.StringExtentions.EncodeNonAsciiCharacters(Url).Replace(" ", "%20"));
							}
						}
						else
						{
							// No device service is registered, so the URL goes to the system.
							Device.OpenUri(new Uri(Url));
						}
					}
					else
					{
						Device.OpenUri(new Uri(Url));
					}
				}
				else
				{
					// Android videos play in a pushed web view page.
					Device.BeginInvokeOnMainThread(() => {
						var ResourcesPage = new ContentPage()
						{
							Title = Description,
							BackgroundColor = dataManager.Options.PageBackground
						};
						var webview = new global::Xamarin.Forms.WebView()
						{
							BackgroundColor = dataManager.Options.PageBackground
						};
						Navigation.PushAsync(ResourcesPage);
						webview.Source =
							Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
						ResourcesPage.Content = webview;
					});
				}
			}
			else
			{
				// Non-Android platforms: Android has already taken the branch above, so this
				// platform test passes only on iOS, which gets a web view page.
				Device.BeginInvokeOnMainThread(() => {
					var ResourcesPage = new ContentPage()
					{
						Title = Description,
						BackgroundColor = dataManager.Options.PageBackground
					};
					global::Xamarin.Forms.WebView webview;
					if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
					{
						webview = new global::Xamarin.Forms.WebView()
						{
							BackgroundColor = dataManager.Options.PageBackground
						};
						ResourcesPage.Content = webview;
						Navigation.PushAsync(ResourcesPage);

						webview.Source =
							Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
					}
					else
					{

						// Other platforms pass the URL and resource type to the DownloadPDFFile
						// service and push a page showing a running activity indicator.
						var startHtml = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(Url);
						DependencyService.Get<Bravatec.Xamarin.Forms.DownloadPDFFile>().RunThis(startHtml, r_ClickedResource.ResourceType);
						ResourcesPage.Content = new ActivityIndicator() { Color = dataManager.Options.ActivityIndicatorColor, IsEnabled = true, IsRunning = true };
						Navigation.PushAsync(ResourcesPage);

					}
				});
			}

			// Runs after any branch: recomputes the resources gate from the fetched resources and
			// ticks the tapped resource's row.
			Device.BeginInvokeOnMainThread(() => {
				b_AllResourcesViewed = dataManager.l_ResourceIdsViewed.Where(t => Bravatec.Xamarin.Forms.CollectionExtentions.In(t.ResourceId, l_ResourcesConfig.Select(s => (int)s.ResourceId).ToArray())).Count() == l_ResourcesConfig.Count();

				// The row is found by ClassId equal to the tapped resource id; the header row has
				// no ClassId and is never matched.
				Grid g = (Grid)((StackLayout)sl_Resources).Children.FirstOrDefault(t => t is Grid && ((Grid)t).ClassId == r_ClickedResource.ResourceId.ToString());
				if (g != null)
				{
					// Only rows still shaded as unviewed change, so viewing a resource again adds
					// no extra tick.
					if (g.BackgroundColor != Color.White)
					{
						g.BackgroundColor = Color.White;
						g.Children.Add(new CachedImageExtended()
						{
							Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Tick.png"),
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							Margin = new Thickness(5, 5),
							DownsampleToViewSize = true,
							HeightRequest = 15,
							WidthRequest = 15
						}, 2, 0);
					}
				}

			});
		}

		/// <summary>
		/// Reads the reply to a viewed mark; a failure is logged through
		/// DataManager.LogExceptionToAppCenter on a background task instead of the generic fault
		/// handler.
		/// </summary>
		public void MarkResourceViewedCompleted(IAsyncResult result)
		{
			try
			{
				dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
			}
			catch (Exception ex)
			{
				Task.Run(async () =>
				{
					await DataManager.LogExceptionToAppCenter(ex);
				});
			}
		}

		#endregion
		#endregion



		#region  Toggle Status

		/// <summary>
		/// Marks or unmarks the assignment as not applicable on the server. The reply goes to
		/// SelfAuthorisationCompleted so the badge is recoloured, and the cached row in
		/// l_UserAssigns is updated so other pages see the change.
		/// </summary>
		private void NAToggled(object sender, EventArgs e)
		{
			Bravatec.Xamarin.Forms.Controls.Checkbox sw = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;
			Grid g = (Grid)((Element)sw).Parent;

			// Turn off normal authorise when clicked
			if (sw.IsChecked)
			{
				// Ticking not-applicable clears the authorise checkbox; unticking it leaves
				// authorise as it is.
				sw_SelfAuth.IsChecked = false;
			}

			if (sw.IsChecked)
			{
				// Both calls send the signed-in user's id and the assignment id.
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "MarkAuthorisationAsNA",
						new List<Bravatec.Xamarin.Forms.Param> {
							new Bravatec.Xamarin.Forms.Param("MultiUserId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId),
							new Bravatec.Xamarin.Forms.Param("AuthorisationAssignId", Authorisation.AuthorisationAssignId)
						},
						SelfAuthorisationCompleted
					);
			}
			else
			{
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "UnMarkAuthorisationAsNA",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("MultiUserId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId),
						new Bravatec.Xamarin.Forms.Param("AuthorisationAssignId", Authorisation.AuthorisationAssignId)
					},
					SelfAuthorisationCompleted
				);
			}

			// Add NA so when we come back we already know..
			Bravatec.Xamarin.Forms.AuthorisationsAssign_View aa_Toggled = dataManager.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId == Authorisation.AuthorisationAssignId);
			// Check if auth previously there
			if (aa_Toggled != null)
			{
				// Set to null as clearly auth that is marked NA does not need sign off
				if (sw.IsChecked)
				{
					// A row marked not-applicable loses its self-authorisation date; unmarking
					// does not bring it back.
					aa_Toggled.SelfAuthDate = null;
				}


				if (sw.IsChecked)
				{
					// NA is stored as 1 or 0 to match the check used when the page is built.
					aa_Toggled.NA = 1;
				}
				else
				{
					aa_Toggled.NA = 0;
				}
			}
		}

		/// <summary>
		/// Handles the assignee's tick or untick on the main thread, since it awaits alerts. Gates
		/// are checked first, then dependencies; only then is the server called and the local state
		/// and activity list updated, and finally a final sign-off row in the same group may be
		/// unlocked or locked.
		/// </summary>
		private void SelfAuthToggled(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// The sender is the authorise checkbox whose change raised the event.
				Bravatec.Xamarin.Forms.Controls.Checkbox sw = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;
				Grid g = (Grid)((Element)sw).Parent;

				// Display message if attempting to authorise before or when related resources not watched
				if ((((Element)sw).ClassId != null && (((Element)sw).ClassId.Contains("FinalSignOffNotMet") || !b_AllResourcesViewed)) || b_EvidenceStillNeeded)
				{
					// Only one alert is shown, in this order of priority: final sign-off not met,
					// resources not viewed, evidence still needed.
					if (((Element)sw).ClassId.Contains("FinalSignOffNotMet"))
					{
						await Application.Current.MainPage.DisplayAlert("Final Sign Off", "Other authorisations need to be checked prior to final sign off", "OK");
					}
					else if (!b_AllResourcesViewed)
					{
						await Application.Current.MainPage.DisplayAlert("View Resources", "Linked resources need to be viewed prior to sign off", "OK");
					}
					else if(b_EvidenceStillNeeded)
					{
						await Application.Current.MainPage.DisplayAlert("Upload Evidence", "Evidence must be uploaded prior to sign off", "OK");
					}

					// The handler is detached while the tick is undone so the reset does not run
					// this method again.
					sw.OnCheckChanged -= SelfAuthToggled;
					sw.IsChecked = false;

					// turn back on events
					Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
					{
						// Returning false makes the timer run once, reattaching the handler 500 ms
						// later.
						sw.OnCheckChanged += SelfAuthToggled;
						return false;
					});

					return;
				}

				((VisualElement)sw).IsEnabled = false;

				// Strips both marker suffixes to leave the plain assignment id, so
				// "1234FinalSignOffNotMet" gives "1234".
				string s_ClassId = ((Element)sw).ClassId.Replace("FinalSignOffNotMet", "").Replace("ViewResourceNotMet", "");
				// Check if dependent on other sections completed before allowing to tick
				if (l_DependencyItems != null && l_DependencyItems.Count > 0)
				{
					// The pathway item for this assignment is looked up directly first; if none is
					// found, the item for its authorisation group is used instead.
					Bravatec.Xamarin.Forms.PathwayItem pi_Dep = dataManager.l_PathwayItems.FirstOrDefault(f => f.Action == "Authorisations" && f.Action_Data == s_ClassId);
					// Its not an authorisatio that the item is dependent on
					if (pi_Dep == null)
					{
						// Finds the cached row for this id to learn its group.
						Bravatec.Xamarin.Forms.AuthorisationsAssign_View aa_DependGroup = dataManager.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId.ToString() == s_ClassId);
						pi_Dep = dataManager.l_PathwayItems.FirstOrDefault(f => f.Action == "AuthorisationGroups" && f.Action_Data == aa_DependGroup.AuthorisationGroupId.ToString());
					}

					// Dependencies that belong to the pathway item found above, or none if no item
					// was found.
					List<Bravatec.Xamarin.Forms.Generic_Dependency> l_DependentOnItems = l_DependencyItems.Where(w => w.Object_Id == pi_Dep?.Id).ToList();
					// Only dependencies with configuration table id 88 can lock the tick, and the
					// item checked is the first dependency in l_DependentOnItems.
					if (l_DependentOnItems.Where(c => c.Dependency_Generic_Configuration_Table_Id == 88).Count() > 0)
					{
						// Locked when that pathway item exists and is not yet complete.
						Bravatec.Xamarin.Forms.PathwayItem pi_Item = dataManager.l_PathwayItems.FirstOrDefault(f => f.Id == l_DependentOnItems[0].Dependency_Value && f.ItemComplete == false);
						if (pi_Item != null)
						{
							sw.OnCheckChanged -= SelfAuthToggled;
							sw.IsChecked = false;
							((VisualElement)sw).IsEnabled = true;

							// The alert is not awaited, so the timer below is set up at once.
							Application.Current.MainPage.DisplayAlert("Locked", "This section is dependent on you completing the " + pi_Item.Description + " section", "OK");

							// turn back on events
							Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
							{
								sw.OnCheckChanged += SelfAuthToggled;
								return false;
							});

							return;
						}
					}
				}

				((VisualElement)sw).IsEnabled = true;

				// Ticking authorise clears not-applicable, the mirror of NAToggled.
				if (sw_NAAuth != null && sw.IsChecked)
				{
					sw_NAAuth.IsChecked = false;
				}

				// Stays null, so the row's EmployeeComments below is set to null on every toggle.
				string g_Comments = null;

				if (sw.IsChecked)
				{
					// Both calls send the signed-in user's id and the assignment id, and the reply
					// recolours the badge.
					dataManager.DataAccess.CallProcedure(dataManager.SessionId, "SelfAuthorisation",
						new List<Bravatec.Xamarin.Forms.Param> {
							new Bravatec.Xamarin.Forms.Param("MultiUserId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId),
							new Bravatec.Xamarin.Forms.Param("AuthorisationAssignId", Authorisation.AuthorisationAssignId)
						},
						SelfAuthorisationCompleted
					);
				}
				else
				{
					dataManager.DataAccess.CallProcedure(dataManager.SessionId, "CancelSelfAuthorisation",
						new List<Bravatec.Xamarin.Forms.Param> {
							new Bravatec.Xamarin.Forms.Param("MultiUserId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId),
							new Bravatec.Xamarin.Forms.Param("AuthorisationAssignId", Authorisation.AuthorisationAssignId)
						},
						SelfAuthorisationCompleted
					);
				}

				// Updates the caller's row and the activity list right away, without waiting for
				// the server.
				Bravatec.Xamarin.Forms.AuthorisationsAssign_View aa_Existing = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationAssignId == Authorisation.AuthorisationAssignId);
				// Check if auth previously there
				if (aa_Existing != null)
				{
					if (sw.IsChecked)
					{
						// Uses local time; the new activity entry takes the same value as its
						// date.
						aa_Existing.SelfAuthDate = DateTime.Now;

						l_AuthActivities.Add(new AuthActivity()
						{
							EntryDate = (DateTime)aa_Existing.SelfAuthDate,
							Type = EntryType.Authorisation,
							EntryContent = aa_Existing.MultiUserId.ToString(),
							BGColour = Color.FromHex("FFDCAD"),
							HeaderColour = Color.FromHex("FF9508"),
							EntryHeading = aa_Existing.Firstname + " " + aa_Existing.Surname + " marked as authorised",
							EntryInitials = aa_Existing.Firstname[0].ToString() + aa_Existing.Surname[0].ToString()
						});
					}
					else
					{
						// Removes the first self-authorisation entry for the assignee's id; if
						// none exists, act is null and Remove does nothing.
						AuthActivity act = l_AuthActivities.FirstOrDefault(t => t.Type == EntryType.Authorisation && t.EntryContent == aa_Existing.MultiUserId.ToString());
						l_AuthActivities.Remove(act);
						aa_Existing.SelfAuthDate = null;
					}
					aa_Existing.EmployeeComments = g_Comments;
					if (sw.IsChecked)
					{
						// Ticking clears the cached NA value to null, not 0.
						aa_Existing.NA = null;
					}
				}

				// DRAW ACTIVITY AGAIN
				DrawActivity();

				// The group's final sign-off row is the row in the same group with AllowComments
				// 99.
				Bravatec.Xamarin.Forms.AuthorisationsAssign_View aa_FinalSignOff = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationGroupId == Authorisation.AuthorisationGroupId && f.AllowComments == 99);

				// Check if this needs a final sign off and if this authorisation was done finally, unlock the final sign off..
				if (aa_FinalSignOff != null)
				{
					// Leaves early if any other row in the group, not counting this one or a final
					// sign-off row, has no self-authorisation date. Example: group rows A
					// (signed), B (this one) and F (final): ticking B passes the loop and unlocks
					// F.
					foreach (Bravatec.Xamarin.Forms.AuthorisationsAssign_View row in l_DrawnAuthorisationsList.Where(w => w.AuthorisationGroupId == aa_FinalSignOff.AuthorisationGroupId))
					{
						if (s_ClassId != row.AuthorisationAssignId.ToString() && row.SelfAuthDate == null)
						{
							if (row.AllowComments == null || row.AllowComments.Value != 99)
							{
								return;
							}
						}
					}

					// Takes the last Grid child of the sign-off row's parent, but only when that
					// parent is a StackLayout; otherwise nothing is changed.
					Grid gr_Col = (Grid)(((Element)g).Parent as StackLayout)?.Children.LastOrDefault(l => l is Grid);
					if (gr_Col != null)
					{
						// The final sign-off checkbox is the one whose ClassId contains the final
						// row's assignment id.
						Bravatec.Xamarin.Forms.Controls.Checkbox sw_FinalSignOff = (Bravatec.Xamarin.Forms.Controls.Checkbox)gr_Col.Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.Controls.Checkbox && ((Element)f).ClassId.Contains(aa_FinalSignOff.AuthorisationAssignId.ToString()));
						if (sw_FinalSignOff != null)
						{
							// A tick removes the marker so SelfAuthToggled will accept the final
							// sign-off; an untick adds the marker back and clears that checkbox.
							if (sw.IsChecked)
							{
								((Element)sw_FinalSignOff).ClassId = ((Element)sw_FinalSignOff).ClassId.Replace("FinalSignOffNotMet", ""); ;
							}
							else
							{
								((Element)sw_FinalSignOff).ClassId += "FinalSignOffNotMet";
								sw_FinalSignOff.IsChecked = false;
							}
						}
					}
				}

			});
		}

		/// <summary>
		/// Reply handler for self-authorisation and not-applicable calls. The badge is set from the
		/// checkbox states when the reply arrives: an assignee's tick gives Awaiting Manager, an
		/// untick gives Not Started, and a ticked not-applicable gives Done.
		/// </summary>
		private void SelfAuthorisationCompleted(IAsyncResult result)
		{
			try
			{
				// Reading the reply comes first, so a failed call skips the recolour and goes to
				// the fault handler.
				Bravatec.Xamarin.Forms.StringResult sr = dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
				Device.BeginInvokeOnMainThread(() =>
				{
					// Done when a manager has ticked or not-applicable is ticked; a manager's
					// untick falls through to Awaiting Manager.
					if ((sw_SelfAuth.IsChecked && b_ManagerView) || (sw_NAAuth != null && sw_NAAuth.IsChecked))
					{
						lbl_Status.Text = "Done";
						lbl_Status.TextColor = Color.FromHex("32B989");
						bv_Inner.Color = Color.FromHex("ADE3D0");
						bv_Outer.Color = Color.FromHex("32B989");
					}
					else if (!sw_SelfAuth.IsChecked && b_EmployeeView)
					{
						lbl_Status.Text = "Not Started";
						lbl_Status.TextColor = Color.FromHex("B5B5B5");
						bv_Inner.Color = Color.FromHex("FFFFFF");
						bv_Outer.Color = Color.FromHex("B5B5B5");
					}
					else
					{
						lbl_Status.Text = "Awaiting Manager";
						lbl_Status.TextColor = Color.FromHex("FF9508");
						bv_Inner.Color = Color.FromHex("FFDCAD");
						bv_Outer.Color = Color.FromHex("FF9508");
					}

				});
			}
			catch (Exception ex)
			{
				dataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Handles a manager's tick or untick: sends the manager authorisation or its cancel,
		/// updates the cached row in l_DescendantAssigns and the activity list, then redraws. The
		/// badge is not recoloured on this path.
		/// </summary>
		private void ManagerAuthToggled(object sender, EventArgs e)
		{
			Bravatec.Xamarin.Forms.Controls.Checkbox sw = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;
			// The sign-off row that holds the checkbox; the comment lookup below searches its
			// children.
			Grid g = (Grid)((Element)sw).Parent;

			// get authorisation to check if comments need to be saved...
			Bravatec.Xamarin.Forms.AuthorisationsAssign_View aa_Toggled = dataManager.l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == ((Element)sw).ClassId);
			string s_Comments = null;
			if (aa_Toggled.AllowComments != null)
			{
				// Comments are only looked for when AllowComments is 1 or 3; any failure in the
				// lookup leaves s_Comments null.
				if (new int[] { 1, 3 }.Contains((int)aa_Toggled.AllowComments))
				{
					try
					{
						// Reads the text of an EditorAutoHeight with the same ClassId, inside the
						// first StackLayoutExtended child of the sign-off row.
						s_Comments = ((Bravatec.Xamarin.Forms.EditorAutoHeight)((Bravatec.Xamarin.Forms.StackLayoutExtended)g.Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.StackLayoutExtended)).Children.FirstOrDefault(f => f is Bravatec.Xamarin.Forms.EditorAutoHeight && ((Element)f).ClassId == ((Element)sw).ClassId)).Text;
					}
					catch { }
				}
			}

			if (sw.IsChecked)
			{
				// Both calls send the assignment id and the signed-in user as manager.
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "ManagerAuthorisation",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
						new Bravatec.Xamarin.Forms.Param("ManagerMultiUserId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId)
					},
					ManagerAuthorisationCompleted
				);
			}
			else
			{
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "CancelManagerAuthorisation",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
						new Bravatec.Xamarin.Forms.Param("ManagerMultiUserId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId)
					},
					ManagerAuthorisationCompleted
				);
			}

			// Matches the same key as aa_Toggled, so the row is found whenever Single above
			// succeeded.
			Bravatec.Xamarin.Forms.AuthorisationsAssign_View aa_Existing = dataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);
			// Check if auth previously there
			if (aa_Existing != null)
			{
				if (sw.IsChecked)
				{
					// The authoriser fields are filled from the signed-in user so the activity
					// heading can show their name.
					aa_Existing.AuthorisedDate = DateTime.Now;
					aa_Existing.AuthorisedById = ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId;

					aa_Existing.AuthoriserFirstname = ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).Firstname;
					aa_Existing.AuthoriserSurname = ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).Surname;

					// EntryContent holds ManagerMultiUserId, the same key used to remove the entry
					// on untick.
					l_AuthActivities.Add(new AuthActivity()
					{
						EntryDate = (DateTime)aa_Existing.AuthorisedDate,
						Type = EntryType.Authorisation,
						EntryContent = aa_Existing.ManagerMultiUserId.ToString(),
						BGColour = Color.FromHex("ADE3D0"),
						HeaderColour = Color.FromHex("32B989"),
						EntryHeading = aa_Existing.AuthoriserFirstname + " " + aa_Existing.AuthoriserSurname + " marked as authorised",
						EntryInitials = aa_Existing.AuthoriserFirstname[0].ToString() + aa_Existing.AuthoriserSurname[0].ToString()
					});
				}
				else
				{
					// Removes the first authorisation entry with that manager id and clears all
					// four authoriser fields.
					AuthActivity act = l_AuthActivities.FirstOrDefault(t => t.Type == EntryType.Authorisation && t.EntryContent == aa_Existing.ManagerMultiUserId.ToString());
					l_AuthActivities.Remove(act);
					aa_Existing.AuthorisedDate = null;
					aa_Existing.AuthorisedById = null;
					aa_Existing.AuthoriserFirstname = null;
					aa_Existing.AuthoriserSurname = null;
				}
			}

			// DRAW ACTIVITY AGAIN
			DrawActivity();
		}

		/// <summary>
		/// Reads the manager call's reply only to pass failures to the generic fault handler.
		/// </summary>
		private void ManagerAuthorisationCompleted(IAsyncResult result)
		{
			try
			{
				Bravatec.Xamarin.Forms.StringResult sr = dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
			}
			catch (Exception ex)
			{
				dataManager.GenericFaultHandling(ex);
			}
		}
		#endregion
		#region open & download

		/// <summary>
		/// Reads a string reply and passes failures to the generic fault handler.
		/// </summary>
		private void GetStringResult(IAsyncResult result)
		{
			try
			{
				Bravatec.Xamarin.Forms.StringResult sr = dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
			}
			catch (Exception ex)
			{
				dataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Download callback for the document intent. It ignores null arguments and downloads still
		/// in progress, deletes the file of a failed download without awaiting, and queues the file
		/// of both finished and failed downloads.
		/// </summary>
		private void IntentHandler(Bravatec.Xamarin.Forms.DownloadEventArgs downloadArgs)
		{
			// Since && binds tighter than ||, this returns when the arguments are null or when the
			// download is neither complete nor failed.
			if (downloadArgs == null || !downloadArgs.Complete && downloadArgs.Exception == null)
			{
				return;
			}

			if (downloadArgs.Exception != null)
			{
				downloadArgs.File.DeleteAsync();
			}

			// The queued file is kept here for clean-up.
			_filesToRemoveOnAppearing.Add(downloadArgs.File);
		}
		#endregion

		#region File Uploads

		/// <summary>
		/// Turns a picked or captured image into a queued upload and starts the registration; a
		/// null file means the user cancelled.
		/// </summary>
		private void AttachImageSelection(MediaFile mediaFile)
		{

			if (mediaFile == null)
			{
				return;
			}

			// The upload list is created on first use.
			if (fileUploads == null)
			{
				fileUploads = new List<FileUpload>();
			}

			using (var ms = new MemoryStream())
			{
				// The whole image is copied into memory before the media file is disposed.
				mediaFile.GetStream().CopyTo(ms);
				// Named "MobileUpload", with the extension taken from the file path and "jpg" as
				// the default.
				var fileUpload = new FileUpload
				{
					FileExtention = Bravatec.Xamarin.Forms.StringExtentions.FileExtention(mediaFile.Path, "jpg"),
					BytesToUpload = ms.ToArray().ToList(),
					CurrentChunk = 0,
					FileName = "MobileUpload"
				};
				// A second copy of the bytes goes into l_BytesToUpload, which the chunk loop
				// drains; the upload's own BytesToUpload list is left as it is.
				l_BytesToUpload = ms.ToArray().ToList();

				fileUploads.Add(fileUpload);

				isUploading = false;

				mediaFile.Dispose();
				// Starts the chain: register document, link it, send chunks, end upload.
				InsertDocument();
			}
		}

		/// <summary>
		/// Picks the first queued upload whose BytesToUpload still holds bytes and registers it as
		/// a document; with none, nothing starts.
		/// </summary>
		private void InsertDocument()
		{
			_currentFileUpload = fileUploads.FirstOrDefault(d => d.BytesToUpload != null && d.BytesToUpload.Count > 0);
			if (_currentFileUpload == null)
			{
				return;
			}
			isUploading = true;

			// Registers the file as type "EvidenceUpload" named like "MobileUpload.jpg", with the
			// signed-in user as owner and creator.
			dataManager.DataAccess.CallProcedure(dataManager.SessionId, "InsertDocument",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("MultiUserId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId),
						new Bravatec.Xamarin.Forms.Param("DocumentType", "EvidenceUpload"),
						new Bravatec.Xamarin.Forms.Param("FileName", _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention),
						new Bravatec.Xamarin.Forms.Param("CreateId", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId),
                        // flag mobile uploads
                        new Bravatec.Xamarin.Forms.Param("ItemId", 0),
						new Bravatec.Xamarin.Forms.Param("Active", 1)
					},
					InsertDocumentCompleted
				);
		}

		/// <summary>
		/// Takes the new document id, links the document to this assignment, and starts sending
		/// chunks once the link call returns ids.
		/// </summary>
		private void InsertDocumentCompleted(IAsyncResult result)
		{
			try
			{
				// Kept in the field because EndDocumentUploadCompleted needs the same new id
				// later.
				documentId = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.NewIdObj>(result);
				// An empty or null reply stops the chain with no message.
				if (documentId == null || documentId.Count == 0)
				{
					return;
				}

				// The new id becomes the upload id for every chunk and for the end call.
				_currentFileUpload.UploadId = documentId[0].NewId;

				// Creates the link between the assignment and the new document, using the same
				// fixed table and key ids that EndDocumentUploadCompleted records locally.
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_Link",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("Object_Id", Authorisation.AuthorisationAssignId),
						new Bravatec.Xamarin.Forms.Param("Object_Generic_Configuration_Table_Id", 76),
						new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id", 454),
						new Bravatec.Xamarin.Forms.Param("Link_Id", _currentFileUpload.UploadId),
						new Bravatec.Xamarin.Forms.Param("Link_Generic_Configuration_Table_Id", 74),
						new Bravatec.Xamarin.Forms.Param("Amend_Id", ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId),
						new Bravatec.Xamarin.Forms.Param("Id", null)
					},
					(ar) =>
					{
						// Any returned id counts as success; an empty reply shows a retry alert
						// and sends no bytes.
						List<Bravatec.Xamarin.Forms.IdObj> ids = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.IdObj>(ar);
						if (ids != null && ids.Count > 0)
						{
							UploadNextChunk();
						}
						else
						{
							DisplayAlert("Oops", "Something went wrong. Please try again", "OK");
						}
					}
				);
			}
			catch(Exception ex)
			{
				dataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Sends the next chunk from the front of the byte queue, or ends the upload once the queue
		/// is empty. Each chunk's reply calls this method again through UploadFilePartCompleted.
		/// </summary>
		private void UploadNextChunk()
		{
			if (l_BytesToUpload.Count > 0)
			{
				// Takes up to 46080 bytes; the last chunk may be shorter.
				var chunk = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();
				// Removes exactly as many bytes as were taken, so no byte is sent twice.
				l_BytesToUpload.RemoveRange(0, chunk.Length);

				i_CurrentChunkNo++;

				// Each part carries the upload id, the extension, the "documents" container, its
				// chunk number and the bytes as base64 text.
				dataManager.DataAccess.GetData("UploadFilePart",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("Session", dataManager.SessionId),
						new Bravatec.Xamarin.Forms.Param("Id", _currentFileUpload.UploadId),
						new Bravatec.Xamarin.Forms.Param("Extension", _currentFileUpload.FileExtention),
						new Bravatec.Xamarin.Forms.Param("Container", "documents"),
						new Bravatec.Xamarin.Forms.Param("ChunkNo", i_CurrentChunkNo),
						new Bravatec.Xamarin.Forms.Param("BytesBase64String", Convert.ToBase64String(chunk))
					},
					UploadFilePartCompleted);
			}
			else
			{
				// With no bytes left, the server is told the upload is complete for this id and
				// extension.
				dataManager.DataAccess.GetData("EndDocumentUpload",
					new List<Bravatec.Xamarin.Forms.Param> {
						new Bravatec.Xamarin.Forms.Param("Session", dataManager.SessionId),
						new Bravatec.Xamarin.Forms.Param("Id", _currentFileUpload.UploadId),
						new Bravatec.Xamarin.Forms.Param("FileExtension", _currentFileUpload.FileExtention)
					},
					EndDocumentUploadCompleted
				);
			}
		}



		/// <summary>
		/// After the end call, a non-blank reply adds the evidence to the parent's list and to the
		/// activity feed; the main-thread block then confirms, hides the overlay, redraws and
		/// clears the evidence gate.
		/// </summary>
		private void EndDocumentUploadCompleted(IAsyncResult result)
		{
			try
			{
				string s_Success = dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;
				if (!String.IsNullOrWhiteSpace(s_Success))
				{
					// The local link copies the ids sent in the link call, so the parent page sees
					// the evidence without fetching again.
					ParentPage.l_AuthEvidence.Add(
						new Bravatec.Xamarin.Forms.GenericLink()
						{
							Object_Id = Authorisation.AuthorisationAssignId,
							Object_Generic_Configuration_Table_Id = 76,
							Generic_Configuration_Key_Id = 454,
							Link_Id = Convert.ToInt32(documentId[0].NewId.ToString()),
							Link_Generic_Configuration_Table_Id = 74,
							Create_Id = ((Bravatec.Xamarin.Forms.MultiUser)dataManager.MultiUser).MultiUserId,
							Create_Date = DateTime.Now,
							Link_Additional = "EvidenceUpload",
							Link_Description = $"{_currentFileUpload.FileName}.{_currentFileUpload.FileExtention}"
						}
					);

					// EvidenceId matches the Link_Id above, so tapping the new entry finds the
					// link.
					l_AuthActivities.Add(
						 new AuthActivity()
						 {
							EntryDate = DateTime.Now,
							Type = EntryType.Evidence,
							EntryContent = $"{_currentFileUpload.FileName}.{_currentFileUpload.FileExtention}",
							BGColour = Color.FromHex("FAFAFB"),
							HeaderColour = Color.Black,
							EntryHeading = Authorisation.Firstname + " " + Authorisation.Surname + " uploaded evidence",
							EntryInitials = Authorisation.Firstname[0].ToString() + Authorisation.Surname[0].ToString(),
							EvidenceId = Convert.ToInt32(documentId[0].NewId.ToString())
						}
					);
				}

				// Redraws after the success alert is dismissed, and only then clears the gate, so
				// a sign-off tick is accepted afterwards.
				Device.BeginInvokeOnMainThread(async () => {
					await Application.Current.MainPage.DisplayAlert("Success", "Evidence has been uploaded", "OK");
					OverlayController.HideOverlay(); // hide loading pop up
					DrawActivity();

					// now upload evidence flag as uploaded
					b_EvidenceStillNeeded = false;
				});
			}
			catch (Exception ex)
			{
				// On failure the overlay is hidden and the exception message is shown.
				Device.BeginInvokeOnMainThread(() =>
				{
					OverlayController.HideOverlay(); // hide loading pop up
					DisplayAlert("Error", ex.Message, "OK");
				});
			}
		}

		/// <summary>
		/// Continues the chunk loop when the server answers "Success"; any other answer, a blank
		/// answer or an exception stops it, hides the overlay, pops the current page and shows the
		/// reason.
		/// </summary>
		private void UploadFilePartCompleted(IAsyncResult result)
		{
			try
			{
				var sr = dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
				if (!string.IsNullOrWhiteSpace(sr.Value))
				{
					// Only the exact text "Success" continues the loop.
					if (sr.Value == "Success")
					{
						UploadNextChunk();
					}
					else
					{
						// Any other non-blank answer is shown as the failure reason.
						Device.BeginInvokeOnMainThread(() =>
						{
							OverlayController.HideOverlay(); // hide loading pop up
							Navigation.PopAsync();
							DisplayAlert("Upload Failed", sr.Value, "OK");
						});
					}

				}
				else // something bad happened. Just warn them gently
				{
					// A blank answer is reported as "Unknown Error".
					Device.BeginInvokeOnMainThread(() =>
					{
						OverlayController.HideOverlay(); // hide loading pop up
						Navigation.PopAsync();
						DisplayAlert("Upload Failed", "Unknown Error", "OK");
					});
				}

			}
			catch (Exception ex)
			{
				// Exceptions show their full text, including the stack trace.
				Device.BeginInvokeOnMainThread(() =>
				{
					OverlayController.HideOverlay();
					Navigation.PopAsync();
					DisplayAlert("Upload Failed", ex.ToString(), "OK");
				});
			}
		}
		#endregion
		#region Comments
		private void CreateCommentCompleted(IAsyncResult result)
		{
		}
		#endregion

	}
}
