-- Booking requests of the users listed (MultiUserIds), with both names.
SELECT p.Id, COALESCE((SELECT b.EventBookingId FROM EventBookings b WHERE b.EventCourseId = p.EventCourseId AND b.MultiUserId = p.MultiUserId), 0) AS BookingId,
	p.EventCourseId, p.MultiUserId, p.ManagerMultiUserId,
	e.Firstname AS EmployeeFirstname, e.Surname AS EmployeeSurname, m.Firstname AS ManagerFirstname, m.Surname AS ManagerSurname,
	p.CreateDate, p.ManagerApprovedDate, p.ManagerRejectedDate, p.OrganiserRejectedDate
FROM EventBookingPending p
LEFT JOIN MultiUsers e ON e.MultiUserId = p.MultiUserId
LEFT JOIN MultiUsers m ON m.MultiUserId = p.ManagerMultiUserId
WHERE p.MultiUserId IN (SELECT value FROM json_each(coalesce(@MultiUserIds, '[]')))
ORDER BY p.Id;
