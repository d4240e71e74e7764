-- The user confirms they will attend the event they are booked onto.
UPDATE EventBookings SET AttendanceConfirmed = 1, CancelledDate = NULL, NotAttendingReason = NULL
WHERE EventCourseId = @EventCourseId AND MultiUserId = @MultiUserId;
SELECT EventBookingId FROM EventBookings WHERE EventCourseId = @EventCourseId AND MultiUserId = @MultiUserId;
