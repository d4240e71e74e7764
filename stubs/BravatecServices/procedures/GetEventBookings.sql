-- Bookings of a user and/or of an event, with the booked user's first name and the event's date and name.
SELECT b.EventBookingId, b.EventCourseId, b.MultiUserId, b.Attended, b.Passed, b.Failed, b.BookingDate, b.CreateId, b.CreateDate,
	b.AttendanceConfirmed, b.CertificateIssued, b.CancelledDate, b.ExternalReference, b.NotAttendingReason,
	u.Firstname, ec.EventDate AS EventStartDate, n.Description AS EventCourseName
FROM EventBookings b
JOIN EventCourses ec ON ec.EventCourseId = b.EventCourseId
JOIN EventCourseNames n ON n.EventCourseNamesId = ec.EventCourseNamesId
LEFT JOIN MultiUsers u ON u.MultiUserId = b.MultiUserId
WHERE (@MultiUserId IS NULL OR b.MultiUserId = @MultiUserId)
	AND (@EventCourseId IS NULL OR b.EventCourseId = @EventCourseId)
ORDER BY b.EventBookingId;
