-- The active events of the user's organisation with their venue, trainer, organiser and booking counts, a page at a time,
-- optionally only those dated within a range (undated events always come).
SELECT ec.EventCourseId, ec.EventCourseNamesId, ec.MultiId, n.Description AS CourseName, n.CourseType, ec.ExternalReference,
	strftime('%d/%m/%y', ec.EventDate) AS StartDate, ec.EventDate, ec.EventEndDate, ec.Active AS EventCourseActive, ec.InviteOnly,
	ec.MaxAttendees,
	(SELECT COUNT(*) FROM EventBookings b WHERE b.EventCourseId = ec.EventCourseId) AS TotalBookings,
	(SELECT COUNT(*) FROM EventBookings b WHERE b.EventCourseId = ec.EventCourseId AND (b.CancelledDate IS NOT NULL OR b.AttendanceConfirmed = 0)) AS Cancelled,
	(SELECT COUNT(*) FROM EventBookings b WHERE b.EventCourseId = ec.EventCourseId AND b.CancelledDate IS NULL AND COALESCE(b.AttendanceConfirmed, 1) <> 0) AS Attendees,
	v.VenueName, v.Address1, v.Address2, v.Address3, v.Town, v.County, v.Postcode,
	o.Firstname || ' ' || o.Surname AS Organiser, CAST(ec.EventOrganiser AS TEXT) AS EventOrganiser,
	t.Name AS Trainer, ec.Agenda
FROM EventCourses ec
JOIN EventCourseNames n ON n.EventCourseNamesId = ec.EventCourseNamesId
LEFT JOIN EventVenues v ON v.EventVenueId = ec.EventVenueId
LEFT JOIN EventTrainers t ON t.EventTrainerId = ec.EventTrainerId
LEFT JOIN MultiUsers o ON o.MultiUserId = ec.EventOrganiser
WHERE ec.Active = 1
	AND ec.MultiId = (SELECT MultiId FROM MultiUsers WHERE MultiUserId = @MultiUserId)
	AND (ec.EventDate IS NULL OR @EventDate_Start IS NULL OR ec.EventDate >= @EventDate_Start)
	AND (ec.EventDate IS NULL OR @EventDate_End IS NULL OR ec.EventDate < @EventDate_End)
ORDER BY ec.EventDate, ec.EventCourseId
LIMIT COALESCE(@PageSize, -1) OFFSET (COALESCE(@CurrentPage, 1) - 1) * COALESCE(@PageSize, 0);
