-- Booking requests of a user (or all the requests of an event).
SELECT p.Id, COALESCE((SELECT b.EventBookingId FROM EventBookings b WHERE b.EventCourseId = p.EventCourseId AND b.MultiUserId = p.MultiUserId), 0) AS BookingId,
	p.EventCourseId, p.MultiUserId, p.ManagerMultiUserId,
	e.Firstname AS EmployeeFirstname, e.Surname AS EmployeeSurname, m.Firstname AS ManagerFirstname, m.Surname AS ManagerSurname,
	p.CreateDate, p.ManagerApprovedDate, p.ManagerRejectedDate, p.OrganiserRejectedDate
FROM EventBookingPending p
LEFT JOIN MultiUsers e ON e.MultiUserId = p.MultiUserId
LEFT JOIN MultiUsers m ON m.MultiUserId = p.ManagerMultiUserId
WHERE (@MultiUserId IS NULL OR p.MultiUserId = @MultiUserId)
	AND (@EventCourseId IS NULL OR p.EventCourseId = @EventCourseId)
ORDER BY p.Id;
