-- Books the user straight onto the event (no request), unless already booked or the event is full.
INSERT INTO EventBookings (EventCourseId, MultiUserId, BookingDate, CreateId, CreateDate, AttendanceConfirmed)
SELECT @EventCourseId, @MultiUserId, @Now, @MultiUserId, @Now, 1
WHERE NOT EXISTS (SELECT 1 FROM EventBookings WHERE EventCourseId = @EventCourseId AND MultiUserId = @MultiUserId)
	AND (SELECT MaxAttendees IS NULL OR MaxAttendees > (SELECT COUNT(*) FROM EventBookings b WHERE b.EventCourseId = ec.EventCourseId AND b.CancelledDate IS NULL AND COALESCE(b.AttendanceConfirmed, 1) <> 0)
		FROM EventCourses ec WHERE ec.EventCourseId = @EventCourseId);
SELECT EventBookingId FROM EventBookings WHERE EventCourseId = @EventCourseId AND MultiUserId = @MultiUserId;
