-- The users of an organisation (optionally only the ids given), of one site or all, or one user, with their position.
SELECT mu.MultiUserId, mu.MultiId, mu.SiteId, mu.PositionId, mu.DivisionId, mu.Title, mu.Firstname, mu.Initials, mu.Surname, mu.Gender, mu.DateofBirth,
	mu.NINumber, mu.StaffId, mu.ExternalReference, mu.ExternalReference2, mu.Email, mu.Telephone, mu.Mobile, mu.HomeAddress1, mu.HomeAddress2,
	mu.HomeAddress3, mu.HomeTown, mu.HomeCounty, mu.HomePostcode, mu.UserName, mu.ReminderQuestion, mu.ReminderAnswer, mu.ResetPassword,
	mu.FailedLoginCount, mu.LockoutDateTime, mu.LastLogin, mu.StartDate, mu.LeaveDate, mu.Active, mu.VirtualUser, mu.TCsConfirmed, mu.Segment,
	mu.MenuSelector, mu.Start_Visible, mu.Image_Id, mu.Include_In_Directory, mu.Directory_Position_Id, mu.Directory_Bio, mu.Admin,
	mu.CompanyAdmin, mu.RolesAdmin, mu.AppraisalAdmin, mu.AuthorisationAdmin, mu.ComplaintsAdmin, mu.EnforcementLiaisonAdmin,
	mu.EnquiriesAdmin, mu.IncidentAdmin, mu.ResitAdmin, mu.TrainingRecordAdmin, mu.DocumentsAdmin, mu.CustomCourseCreator,
	mu.QuestionBankTool, mu.ShowReports, mu.CreateId, mu.CreateDate, mu.AmendId, mu.AmendDate, p.Description AS Position
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
WHERE (@MultiUserId IS NULL OR mu.MultiUserId = @MultiUserId)
	AND (@MultiId IS NULL OR mu.MultiId = @MultiId)
	AND (@SiteId IS NULL OR mu.SiteId = @SiteId)
	AND (@Active IS NULL OR mu.Active = @Active)
	AND (@MultiUserIds IS NULL OR mu.MultiUserId IN (SELECT value FROM json_each(@MultiUserIds)))
ORDER BY mu.Surname, mu.Firstname;
