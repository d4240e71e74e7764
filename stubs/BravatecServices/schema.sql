-- Stands in for the Bravatec server database (SQL Server behind the data service), which cannot be had here.
-- Only the tables the procedures in procedures/ and methods/ read or write. Dates are ISO 8601 text (UTC).

CREATE TABLE Applications (
	ApplicationId INTEGER PRIMARY KEY,
	Name TEXT NOT NULL,
	ApplicationKey TEXT NOT NULL UNIQUE
);

CREATE TABLE Multis (
	MultiId INTEGER PRIMARY KEY,
	CompanyName TEXT NOT NULL,
	Address1 TEXT,
	Town TEXT,
	Postcode TEXT,
	Latitude REAL,
	Longitude REAL,
	BrandingId INTEGER,
	ManagerOnlyOnlineCerts INTEGER
);

CREATE TABLE Sites (
	SiteId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL REFERENCES Multis(MultiId),
	Parent_SiteId INTEGER REFERENCES Sites(SiteId),
	Description TEXT NOT NULL,
	Manager_MultiUserId INTEGER
);

CREATE TABLE Positions (
	PositionId INTEGER PRIMARY KEY,
	MultiId INTEGER,
	Description TEXT NOT NULL
);

CREATE TABLE MultiUsers (
	MultiUserId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL REFERENCES Multis(MultiId),
	SiteId INTEGER,
	PositionId INTEGER,
	DivisionId INTEGER,
	Title TEXT,
	Firstname TEXT,
	Initials TEXT,
	Surname TEXT,
	Gender TEXT,
	DateofBirth TEXT,
	NINumber TEXT,
	StaffId TEXT,
	ExternalReference TEXT,
	ExternalReference2 TEXT,
	Email TEXT,
	Telephone TEXT,
	Mobile TEXT,
	HomeAddress1 TEXT,
	HomeAddress2 TEXT,
	HomeAddress3 TEXT,
	HomeTown TEXT,
	HomeCounty TEXT,
	HomePostcode TEXT,
	UserName TEXT NOT NULL UNIQUE COLLATE NOCASE,
	Password TEXT NOT NULL,
	ReminderQuestion TEXT,
	ReminderAnswer TEXT,
	ResetPassword INTEGER NOT NULL DEFAULT 0,
	FailedLoginCount INTEGER NOT NULL DEFAULT 0,
	LockoutDateTime TEXT,
	LastLogin TEXT,
	StartDate TEXT,
	LeaveDate TEXT,
	Active INTEGER NOT NULL DEFAULT 1,
	VirtualUser INTEGER NOT NULL DEFAULT 0,
	TCsConfirmed INTEGER NOT NULL DEFAULT 0,
	Segment TEXT,
	MenuSelector INTEGER,
	Start_Visible INTEGER,
	Image_Id INTEGER,
	Include_In_Directory INTEGER NOT NULL DEFAULT 0,
	Directory_Position_Id INTEGER,
	Directory_Bio TEXT,
	Admin INTEGER NOT NULL DEFAULT 0,
	CompanyAdmin INTEGER NOT NULL DEFAULT 0,
	RolesAdmin INTEGER NOT NULL DEFAULT 0,
	AppraisalAdmin INTEGER NOT NULL DEFAULT 0,
	AuthorisationAdmin INTEGER NOT NULL DEFAULT 0,
	ComplaintsAdmin INTEGER NOT NULL DEFAULT 0,
	EnforcementLiaisonAdmin INTEGER NOT NULL DEFAULT 0,
	EnquiriesAdmin INTEGER NOT NULL DEFAULT 0,
	IncidentAdmin INTEGER NOT NULL DEFAULT 0,
	ResitAdmin INTEGER NOT NULL DEFAULT 0,
	TrainingRecordAdmin INTEGER NOT NULL DEFAULT 0,
	DocumentsAdmin INTEGER NOT NULL DEFAULT 0,
	CustomCourseCreator INTEGER NOT NULL DEFAULT 0,
	QuestionBankTool INTEGER NOT NULL DEFAULT 0,
	ShowReports INTEGER NOT NULL DEFAULT 0,
	CreateId INTEGER,
	CreateDate TEXT,
	AmendId INTEGER,
	AmendDate TEXT
);

CREATE TABLE Singles (
	SingleId INTEGER PRIMARY KEY,
	UserId INTEGER,
	Title TEXT,
	Firstname TEXT,
	Initials TEXT,
	MiddleName TEXT,
	Surname TEXT,
	Address1 TEXT,
	Address2 TEXT,
	Address3 TEXT,
	Town TEXT,
	County TEXT,
	Postcode TEXT,
	TelephoneDay TEXT,
	TelephoneEvening TEXT,
	Mobile TEXT,
	Email TEXT,
	MPS INTEGER,
	TPS INTEGER,
	EPS INTEGER,
	SMSPS INTEGER,
	FPS INTEGER,
	UserName TEXT NOT NULL UNIQUE COLLATE NOCASE,
	Password TEXT NOT NULL,
	SourceId INTEGER,
	LastLogin TEXT,
	ReminderQuestion TEXT,
	ReminderAnswer TEXT,
	FailedLoginCount INTEGER NOT NULL DEFAULT 0,
	LockoutDateTime TEXT,
	Active INTEGER NOT NULL DEFAULT 1,
	CreateId INTEGER,
	CreateDate TEXT,
	AmendId INTEGER,
	AmendDate TEXT
);

-- Tokens the account site issues at sign-in; the REST API takes them as bearer tokens.
CREATE TABLE ApiTokens (
	Token TEXT PRIMARY KEY,
	MultiUserId INTEGER,
	SingleId INTEGER,
	Persistent INTEGER NOT NULL DEFAULT 0,
	Created TEXT NOT NULL,
	Expires TEXT NOT NULL
);

-- One-time guids that AuthenticateViaSSO exchanges for a session (minted by the REST sso call and SsoSet).
CREATE TABLE SSO (
	Session_Guid TEXT PRIMARY KEY,
	MultiUserId INTEGER,
	SingleId INTEGER,
	Client_Guid TEXT,
	Key TEXT,
	Created TEXT NOT NULL,
	Expires TEXT NOT NULL,
	Used TEXT
);

-- Data service sessions: one guid per sign-in.
CREATE TABLE UserSessions (
	Session_Guid TEXT PRIMARY KEY,
	MultiUserId INTEGER NOT NULL DEFAULT 0,
	SingleId INTEGER NOT NULL DEFAULT 0,
	DeviceIdentifier TEXT,
	DeviceType TEXT,
	ApplicationId INTEGER,
	Version TEXT,
	Created TEXT NOT NULL,
	Expires TEXT NOT NULL,
	Ended TEXT
);

CREATE TABLE Activity_Log (
	Id INTEGER PRIMARY KEY,
	User_Id INTEGER NOT NULL,
	User_Type_Id INTEGER NOT NULL,
	Activity_Id INTEGER NOT NULL,
	Description TEXT,
	Create_Date TEXT NOT NULL
);

