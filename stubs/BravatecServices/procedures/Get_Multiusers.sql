-- The users of an organisation, of one site or all, or one user.
SELECT MultiUserId, MultiId, SiteId, PositionId, DivisionId, Title, Firstname, Initials, Surname, Gender, DateofBirth,
	NINumber, StaffId, ExternalReference, ExternalReference2, Email, Telephone, Mobile, HomeAddress1, HomeAddress2,
	HomeAddress3, HomeTown, HomeCounty, HomePostcode, UserName, ReminderQuestion, ReminderAnswer, ResetPassword,
	FailedLoginCount, LockoutDateTime, LastLogin, StartDate, LeaveDate, Active, VirtualUser, TCsConfirmed, Segment,
	MenuSelector, Start_Visible, Image_Id, Include_In_Directory, Directory_Position_Id, Directory_Bio, Admin,
	CompanyAdmin, RolesAdmin, AppraisalAdmin, AuthorisationAdmin, ComplaintsAdmin, EnforcementLiaisonAdmin,
	EnquiriesAdmin, IncidentAdmin, ResitAdmin, TrainingRecordAdmin, DocumentsAdmin, CustomCourseCreator,
	QuestionBankTool, ShowReports, CreateId, CreateDate, AmendId, AmendDate
FROM MultiUsers
WHERE (@MultiUserId IS NULL OR MultiUserId = @MultiUserId)
	AND (@MultiId IS NULL OR MultiId = @MultiId)
	AND (@SiteId IS NULL OR SiteId = @SiteId)
	AND (@Active IS NULL OR Active = @Active)
ORDER BY Firstname, Surname;
