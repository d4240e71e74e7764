-- Bookings of a manager's staff that the manager approved (requests with a booking made), on active events.
SELECT p.Id, b.EventBookingId, p.EventCourseId, p.MultiUserId, u.Firstname || ' ' || u.Surname AS Booking_Full_Name
FROM EventBookingPending p
JOIN EventBookings b ON b.EventCourseId = p.EventCourseId AND b.MultiUserId = p.MultiUserId AND b.CancelledDate IS NULL
JOIN EventCourses ec ON ec.EventCourseId = p.EventCourseId
LEFT JOIN MultiUsers u ON u.MultiUserId = p.MultiUserId
WHERE p.ManagerMultiUserId = @ManagerMultiUserId
	AND p.ManagerApprovedDate IS NOT NULL
	AND (COALESCE(@Active_Event, 0) = 0 OR ec.Active = 1)
ORDER BY p.Id;