CREATE TABLE Generic_Configuration (
	Id INTEGER PRIMARY KEY,
	Parent_Id INTEGER NOT NULL,
	Generic_Configuration_Table_Id INTEGER NOT NULL,
	Generic_Configuration_Key_Id INTEGER NOT NULL,
	Value TEXT NOT NULL,
	Description TEXT,
	ReferenceId INTEGER NOT NULL DEFAULT 0,
	Create_Id INTEGER NOT NULL DEFAULT 0,
	Create_Date TEXT NOT NULL,
	Amend_Id INTEGER NOT NULL DEFAULT 0,
	Amend_Date TEXT NOT NULL
);

CREATE TABLE Generic_Bit (
	Id INTEGER PRIMARY KEY,
	Parent_Id INTEGER NOT NULL,
	Generic_Configuration_Table_Id INTEGER NOT NULL,
	Generic_Configuration_Key_Id INTEGER NOT NULL,
	Value INTEGER NOT NULL
);

CREATE TABLE Generic_Link (
	Id INTEGER PRIMARY KEY,
	Object_Id INTEGER NOT NULL,
	Object_Generic_Configuration_Table_Id INTEGER NOT NULL,
	Link_Id INTEGER NOT NULL,
	Link_Generic_Configuration_Table_Id INTEGER NOT NULL,
	Generic_Configuration_Key_Id INTEGER NOT NULL,
	Link_Description TEXT,
	Link_Additional TEXT,
	Create_Id INTEGER NOT NULL DEFAULT 0,
	Create_Date TEXT NOT NULL,
	Amend_Id INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Features (
	FeatureId INTEGER PRIMARY KEY,
	FeatureName TEXT NOT NULL UNIQUE
);

-- A feature applies to a user of the organisation, optionally only to one position or one user.
CREATE TABLE Feature_Access (
	FeatureId INTEGER NOT NULL REFERENCES Features(FeatureId),
	MultiId INTEGER NOT NULL,
	PositionId INTEGER,
	MultiUserId INTEGER
);

CREATE TABLE EventTrainers (
	EventTrainerId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	MultiUserid INTEGER,
	Name TEXT NOT NULL,
	Address1 TEXT,
	Address2 TEXT,
	Address3 TEXT,
	Town TEXT,
	County TEXT,
	Postcode TEXT,
	Mobile TEXT,
	eMail TEXT,
	Active INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE ActivityCentre_Feed (
	Id INTEGER PRIMARY KEY,
	User_Id INTEGER NOT NULL,
	User_Type_Id INTEGER NOT NULL,
	UTC_Create_Date TEXT NOT NULL,
	Path TEXT,
	Text TEXT,
	Detail TEXT,
	Action TEXT,
	Seen INTEGER NOT NULL DEFAULT 0,
	Acknowledged INTEGER NOT NULL DEFAULT 0,
	Area TEXT -- the menu tile the item belongs to (Messages, Courses, Authorisations...): unseen items make its notification bubble
);

CREATE TABLE ResourceCategories (
	ResourceCategoryId INTEGER PRIMARY KEY,
	Description TEXT NOT NULL
);

CREATE TABLE Resources (
	ResourceId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	BrandingId INTEGER,
	ResourceType TEXT NOT NULL,
	FileName TEXT NOT NULL,
	Description TEXT,
	ThumbnailResourceId INTEGER,
	DefaultMedia INTEGER,
	Active INTEGER NOT NULL DEFAULT 1,
	ResourceCategoryId INTEGER,
	DisplayOrder INTEGER,
	Hosting_Type TEXT,
	Version TEXT,
	CreateId INTEGER,
	CreateDate TEXT,
	AmendId INTEGER,
	AmendDate TEXT
);

-- Files the service stores (Azure blob containers in the real service), served at /blob/<Container>/<File_Name>.
CREATE TABLE Blobs (
	Container TEXT NOT NULL,
	File_Name TEXT NOT NULL,
	Content_Type TEXT NOT NULL,
	Content BLOB NOT NULL,
	PRIMARY KEY (Container, File_Name)
);

CREATE TABLE Industry_News (
	Id INTEGER PRIMARY KEY,
	ApplicationId INTEGER NOT NULL,
	Title TEXT NOT NULL,
	Content TEXT,
	Tags TEXT NOT NULL DEFAULT '[]',
	Image_Files TEXT NOT NULL DEFAULT '[]',
	Create_Date TEXT NOT NULL
);

CREATE TABLE Mailing_Lists (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Description TEXT NOT NULL,
	Auto_Subscribe INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Mailing_Addresses (
	Id INTEGER PRIMARY KEY,
	Address TEXT NOT NULL UNIQUE COLLATE NOCASE,
	Firstname TEXT,
	Surname TEXT,
	Amend_Id INTEGER,
	Amend_Date TEXT
);

CREATE TABLE Mailing_List_Members (
	Mailing_List_Id INTEGER NOT NULL REFERENCES Mailing_Lists(Id),
	Mailing_Address_Id INTEGER NOT NULL REFERENCES Mailing_Addresses(Id),
	Status INTEGER NOT NULL,
	PRIMARY KEY (Mailing_List_Id, Mailing_Address_Id)
);

CREATE TABLE Products (
	ProductId INTEGER PRIMARY KEY,
	CustomCourseId INTEGER NOT NULL DEFAULT 0,
	Title TEXT NOT NULL,
	Description TEXT,
	Colour TEXT,
	Icon_File TEXT,
	Image_File TEXT,
	HTML5Live INTEGER NOT NULL DEFAULT 1,
	Active INTEGER NOT NULL DEFAULT 1,
	ScormLaunchUrl TEXT,
	Category TEXT
);

CREATE TABLE ProductTiles (
	ProductTileId INTEGER PRIMARY KEY,
	ProductId INTEGER NOT NULL REFERENCES Products(ProductId),
	Image_File TEXT,
	Colour TEXT,
	Icon_File TEXT,
	TitleFront TEXT,
	TitleBack TEXT,
	BackDesc TEXT,
	InCourseLogo_File TEXT,
	InCourseTitle TEXT,
	InCourseMenuImage_File TEXT,
	Active INTEGER NOT NULL DEFAULT 1,
	XapName TEXT,
	ContentScaling INTEGER NOT NULL DEFAULT 0,
	HTML5Live INTEGER,
	XCoursePlayerLive INTEGER,
	HideInCourseProgressPercentage INTEGER,
	HideLoadingBar INTEGER,
	DisableScreensaver INTEGER,
	MoreInfoXaml TEXT,
	MoreInfoVideoUrl TEXT,
	MoreInfoImageUrls TEXT,
	ScormLaunchUrl TEXT,
	CustomMenuPage INTEGER,
	CustomFeedbackPage INTEGER
);

-- The products an organisation uses (its course catalogue).
CREATE TABLE Products_Used (
	MultiId INTEGER NOT NULL,
	ProductId INTEGER NOT NULL REFERENCES Products(ProductId),
	PRIMARY KEY (MultiId, ProductId)
);

-- Terms and conditions of an organisation (the last version counts) and who agreed to which version.
CREATE TABLE Terms (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Value TEXT NOT NULL,
	ResourceId INTEGER NOT NULL DEFAULT 0,
	Create_Date TEXT NOT NULL
);

CREATE TABLE Terms_Agreed (
	TermId INTEGER NOT NULL REFERENCES Terms(Id),
	MultiUserId INTEGER NOT NULL,
	Agreed_Date TEXT NOT NULL,
	PRIMARY KEY (TermId, MultiUserId)
);

-- Company news (the menu's news strip and the news pages) and who has read which item.
CREATE TABLE News (
	NewsId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	NewsTitle TEXT NOT NULL,
	NewsType TEXT NOT NULL DEFAULT 'Text',
	NewsContent TEXT,
	Caption TEXT,
	Author TEXT,
	Image_Files TEXT NOT NULL DEFAULT '[]',
	Active INTEGER NOT NULL DEFAULT 1,
	GlobalNews INTEGER NOT NULL DEFAULT 0,
	AllowComments INTEGER NOT NULL DEFAULT 1,
	Priority INTEGER,
	Live_Start_Date TEXT,
	Live_End_Date TEXT,
	CreateId INTEGER NOT NULL DEFAULT 0,
	CreateDate TEXT NOT NULL
);

CREATE TABLE News_Read (
	NewsId INTEGER NOT NULL REFERENCES News(NewsId),
	MultiUserId INTEGER NOT NULL,
	Read_Date TEXT NOT NULL,
	PRIMARY KEY (NewsId, MultiUserId)
);

-- The users an article is meant for, as chosen when it was posted; an article with none is for everyone.
CREATE TABLE News_Recipients (
	NewsId INTEGER NOT NULL REFERENCES News(NewsId),
	MultiUserId INTEGER NOT NULL,
	PRIMARY KEY (NewsId, MultiUserId)
);

-- Surveys of an organisation (Display_Type 27: the pop-up survey on the home screen) and their assignment to users.
CREATE TABLE Generic_Survey (
	SurveyId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Title TEXT NOT NULL,
	Description TEXT,
	Display_Type INTEGER NOT NULL DEFAULT 0,
	Pathway_Group_Id INTEGER NOT NULL DEFAULT 0,
	Active INTEGER NOT NULL DEFAULT 1,
	LiveStartDate TEXT NOT NULL,
	LiveEndDate TEXT NOT NULL,
	CreateDate TEXT NOT NULL
);

CREATE TABLE Generic_SurveyAssign (
	SurveyAssignId INTEGER PRIMARY KEY,
	SurveyId INTEGER NOT NULL REFERENCES Generic_Survey(SurveyId),
	MultiUserId INTEGER NOT NULL,
	Status TEXT NOT NULL DEFAULT 'Not Started', -- Not Started, In Progress, Submitted, Complete
	Percentage_Complete INTEGER,
	CreateDate TEXT NOT NULL
);

-- A user's results in the courses (products) of the organisation; a product without a row is not started.
CREATE TABLE Course_Results (
	MultiUserId INTEGER NOT NULL,
	ProductId INTEGER NOT NULL REFERENCES Products(ProductId),
	Status TEXT NOT NULL, -- Passed, Failed, In Progress
	Score INTEGER,
	Minutes_Spent INTEGER NOT NULL DEFAULT 0,
	Last_Accessed TEXT NOT NULL,
	PRIMARY KEY (MultiUserId, ProductId)
);

-- Progress and records: what the stats pages read about a course and an attempt.
ALTER TABLE Products ADD COLUMN Total_Pages INTEGER NOT NULL DEFAULT 20;
ALTER TABLE Products ADD COLUMN Total_Questions INTEGER NOT NULL DEFAULT 10;
ALTER TABLE Products ADD COLUMN Pass_Percent REAL NOT NULL DEFAULT 80;
ALTER TABLE Course_Results ADD COLUMN Attempts INTEGER NOT NULL DEFAULT 1;
ALTER TABLE Course_Results ADD COLUMN Pages_Complete INTEGER NOT NULL DEFAULT 0;
ALTER TABLE Course_Results ADD COLUMN Exam_Minutes INTEGER NOT NULL DEFAULT 0;
ALTER TABLE Course_Results ADD COLUMN First_Accessed TEXT;

-- The answers a user gave in a course's exam (the current attempt).
CREATE TABLE Course_Answers (
	Id INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	ProductId INTEGER NOT NULL REFERENCES Products(ProductId),
	Reference TEXT NOT NULL,
	Question TEXT NOT NULL,
	Value TEXT NOT NULL,
	IsCorrect INTEGER NOT NULL,
	Action_Date TEXT NOT NULL
);

-- Failed attempts that were reset (who reset them and when); the result and answers of the attempt are removed.
CREATE TABLE Course_Resets (
	Id INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	ProductId INTEGER NOT NULL,
	Score INTEGER,
	Attempts INTEGER NOT NULL,
	CreateId INTEGER,
	Reset_Date TEXT NOT NULL
);

-- Documents users upload, and external training records: one table for every area (DocumentType says whose:
-- 'EventCourse' an event's, 'Attachment' a message's, 'Prizes' a prize picture...; the file is the blob documents/<DocumentId>_<FileName>).
CREATE TABLE IF NOT EXISTS Documents (
	DocumentId INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	ItemId INTEGER NOT NULL,
	Active INTEGER NOT NULL DEFAULT 1,
	UploadDate TEXT,
	DefaultDocument INTEGER,
	CreateId INTEGER,
	DocumentType TEXT NOT NULL,
	FileName TEXT NOT NULL,
	AzureUrl TEXT
);

CREATE TABLE IF NOT EXISTS TrainingRecords (
	TrainingRecordId INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	Description TEXT,
	Outcome TEXT,
	Supplier TEXT,
	Department TEXT,
	StartDate TEXT,
	EndDate TEXT,
	CreateDate TEXT,
	AmendDate TEXT,
	Location TEXT,
	Comments TEXT,
	Active INTEGER,
	CreateId INTEGER,
	ExternalReference TEXT,
	ProductId INTEGER,
	AmendId INTEGER
);

-- Courses, library, videos, how-to uploads, career pathway
-- How far into a course a user is (percent), for the course lists.
ALTER TABLE Course_Results ADD COLUMN Percentage_Complete INTEGER;

-- Who opened which resource when (MarkResourceViewed); trending documents are counted from it.
CREATE TABLE Resource_Views (
	Id INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	ResourceId INTEGER NOT NULL REFERENCES Resources(ResourceId),
	Viewed_Date TEXT NOT NULL
);

-- A resource category may sit inside another one (0: at the top).
ALTER TABLE ResourceCategories ADD COLUMN ParentCategoryId INTEGER NOT NULL DEFAULT 0;

-- Video playlists of an organisation and the videos in them.
CREATE TABLE Playlists (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Title TEXT NOT NULL,
	Parent_Id INTEGER,
	DisplayOrder INTEGER,
	ThumbnailResourceId INTEGER
);

CREATE TABLE Playlist_Items (
	PlaylistId INTEGER NOT NULL REFERENCES Playlists(Id),
	ResourceId INTEGER NOT NULL REFERENCES Resources(ResourceId),
	DisplayOrder INTEGER NOT NULL DEFAULT 0,
	PRIMARY KEY (PlaylistId, ResourceId)
);

-- How-to videos uploaded by administrators: started, filled part by part into Blobs ('howto', '<Id><ext>'), then ended.
CREATE TABLE HowTo_Uploads (
	Id INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	Title TEXT NOT NULL,
	File_Name TEXT,
	Started TEXT NOT NULL,
	Ended TEXT
);

-- Career pathways of an organisation.
CREATE TABLE Pathways (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Description TEXT NOT NULL,
	Active INTEGER NOT NULL DEFAULT 1
);

-- Sign-offs (authorisation checklists of an organisation, nested groups), their assignment to users,
-- uploaded documents (evidence photos) and the resources a user has viewed.
CREATE TABLE Authorisation_Groups (
	AuthorisationGroupId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	ParentGroupId INTEGER NOT NULL DEFAULT 0,
	Description TEXT NOT NULL,
	DisplayOrder INTEGER NOT NULL DEFAULT 0,
	Expired INTEGER NOT NULL DEFAULT 0,
	GroupGUID TEXT,
	ChildGUID TEXT
);

CREATE TABLE Authorisation_Items (
	AuthorisationId INTEGER PRIMARY KEY,
	AuthorisationGroupId INTEGER NOT NULL REFERENCES Authorisation_Groups(AuthorisationGroupId),
	Description TEXT NOT NULL,
	DisplayOrder INTEGER NOT NULL DEFAULT 0,
	AllowComments INTEGER, -- 1 manager comments, 2 employee comments, 3 both, 99 final sign-off of the group
	ShowNAOption INTEGER
);

CREATE TABLE Authorisation_Assigns (
	AuthorisationAssignId INTEGER PRIMARY KEY,
	AuthorisationId INTEGER NOT NULL REFERENCES Authorisation_Items(AuthorisationId),
	MultiUserId INTEGER NOT NULL,
	SelfAuthDate TEXT,
	AuthorisedById INTEGER,
	AuthorisedDate TEXT,
	EmployeeComments TEXT,
	Comments TEXT, -- the manager's
	CommentDate TEXT,
	CommentorId INTEGER,
	NA INTEGER
);

-- Parts of a file being uploaded (base64 text, in order), until the upload is ended.
CREATE TABLE Upload_Parts (
	Container TEXT NOT NULL,
	Id INTEGER NOT NULL,
	ChunkNo INTEGER NOT NULL,
	Base64 TEXT NOT NULL,
	PRIMARY KEY (Container, Id, ChunkNo)
);

-- An assignment with its checklist item, group, user, the manager who signed it off and the one who commented.
CREATE VIEW AuthorisationsAssign_View AS
SELECT aa.AuthorisationAssignId, aa.AuthorisationId, ai.AuthorisationGroupId, aa.MultiUserId,
	coalesce(s.Manager_MultiUserId, ps.Manager_MultiUserId) AS ManagerMultiUserId,
	ai.Description AS AuthorisationDescription, ag.Description AS AuthorisationGroup, ag.DisplayOrder AS GroupDisplayOrder,
	ai.DisplayOrder AS AuthDisplayOrder, ai.AllowComments, aa.AuthorisedById, aa.AuthorisedDate, aa.SelfAuthDate,
	au.Firstname AS AuthoriserFirstname, au.Surname AS AuthoriserSurname, aa.CommentDate, aa.Comments, aa.EmployeeComments,
	mu.Firstname, mu.Surname, aa.NA, ai.ShowNAOption, ag.MultiId, cu.Firstname || ' ' || cu.Surname AS Commentor
FROM Authorisation_Assigns aa
JOIN Authorisation_Items ai ON ai.AuthorisationId = aa.AuthorisationId
JOIN Authorisation_Groups ag ON ag.AuthorisationGroupId = ai.AuthorisationGroupId
JOIN MultiUsers mu ON mu.MultiUserId = aa.MultiUserId
LEFT JOIN Sites s ON s.SiteId = mu.SiteId
LEFT JOIN Sites ps ON ps.SiteId = s.Parent_SiteId
LEFT JOIN MultiUsers au ON au.MultiUserId = aa.AuthorisedById
LEFT JOIN MultiUsers cu ON cu.MultiUserId = aa.CommentorId;

-- The sections and questions of surveys and the answers given in an assignment.
CREATE TABLE Generic_SurveySection (
	Id INTEGER PRIMARY KEY,
	SurveyId INTEGER NOT NULL REFERENCES Generic_Survey(SurveyId),
	Title TEXT NOT NULL,
	Description TEXT,
	"Order" INTEGER NOT NULL DEFAULT 0,
	Active INTEGER NOT NULL DEFAULT 1,
	LiveStartDate TEXT,
	LiveEndDate TEXT
);

CREATE TABLE Generic_SurveyQuestion (
	Id INTEGER PRIMARY KEY,
	SectionId INTEGER NOT NULL REFERENCES Generic_SurveySection(Id),
	QuestionTypeId INTEGER NOT NULL, -- 1 free text, 2 one of the choices, 3 several, 5 yes/no, 6 number, 7 date, 8/9 slider...
	QuestionOrder INTEGER NOT NULL DEFAULT 0,
	QuestionDescription TEXT NOT NULL,
	Information TEXT,
	QuestionParameters TEXT NOT NULL DEFAULT '', -- the choices, ';' between them
	Mandatory TEXT NOT NULL DEFAULT '0', -- '1': an answer is required
	Active INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE Generic_SurveyAnswer (
	Id INTEGER PRIMARY KEY,
	SurveyAssignId INTEGER NOT NULL REFERENCES Generic_SurveyAssign(SurveyAssignId),
	SurveyQuestionId INTEGER NOT NULL REFERENCES Generic_SurveyQuestion(Id),
	Answer TEXT,
	Active INTEGER NOT NULL DEFAULT 1,
	CreateId INTEGER,
	AmendId INTEGER,
	CreateDate TEXT NOT NULL,
	AmendDate TEXT NOT NULL
);

ALTER TABLE Generic_SurveyAssign ADD COLUMN Submit_Id INTEGER;
ALTER TABLE Generic_SurveyAssign ADD COLUMN Submit_Date TEXT;

-- Incidents reported at a site (MultiUserId: the reporting user, or the site's own account for site incidents),
-- their extra fields and their documents; Site_MultiUserId is the site's own account.
CREATE TABLE Incidents (
	IncidentId INTEGER PRIMARY KEY,
	MultiUserId INTEGER,
	IncidentDate TEXT,
	IncidentTime TEXT,
	Telephone TEXT,
	InjuredPartyTitle TEXT,
	InjuredPartyName TEXT,
	InjuredPartyAddress TEXT,
	InjuredPartyGender TEXT,
	InjuredPartyAge INTEGER,
	InjuredPartyDOB TEXT,
	InjuredPartyRelationship TEXT,
	InjuredPartyJobTitle TEXT,
	InjuredPartyOffWork INTEGER,
	InjuredPartyTelephone TEXT,
	InjuredPartyEmail TEXT,
	IncidentLocation TEXT,
	IncidentType TEXT,
	IncidentDescription TEXT,
	Injury TEXT,
	BodyPartInjured TEXT,
	TreatmentGiven TEXT,
	TreatmentDetails TEXT,
	Unconscious INTEGER,
	Rescuscitation INTEGER,
	HospitalOver24H INTEGER,
	Witnesses INTEGER,
	WitnessDetails TEXT,
	OtherComments TEXT,
	Region TEXT,
	TypeOfIncident TEXT,
	OffendingPartyName TEXT,
	OffendingPartyAddress TEXT,
	OffendingPartyGender TEXT,
	OffendingPartyAge INTEGER,
	OffendingPartyRelationship TEXT,
	OffendingPartyJobTitle TEXT,
	OffendingPartyOffWork INTEGER,
	NoFurtherActionDate TEXT,
	NoFurtherActionUserId INTEGER,
	WetDry TEXT,
	Lighting TEXT,
	Ambulance INTEGER,
	CCTVRetained INTEGER,
	RiddorReportable INTEGER,
	ReportedToAuthorities INTEGER,
	ReportedBy TEXT,
	HSEIncidentNumber TEXT,
	DateReported TEXT,
	Claim INTEGER,
	ExcessOfClaim REAL,
	PaidByClient INTEGER,
	KindOfAccident TEXT,
	DirectToHospital INTEGER,
	OffWorkSevenDays INTEGER,
	PhotoProof INTEGER,
	FuturePrevention TEXT,
	RiskAssessment INTEGER,
	Escalated INTEGER,
	EscalatedName TEXT,
	SupportCentreNotes TEXT,
	ReasonForClosure TEXT,
	ClosureDuration TEXT,
	Improvements TEXT,
	EOName TEXT,
	EOTelephone TEXT,
	EOEmail TEXT,
	EOIssuesRaised TEXT,
	EOReportIssued INTEGER,
	EORatingScore TEXT,
	EORatingGiven INTEGER,
	FireBrigade INTEGER,
	Police INTEGER,
	PubClosure INTEGER,
	FireCause TEXT,
	ProductName TEXT,
	ProductCode TEXT,
	ProductDistributor TEXT,
	ProductBatchCode TEXT,
	ProductUseByDate TEXT,
	ProductDeliveryDate TEXT,
	ProductQuantityAffected TEXT,
	ProductQualityIssue TEXT,
	ProductReachGuest INTEGER,
	SupplierResponseReceived INTEGER,
	PubNotifiedDate TEXT,
	GuestContacted INTEGER,
	FoodSubstance TEXT,
	PartyAdults INTEGER,
	PartyChildren INTEGER,
	IllAdults INTEGER,
	IllChildren INTEGER,
	Symptoms TEXT,
	GP INTEGER,
	GPSample INTEGER,
	PubTeamIllness INTEGER,
	PubTeamIllnessDesc TEXT,
	MealsSold INTEGER,
	EHInvolvement INTEGER,
	EHInvolvementDesc TEXT,
	CrimeReference TEXT,
	EstimatedLoss REAL,
	Machines TEXT,
	Weapon TEXT,
	Injured INTEGER,
	GoodwillGesture INTEGER,
	GuestComplaintRefNo TEXT,
	BDM INTEGER,
	OM INTEGER,
	OD INTEGER,
	FHSM INTEGER,
	AllToNotify TEXT,
	Submitted INTEGER,
	AlarmActivated INTEGER,
	Sensitive INTEGER,
	Resolved INTEGER,
	BDMNotified INTEGER,
	EnteredBy TEXT,
	EnteredByPosition TEXT,
	CreateId INTEGER,
	CreateDate TEXT,
	AmendId INTEGER,
	AmendDate TEXT
);

CREATE TABLE Incident_Extras (
	Id INTEGER PRIMARY KEY,
	IncidentId INTEGER REFERENCES Incidents(IncidentId),
	Reference TEXT NOT NULL,
	Value TEXT,
	CreateId INTEGER,
	CreateDate TEXT NOT NULL,
	AmendId INTEGER,
	AmendDate TEXT NOT NULL
);

CREATE TABLE Incident_Documents (
	IncidentId INTEGER NOT NULL REFERENCES Incidents(IncidentId),
	DocumentId INTEGER NOT NULL REFERENCES Documents(DocumentId),
	PRIMARY KEY (IncidentId, DocumentId)
);

ALTER TABLE Sites ADD COLUMN Site_MultiUserId INTEGER;

-- Events: event types, venues, dated and undated events, bookings, booking requests, video meetings, notes, messages and mail sent.
CREATE TABLE EventCourseNames (
	EventCourseNamesId INTEGER PRIMARY KEY,
	MultiId INTEGER,
	Description TEXT NOT NULL,
	DisplayOrder INTEGER,
	ExternalReference TEXT,
	CourseType TEXT,
	What_To_Expect TEXT,
	RegisterInterest INTEGER NOT NULL DEFAULT 0,
	Active INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE EventVenues (
	EventVenueId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	VenueName TEXT NOT NULL,
	Address1 TEXT,
	Address2 TEXT,
	Address3 TEXT,
	Town TEXT,
	County TEXT,
	Postcode TEXT,
	Latitude REAL,
	Longitude REAL
);

-- An event (EventDate NULL: not dated yet, users register interest).
CREATE TABLE EventCourses (
	EventCourseId INTEGER PRIMARY KEY,
	EventDate TEXT,
	EventEndDate TEXT,
	EventTrainerId INTEGER,
	EventVenueId INTEGER,
	EventCourseNamesId INTEGER NOT NULL REFERENCES EventCourseNames(EventCourseNamesId),
	MultiId INTEGER NOT NULL,
	EventOrganiser INTEGER,
	Active INTEGER NOT NULL DEFAULT 1,
	InviteOnly INTEGER,
	MinAttendees INTEGER,
	MaxAttendees INTEGER,
	ExternalReference TEXT,
	Agenda TEXT
);

CREATE TABLE EventBookings (
	EventBookingId INTEGER PRIMARY KEY,
	EventCourseId INTEGER NOT NULL REFERENCES EventCourses(EventCourseId),
	MultiUserId INTEGER NOT NULL,
	Attended INTEGER,
	Passed INTEGER,
	Failed INTEGER,
	BookingDate TEXT,
	CreateId INTEGER,
	CreateDate TEXT,
	AttendanceConfirmed INTEGER,
	CertificateIssued INTEGER,
	CancelledDate TEXT,
	ExternalReference TEXT,
	NotAttendingReason TEXT
);

-- A user's request for a place, waiting for (or answered by) their manager.
CREATE TABLE EventBookingPending (
	Id INTEGER PRIMARY KEY,
	EventCourseId INTEGER NOT NULL REFERENCES EventCourses(EventCourseId),
	MultiUserId INTEGER NOT NULL,
	ManagerMultiUserId INTEGER NOT NULL,
	CreateDate TEXT NOT NULL,
	ManagerApprovedDate TEXT,
	ManagerRejectedDate TEXT,
	OrganiserRejectedDate TEXT
);

CREATE TABLE Meetings (
	Id INTEGER PRIMARY KEY,
	Title TEXT NOT NULL,
	Start_Date TEXT NOT NULL,
	End_Date TEXT NOT NULL,
	Created_By_Id INTEGER NOT NULL,
	Cancelled INTEGER NOT NULL DEFAULT 0,
	Cancelled_Date TEXT,
	External_Id INTEGER,
	External_Url TEXT
);

-- Who is invited to a meeting (Type_Id 2: a multi user).
CREATE TABLE Meeting_Users (
	Meeting_Id INTEGER NOT NULL REFERENCES Meetings(Id),
	Object_Id INTEGER NOT NULL,
	Type_Id INTEGER NOT NULL,
	PRIMARY KEY (Meeting_Id, Object_Id, Type_Id)
);

CREATE TABLE IF NOT EXISTS Generic_Notes (
	Id INTEGER PRIMARY KEY,
	Parent_Id INTEGER NOT NULL,
	Table_Id INTEGER NOT NULL,
	Note TEXT,
	Amend_Id INTEGER NOT NULL DEFAULT 0,
	Amend_Date TEXT NOT NULL
);

-- Mail queued for sending (Send_Mail).
CREATE TABLE IF NOT EXISTS Mail_Queue (
	Id INTEGER PRIMARY KEY,
	Profile_Id INTEGER,
	To_Addresses TEXT NOT NULL,
	Subject TEXT,
	Body TEXT,
	Is_Body_Html INTEGER,
	Create_Id INTEGER,
	Create_Date TEXT NOT NULL
);

-- Messages, news likes and comments, documents, rotas, coffee chats.
-- Messages: one row per message, one Message_Assign row per recipient (archived rows leave the inbox).
CREATE TABLE Messages (
	MessageId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	MessageTitle TEXT NOT NULL,
	HtmlContent TEXT,
	MessageLink TEXT,
	Parent_Id INTEGER,
	Sender_Archived INTEGER NOT NULL DEFAULT 0,
	Active INTEGER NOT NULL DEFAULT 1,
	CreateId INTEGER NOT NULL,
	CreateDate TEXT NOT NULL
);

CREATE TABLE Message_Assign (
	MessageAssignId INTEGER PRIMARY KEY,
	MessageId INTEGER NOT NULL REFERENCES Messages(MessageId),
	MultiUserId INTEGER NOT NULL,
	HasRead INTEGER NOT NULL DEFAULT 0,
	Read_Date TEXT,
	Archived INTEGER NOT NULL DEFAULT 0
);

-- Chunks of a file being uploaded (base64 text), joined into a blob when the upload completes.
CREATE TABLE Upload_Chunks (
	Container TEXT NOT NULL,
	File_Name TEXT NOT NULL,
	ChunkNo INTEGER NOT NULL,
	Bytes TEXT NOT NULL,
	PRIMARY KEY (Container, File_Name, ChunkNo)
);

-- Divisions and roles of an organisation (message recipients can be chosen by them).
CREATE TABLE Divisions (
	DivisionId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Description TEXT NOT NULL
);

CREATE TABLE Roles (
	RoleId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Description TEXT NOT NULL,
	Colour TEXT
);

CREATE TABLE MultiUser_Roles (
	RoleId INTEGER NOT NULL REFERENCES Roles(RoleId),
	MultiUserId INTEGER NOT NULL,
	PRIMARY KEY (RoleId, MultiUserId)
);

-- Likes and comments on company news.
CREATE TABLE News_Likes (
	NewsId INTEGER NOT NULL REFERENCES News(NewsId),
	MultiUserId INTEGER NOT NULL,
	LikeDate TEXT NOT NULL,
	PRIMARY KEY (NewsId, MultiUserId)
);

CREATE TABLE News_Comments (
	NewsCommentsId INTEGER PRIMARY KEY,
	NewsId INTEGER NOT NULL REFERENCES News(NewsId),
	MultiUserId INTEGER NOT NULL,
	Comments TEXT NOT NULL,
	CommentDate TEXT NOT NULL,
	Active INTEGER NOT NULL DEFAULT 1
);

-- Rota shifts: who works when, at which site.
CREATE TABLE Rota_Shifts (
	Id INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	SiteId INTEGER NOT NULL,
	Start TEXT NOT NULL,
	End TEXT NOT NULL
);

-- Campus badges a user has earned (badge: a configuration row of table 1, key 1420) and the profile's audit trail.
CREATE TABLE Campus_Badges_Earned (
	MultiUserId INTEGER NOT NULL,
	BadgeId INTEGER NOT NULL REFERENCES Generic_Configuration(Id),
	Earned_Date TEXT NOT NULL,
	PRIMARY KEY (MultiUserId, BadgeId)
);

CREATE TABLE Profile_Audit_Trail (
	Id INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	ColumnName TEXT NOT NULL,
	OldValue TEXT,
	NewValue TEXT,
	OldDescription TEXT,
	NewDescription TEXT,
	ChangeDate TEXT NOT NULL
);

-- Miles: points given (Value, negative for a prize redeemed) under a period (table 47) or a prize (table 17),
-- and who earns each one (table 2 = a user, table 50 = a site).
CREATE TABLE Generic_League_Point (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Parent_Id INTEGER NOT NULL,
	Generic_Configuration_Table_Id INTEGER NOT NULL,
	Value INTEGER NOT NULL,
	Notes TEXT,
	Create_Id INTEGER NOT NULL,
	Create_Date TEXT NOT NULL
);

CREATE TABLE Generic_League_Point_Earner (
	Id INTEGER PRIMARY KEY,
	Point_Id INTEGER NOT NULL REFERENCES Generic_League_Point(Id),
	Parent_Id INTEGER NOT NULL,
	Generic_Configuration_Table_Id INTEGER NOT NULL,
	Create_Id INTEGER NOT NULL,
	Create_Date TEXT NOT NULL
);

-- Periods of an organisation (Type_Id 3: the months in which gifts are given).
CREATE TABLE Generic_Period (
	Id INTEGER PRIMARY KEY,
	Parent_Id INTEGER NOT NULL,
	Type_Id INTEGER NOT NULL,
	Start_Date TEXT NOT NULL,
	End_Date TEXT NOT NULL
);

-- Whether a course issues its certificate online (CheckCourseHasOnlineCertificate).
ALTER TABLE Products ADD COLUMN Online_Certificate INTEGER NOT NULL DEFAULT 1;

-- Social learning posts (a file, if any, in the blob container "social" as <Id>.<FileType>),
-- their reactions, ratings, views and comments. Categories are configuration rows (table 74, key 662, Create_Id = organisation,
-- Value = category, Parent_Id = its icon document or 0).
CREATE TABLE User_Uploads (
	Id INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	Title TEXT NOT NULL,
	Description TEXT,
	Category TEXT NOT NULL,
	Tags TEXT,
	FileType TEXT NOT NULL,
	UploadStartDate TEXT NOT NULL,
	UploadEndDate TEXT,
	Approved INTEGER NOT NULL DEFAULT 0,
	Rejected INTEGER NOT NULL DEFAULT 0,
	CheckedById INTEGER,
	CheckedDate TEXT,
	Archived INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE User_Upload_Likes (
	UserUploadId INTEGER NOT NULL REFERENCES User_Uploads(Id),
	MultiUserId INTEGER NOT NULL,
	"Like" INTEGER NOT NULL,
	Dislike INTEGER NOT NULL,
	Guid TEXT NOT NULL,
	PRIMARY KEY (UserUploadId, MultiUserId)
);

CREATE TABLE User_Upload_Ratings (
	UserUploadId INTEGER NOT NULL REFERENCES User_Uploads(Id),
	MultiUserId INTEGER NOT NULL,
	Rating INTEGER NOT NULL,
	PRIMARY KEY (UserUploadId, MultiUserId)
);

CREATE TABLE User_Upload_Views (
	UserUploadId INTEGER NOT NULL REFERENCES User_Uploads(Id),
	MultiUserId INTEGER NOT NULL,
	ReadDate TEXT NOT NULL,
	PRIMARY KEY (UserUploadId, MultiUserId)
);

CREATE TABLE User_Upload_Comments (
	Id INTEGER PRIMARY KEY,
	UserUploadId INTEGER NOT NULL REFERENCES User_Uploads(Id),
	Comment TEXT NOT NULL,
	Active INTEGER NOT NULL DEFAULT 1,
	Create_Id INTEGER NOT NULL,
	Create_Date TEXT NOT NULL,
	Amend_Id INTEGER,
	Amend_Date TEXT
);

-- The users who review the social learning posts of their organisation (the feature "Social Learning Reviewer" applies to them).
CREATE VIEW Social_Learning_Reviewers AS
SELECT mu.MultiUserId, mu.MultiId
FROM MultiUsers mu
WHERE EXISTS (
	SELECT 1 FROM Feature_Access fa JOIN Features f ON f.FeatureId = fa.FeatureId
	WHERE f.FeatureName = 'Social Learning Reviewer' AND fa.MultiId = mu.MultiId
		AND (fa.PositionId IS NULL OR fa.PositionId = mu.PositionId)
		AND (fa.MultiUserId IS NULL OR fa.MultiUserId = mu.MultiUserId));

-- The groups, folders, items, categories and icons of career pathways, who belongs to which group,
-- what unlocks what (Generic_Dependency) and the messages shown as a user's progress through a pathway grows.
CREATE TABLE Pathway_Groups (
	Pathway_Group_Id INTEGER PRIMARY KEY,
	Pathway_Id INTEGER NOT NULL REFERENCES Pathways(Id),
	Description TEXT NOT NULL,
	Order_Index INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Pathway_Group_Members (
	Pathway_Group_Id INTEGER NOT NULL REFERENCES Pathway_Groups(Pathway_Group_Id),
	MultiUserId INTEGER NOT NULL,
	PRIMARY KEY (Pathway_Group_Id, MultiUserId)
);

CREATE TABLE Pathway_Icons (
	Id INTEGER PRIMARY KEY,
	Pathway_Id INTEGER NOT NULL REFERENCES Pathways(Id),
	Description TEXT NOT NULL,
	CDN_Address TEXT
);

-- A folder of a group; Parent_Id NULL: a root folder.
CREATE TABLE Pathway_Folders (
	Id INTEGER PRIMARY KEY,
	Pathway_Group_Id INTEGER NOT NULL REFERENCES Pathway_Groups(Pathway_Group_Id),
	Parent_Id INTEGER,
	Icon_Id INTEGER,
	Description TEXT NOT NULL,
	Order_Index INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Pathway_Categories (
	Id INTEGER PRIMARY KEY,
	Pathway_Id INTEGER NOT NULL REFERENCES Pathways(Id),
	Description TEXT NOT NULL,
	Order_Index INTEGER NOT NULL DEFAULT 0
);

-- An item of a folder (Parent_Id): what it opens (Action, e.g. Resource with the resource id in Action_Data).
CREATE TABLE Pathway_Items (
	Id INTEGER PRIMARY KEY,
	Pathway_Group_Id INTEGER NOT NULL REFERENCES Pathway_Groups(Pathway_Group_Id),
	Parent_Id INTEGER,
	Category_Id INTEGER,
	Order_Index INTEGER NOT NULL DEFAULT 0,
	GroupOrder INTEGER NOT NULL DEFAULT 0,
	Icon_Id INTEGER,
	Description TEXT NOT NULL,
	Action TEXT NOT NULL,
	Action_Data TEXT,
	Action_Data_2 TEXT
);

-- Object (a pathway folder: table 87, an item: table 88) can only be opened once the dependency (Dependency_Value
-- of table Dependency_Generic_Configuration_Table_Id, e.g. a folder) is complete.
CREATE TABLE Generic_Dependency (
	Id INTEGER PRIMARY KEY,
	Object_Id INTEGER NOT NULL,
	Object_Generic_Configuration_Table_Id INTEGER NOT NULL,
	Dependency_Generic_Configuration_Table_Id INTEGER NOT NULL,
	Dependency_Value INTEGER NOT NULL
);

-- A message of a pathway (table 108) for users whose progress has reached Percentage.
CREATE TABLE Pathway_Progression (
	Id INTEGER PRIMARY KEY,
	Object_Id INTEGER NOT NULL,
	Generic_Configuration_Table_Id INTEGER NOT NULL DEFAULT 108,
	Percentage INTEGER NOT NULL DEFAULT 0,
	Title TEXT NOT NULL,
	Information TEXT,
	Icon_Id INTEGER,
	Active INTEGER NOT NULL DEFAULT 1
);

-- Coffee chats. A chat is requested by a user of an organisation (Coffee_Chats) with one or more
-- recipients (Coffee_Chat_Recipients, Accepted when they accept); each person archives it for themselves (Coffee_Chat_Archived).
-- Attachments are Documents of DocumentType 'CoffeeChat' (ItemId the chat).
CREATE TABLE Coffee_Chat_Topics (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Label TEXT NOT NULL,
	Colour TEXT
);

CREATE TABLE Coffee_Chats (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	RequesterId INTEGER NOT NULL,
	TopicId INTEGER NOT NULL,
	TopicOther TEXT,
	Location TEXT,
	StartTime TEXT NOT NULL,
	EndTime TEXT NOT NULL,
	Note TEXT,
	Completed INTEGER NOT NULL DEFAULT 0,
	CreateDate TEXT NOT NULL
);

CREATE TABLE Coffee_Chat_Recipients (
	CoffeeChatId INTEGER NOT NULL REFERENCES Coffee_Chats(Id),
	MultiUserId INTEGER NOT NULL,
	Accepted INTEGER NOT NULL DEFAULT 0,
	PRIMARY KEY (CoffeeChatId, MultiUserId)
);

CREATE TABLE Coffee_Chat_Archived (
	CoffeeChatId INTEGER NOT NULL REFERENCES Coffee_Chats(Id),
	MultiUserId INTEGER NOT NULL,
	PRIMARY KEY (CoffeeChatId, MultiUserId)
);

-- Appraisals. An appraisal (form) has sections of questions; an assign gives it to an employee
-- with a manager; answers are per assign, question and user (employee or manager); objectives belong to the employee.
CREATE TABLE Appraisals (
	AppraisalId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Title TEXT NOT NULL,
	Introduction TEXT,
	IntroVideoUrl TEXT,
	AppraisalTerm TEXT,
	EndDate TEXT
);

CREATE TABLE Appraisal_Assigns (
	AppraisalAssignId INTEGER PRIMARY KEY,
	AppraisalId INTEGER NOT NULL REFERENCES Appraisals(AppraisalId),
	EmployeeMultiUserId INTEGER NOT NULL,
	ManagerMultiUserId INTEGER NOT NULL DEFAULT 0,
	LineManagerMultiUserId INTEGER,
	AppraisalStatus TEXT NOT NULL,
	AssignDate TEXT NOT NULL,
	CompleteDate TEXT,
	MeetingDate TEXT,
	MeetingLocation TEXT,
	LineManComments INTEGER,
	ArchivedDate TEXT,
	ArchivedById INTEGER,
	AmendId INTEGER,
	AmendDate TEXT
);

-- An appraisal assign with its appraisal, the names and the employee's organisation, site and position.
CREATE VIEW AppraisalAssign_View AS
SELECT a.AppraisalId, aa.AppraisalAssignId, aa.EmployeeMultiUserId, aa.ManagerMultiUserId, e.MultiId, e.MultiId AS EmployeeMultiId,
	aa.ManagerMultiUserId AS ManagerAnswerMuid, e.PositionId AS EmployeePositionId, e.SiteId AS EmployeeSiteId, e.DivisionId AS EmployeeDivisionId,
	m.PositionId AS ManagerPositionId, aa.LineManagerMultiUserId, aa.LineManComments,
	CASE WHEN a.EndDate IS NOT NULL AND a.EndDate < strftime('%Y-%m-%dT%H:%M:%S', 'now') THEN 1 ELSE 0 END AS AppraisalEnded, aa.ArchivedById,
	a.Title, a.Introduction, trim(coalesce(e.Firstname, '') || ' ' || coalesce(e.Surname, '')) AS Employee,
	trim(coalesce(m.Firstname, '') || ' ' || coalesce(m.Surname, '')) AS Manager, aa.AppraisalStatus,
	trim(coalesce(l.Firstname, '') || ' ' || coalesce(l.Surname, '')) AS LineManager, a.IntroVideoUrl, aa.MeetingLocation,
	aa.AssignDate, aa.CompleteDate, aa.MeetingDate, aa.ArchivedDate, a.AppraisalTerm
FROM Appraisal_Assigns aa
JOIN Appraisals a ON a.AppraisalId = aa.AppraisalId
JOIN MultiUsers e ON e.MultiUserId = aa.EmployeeMultiUserId
LEFT JOIN MultiUsers m ON m.MultiUserId = aa.ManagerMultiUserId
LEFT JOIN MultiUsers l ON l.MultiUserId = aa.LineManagerMultiUserId;

CREATE TABLE Appraisal_Sections (
	AppraisalSectionId INTEGER PRIMARY KEY,
	AppraisalId INTEGER NOT NULL REFERENCES Appraisals(AppraisalId),
	Name TEXT,
	Title TEXT NOT NULL,
	Introduction TEXT,
	SectionOrder INTEGER NOT NULL
);

CREATE TABLE Appraisal_Questions (
	AppraisalQuestionId INTEGER PRIMARY KEY,
	AppraisalSectionId INTEGER NOT NULL REFERENCES Appraisal_Sections(AppraisalSectionId),
	Name TEXT,
	Title TEXT NOT NULL,
	Description TEXT,
	QuestionType TEXT NOT NULL,
	QuestionParameters TEXT,
	Target TEXT,
	Mandatory TEXT,
	LinkedQuestionId INTEGER,
	QuestionOrder INTEGER NOT NULL
);

CREATE TABLE Appraisal_Answers (
	AppraisalAnswerId INTEGER PRIMARY KEY,
	AppraisalAssignId INTEGER NOT NULL REFERENCES Appraisal_Assigns(AppraisalAssignId),
	AppraisalQuestionId INTEGER NOT NULL REFERENCES Appraisal_Questions(AppraisalQuestionId),
	MultiUserId INTEGER NOT NULL,
	AnswerValue TEXT,
	Comments TEXT,
	AnswerOveridden INTEGER,
	AmendId INTEGER,
	AmendDate TEXT,
	UNIQUE (AppraisalAssignId, AppraisalQuestionId, MultiUserId)
);

CREATE TABLE Appraisal_Objectives (
	AppraisalObjectiveId INTEGER PRIMARY KEY,
	MultiUserId INTEGER NOT NULL,
	CreatedOnAppraisalAssignId INTEGER NOT NULL,
	ObjectiveTitle TEXT,
	ObjectiveDescription TEXT,
	ObjectiveType TEXT,
	ActionsPast TEXT,
	ActionsFuture TEXT,
	Measure TEXT,
	SupportRequired TEXT,
	EmployeeRating INTEGER,
	ManagerRating INTEGER,
	Status TEXT,
	CompleteDate TEXT,
	EmployeeComments TEXT,
	ManagerComments TEXT,
	CompletionType TEXT,
	TargetCompletionDate TEXT,
	ActualCompletionDate TEXT,
	Active INTEGER NOT NULL DEFAULT 1,
	AmendId INTEGER,
	AmendDate TEXT
);

-- Achievements of an organisation (unlocked when the user's Measure reaches Target; Value: the
-- points they give) and the ones each user unlocked (Announced once Check_Generic_Achievement has told the user).
CREATE TABLE Generic_Achievement (
	Id INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	Name TEXT NOT NULL,
	Description TEXT,
	Value INTEGER NOT NULL DEFAULT 0,
	CDN_Icon_Address TEXT,
	Measure TEXT NOT NULL, -- gifts_given, quiz_rounds, miles_earned, courses_passed
	Target INTEGER NOT NULL DEFAULT 1,
	Active INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE Generic_Achievement_Earned (
	Id INTEGER PRIMARY KEY,
	Achievement_Id INTEGER NOT NULL REFERENCES Generic_Achievement(Id),
	MultiUserId INTEGER NOT NULL,
	Announced INTEGER NOT NULL DEFAULT 0,
	Create_Date TEXT NOT NULL
);

-- The event courses an organisation expects its people to attend (NULL site, position, division: any; a user: only them),
-- whole-number configuration values, and the courses a single user (no organisation) may take with how far they got.
CREATE TABLE EventConfig (
	EventConfigId INTEGER PRIMARY KEY,
	MultiId INTEGER NOT NULL,
	EventCourseNameId INTEGER NOT NULL REFERENCES EventCourseNames(EventCourseNamesId),
	PositionId INTEGER,
	DivisionId INTEGER,
	SiteId INTEGER,
	MultiUserId INTEGER,
	PrereqCourseNameId INTEGER,
	CompletionOrder INTEGER,
	AlternativeCourseNameId INTEGER,
	Description TEXT,
	Region TEXT
);

CREATE TABLE Generic_Int (
	Id INTEGER PRIMARY KEY,
	Parent_Id INTEGER NOT NULL,
	Generic_Configuration_Table_Id INTEGER NOT NULL,
	Generic_Configuration_Key_Id INTEGER NOT NULL,
	Value INTEGER NOT NULL,
	Create_Id INTEGER NOT NULL DEFAULT 0,
	Create_Date TEXT NOT NULL,
	Amend_Id INTEGER NOT NULL DEFAULT 0,
	Amend_Date TEXT NOT NULL
);

CREATE TABLE Single_Products (
	SingleId INTEGER NOT NULL REFERENCES Singles(SingleId),
	ProductId INTEGER NOT NULL REFERENCES Products(ProductId),
	Status TEXT, -- Passed, Failed, In Progress; NULL: not started
	Percentage_Complete INTEGER,
	PRIMARY KEY (SingleId, ProductId)
);
